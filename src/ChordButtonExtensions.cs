/*
 * Adds an extension that shows or hides a selection icon on a UI button, creating that icon as a
 * child on first use.
 */
using Guitar;
using Standard_Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

public static class ChordButtonExtensions
{
    public static void SelectIcon(this Button btn, bool select)
    {
        var iconGo = btn.gameObject.Child("SelectIcon");
        // When Child returns null, a SelectIcon child is built once with a fixed offset and size,
        // and later calls reuse it.
        if (iconGo == null)
        {
            var newIconGo = new GameObject("SelectIcon");
            newIconGo.transform.SetParent(btn.transform);

            var rTrans = newIconGo.AddComponent<RectTransform>();
            rTrans.localScale = Vector3.one;

            var image = newIconGo.AddComponent<Image>();
            image.sprite = GitarMode.Instance.SelectChordIcon;

            image.preserveAspect = true;
            image.SetNativeSize();

            rTrans.localPosition = new Vector2(45.6f, 23.4f);
            rTrans.sizeDelta = new Vector2(30.5f, 30.5f);

            iconGo = newIconGo;
        }

        iconGo.SetActive(select);
    }
}

using UniRx;
using UnityEngine;
using UnityEngine.UI;

// Keeps the locked item beside it (a melody) locked until its key is opened: its button offers a
// rewarded video, and a watched one unlocks it. An item that isn't locked, or is opened, unlocks at once.
public class LockedItem : MonoBehaviour
{
    public string key;

    void Start()
    {
        var item = GetComponent<ILocked>();
        if (!item.locked || XPrefs.IsOpened(key))
        {
            item.Unlock();
            return;
        }

        item.Lock();
        var popup = Guitar.Game.instance.rxPopup;
        GetComponent<Button>().OnClickAsObservable()
            .Do(_ => popup.gameObject.SetActive(true))
            .SelectMany(_ => RxPopup.result.Take(1))
            .Where(r => r == Ads.ShowResult.Finished)
            .Take(1)
            .Subscribe(_ =>
            {
                popup.Close();
                item.Unlock();
            })
            .AddTo(this);
    }
}

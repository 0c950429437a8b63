/*
 * Melody list entry linking a track to its button and icon, and switching the icon by lock state.
 */
using Guitar;
using UnityEngine;
using UnityEngine.UI;

public class MelodyItem : MonoBehaviour, ILocked
{
    public Button button;
    public Image iconImage;
    public Text nameText;
    public Track track;

    /// <summary>
    /// Records the track as open, shows the idle icon unless the item is selected, and makes clicks
    /// select this track.
    /// </summary>
    public void Unlock()
    {
        XPrefs.OpenTrack(track.key);
        if (iconImage.sprite != PlayMode.instance.selected)
            iconImage.sprite = PlayMode.instance.idle;

        button.onClick.AddListener(() =>
        {
            UI.instance.Click();
            PlayMode.instance.SelectTrack(this);
        });
    }

    public bool locked
    {
        get { return track.locked; }
    }

    public void Lock()
    {
        iconImage.sprite = PlayMode.instance.locked;
    }
}

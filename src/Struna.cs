/*
 * Makes one on-screen string react to a finger sliding over it. While the game mode is 0, a
 * pointer entering its image shakes the string graphic and passes its clip and idx to
 * MIDIPlayer.AddVoice.
 */
using System.Collections.Generic;
using DG.Tweening;
using Midi;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class Struna : MonoBehaviour
{
    public AudioSource source;
    public Image image;
    public List<Vector3> pos6and4V3;
    [Range(40, 88)] public byte lowerMidiNote;
    [Range(40, 88)] public byte upperMidiNote;
    [Range(28, 67)] public byte bassLowerMidiNote;
    [Range(28, 67)] public byte bassUpperMidiNote;
    [Range(0, 5)] [SerializeField] private int idx;
    private Tweener tween;

    private void Start()
    {
        this.GetComponent<Image>().OnPointerEnterAsObservable().Where(_ => Guitar.Game.instance.mode == 0 && source != null).Subscribe(_ =>
        {
            Shake();
            MIDIPlayer.AddVoice(source.clip, idx);
        });
    }

    public void Play(byte note)
    {
        MIDIPlayer.AddVoice(note);
    }

    public void Shake()
    {
        // The rest position is index 1 for the bass choice (2) and index 0 otherwise.
        image.transform.localPosition = pos6and4V3[Guitar.Game.instance.choose == 2 ? 1 : 0];

        // Completing the old shake runs its OnComplete first, so a quick second touch can't leave
        // the image displaced.
        if (tween != null)
            tween.Complete();
        tween = image.transform
            .DOShakePosition(1, Vector3.up * 10, 10, 90, false, true)
            .OnComplete(() => { image.transform.localPosition = pos6and4V3[ Guitar.Game.instance.choose == 2 ? 1 : 0]; });
    }
}

/*
 * Record button that flashes between the idle and record sprites while recording and hides itself
 * during conversion.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

using Standard_Assets.Scripts.UI;

public class RecordButton : MonoBehaviour
{
    [SerializeField]
    Sprite idle, record;

    [SerializeField]
    Image image;

    [SerializeField]
    Button button;

    [SerializeField]
    float flashTime;

    public void Record()
    {
        Recorder.RecButton();
    }

    void Start()
    {
        // Entering Rec starts swapping the sprite every flashTime seconds until the state changes.
        // Switch drops that timer on the next state, and any other state shows idle.
        Recorder.state.Select(s => s == Recorder.State.Rec ? 
            Observable.Interval(TimeSpan.FromSeconds(flashTime)).Select(_ => image.sprite == idle ? record : idle)
                .TakeUntil(Recorder.state.Where(ss => ss != Recorder.State.Rec)) : 
                    Observable.Return(idle)).Switch().ObserveOnMainThread().Subscribe(s => image.sprite = s);

        Recorder.state.Select(s => s != Recorder.State.Convert).ObserveOnMainThread().Subscribe(gameObject.SetActive);
    }
}

/*
 * Connects UI sliders to an audio mixer: pitch and reverb set the mixer's Pitch and Decay
 * parameters, and the speed slider's value is copied into the reactive tempo.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class FX : MonoBehaviour
{
    [SerializeField]
    AudioMixer mixer;

    [SerializeField]
    Slider pitch, reverb, speed;

    [SerializeField]
    GameObject guitarMode, playMode;

    public FloatReactiveProperty  tempo = new FloatReactiveProperty(0f);

    void Start()
    {
        pitch.OnValueChangedAsObservable().Subscribe(p => mixer.SetFloat("Pitch", p));
        reverb.OnValueChangedAsObservable().Subscribe(d => mixer.SetFloat("Decay", d));

        // Whichever of the two objects was enabled most recently decides: enabling guitarMode
        // hides the speed slider, and enabling playMode shows it.
        guitarMode.OnEnableAsObservable().Select(_ => false)
            .Merge(playMode.OnEnableAsObservable().Select(_ => true))
            .Subscribe(speed.gameObject.SetActive);

        speed.OnValueChangedAsObservable().Subscribe(v => tempo.Value = v);
    }

    public void ResetSliders()
    {
        pitch.normalizedValue = 0.5f;
        reverb.normalizedValue = 0f;
        speed.normalizedValue = 0.5f;
    }
}

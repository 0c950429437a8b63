/*
 * Captures the audio reaching the listener into a WAV file and converts it to MP3 for sharing,
 * driven by the static state property. Entering Rec resets the WAV file and writes each audio
 * buffer to it. Reaching recordLength seconds or pressing the button again moves to Convert, which
 * stops capture, writes the WAV header and encodes on the thread pool. Success leads to
 * ShareReady, while an error, a timeout or a switch to Idle ends the conversion.
 */
using NAudio.Wave;
using System;
using System.Linq;

using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Audio;

using Standard_Assets.Scripts.UI;

[RequireComponent(typeof(AudioListener))]
public class Recorder : MonoBehaviour
{
    [SerializeField]
    string fileName;

    [SerializeField]
    float recordLength = 30;

    [SerializeField]
    float convertTimeLimit = 60;

    [SerializeField]
    AudioMixer mixer;

    /// <summary>
    /// The MP3 path is the WAV path with every "wav" substring replaced by "mp3".
    /// </summary>
    public static string path { get { return Save2Wav.filePath.Replace("wav", "mp3"); } }

    public static readonly ReactiveProperty<State> state = new ReactiveProperty<State>(State.Idle);

    public enum State { Idle, Rec, Convert, ShareReady }

    int samples;
    int sampleRate;
    int sampleRateX2;

    volatile bool isRecording = false;

    void Awake()
    {
        Save2Wav.fileName = fileName;
    }

    void Start()
    {
        sampleRate = AudioSettings.outputSampleRate;
        sampleRateX2 = sampleRate * 2;

        float uiVolume;
        mixer.GetFloat("Ui", out uiVolume);

        state.Where(s => s == State.Convert).Subscribe(_ => Compress());
        // UI sounds are muted at -80 dB while recording and otherwise set back to the level read
        // at start.
        state.Select(s => s == State.Rec ? -80f : uiVolume).ObserveOnMainThread().Subscribe(v => mixer.SetFloat("Ui", v));

        state.Where(s => s == State.Rec).Subscribe(_ =>
        {
            Save2Wav.Reset();
            Save2Wav.CreateFile();
            samples = 0;
            isRecording = true;
        });
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        if (!isRecording)
            return;

        Save2Wav.ConvertAndWrite(data);
        samples += data.Length;

        // samples counts interleaved floats, so dividing by twice the sample rate gives seconds of
        // stereo audio: 30 s at 48000 Hz is 2,880,000 floats.
        if ((float)samples / sampleRateX2 >= recordLength)
            state.Value = State.Convert;
    }

    public static void RecButton()
    {
        if (state.Value == State.Convert)
            return;
        // From Idle or ShareReady, a press starts recording, and from Rec it stops recording and
        // converts.
        state.Value = state.Value != State.Rec ? State.Rec : State.Convert;
    }

    public void Cancel()
    {
        isRecording = false;
        state.Value = state.Value == State.ShareReady ? State.ShareReady : State.Idle;
    }

    public void Clear()
    {
        isRecording = false;
        state.Value = State.Idle;
    }

    void Compress()
    {
        isRecording = false;

        Wav2Mp3.WaveToMP3(Save2Wav.filePath, path, bitRate: 320)
            .DoOnSubscribe(() => { Save2Wav.WriteHeader(sampleRate, 2, samples / 2); })
            .SubscribeOn(Scheduler.ThreadPool)
                .TakeUntil(state.Where(s => s == State.Idle))
                .Timeout(TimeSpan.FromSeconds(convertTimeLimit))
            .ObserveOnMainThread()
                .Subscribe(
                    _ => { state.Value = State.ShareReady; }, 
                    e => { state.Value = State.Idle; Standard_Assets.Scripts.UI.Toast.Toast.Show(LanguageController.GetString(LanguageController.conversion_error)); }
                );
    }
}

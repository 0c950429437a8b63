// Stand-in for Unity's audio API. A source's own clip playback belongs to the device and is not mixed;
// what the host mixes is what the behaviours write in OnAudioFilterRead (see Host).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] source, int offsetSamples)
        {
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] target, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, target, 0, Math.Min(target.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip oneShot) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }

    public static class AudioSettings
    {
        public static int outputSampleRate = 44100;
    }
}

namespace UnityEngine.Audio
{
    // Keeps the exposed parameters that the mixer asset names, and logs each new value as the device would apply it.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer(params string[] exposedParameters)
        {
            foreach (var p in exposedParameters) exposed[p] = 0;
        }

        public bool SetFloat(string name, float value)
        {
            if (!exposed.TryGetValue(name, out var old)) return false;
            if (old != value) Debug.Log(FormattableString.Invariant($"mixer {name} = {value}"));
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}

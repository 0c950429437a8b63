/*
 * Plays a MIDI file by mixing pre-rendered note samples on the audio thread. LoadMidi keeps an
 * untouched copy and a working copy. Setting bpm rewrites the working copy's event times as
 * absolute output-frame positions and caches its note-ons in NoteOn. OnAudioFilterRead advances
 * the shared sample counter, starts a voice for each note-on due in the current buffer and adds up
 * to 32 voices into the output. Each of the six strings owns at most one voice, so a new note on a
 * string fades out the previous one. Both main-thread calls and the audio callback change voices2,
 * so they lock it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using CSharpSynth;
using CSharpSynth.Midi;
using Standard_Assets.Scripts.UI;

namespace Midi
{
    [RequireComponent(typeof(AudioSource))]
    public class MIDIPlayer : MonoBehaviour
    {
        #region SERIALIZED PROPERTIES

        /// <summary>
        /// Linear multiplier applied to every voice sample before the voices are added together.
        /// </summary>
        [Range(0, 1)]
        [SerializeField]
        float gain = .5f;

        /// <summary>
        /// Fade-out length in seconds. Start converts it into fsl frames.
        /// </summary>
        [Range(0, 1)]
        [SerializeField]
        float fade;

        #endregion

        #region FIELDS

        const int CHANNELS = 2;
        const int STRINGS = 6;

        // RAW MIDI
        static MidiFile midi;
        /// <summary>
        /// Unmodified copy whose tick deltas feed every bpm rewrite, so repeated tempo changes do
        /// not build on each other.
        /// </summary>
        static MidiFile originMidi;

        /// <summary>
        /// Maps a MIDI note number to its interleaved stereo sample data.
        /// </summary>
        static Dictionary<byte, float[]> noteSampleDic = new Dictionary<byte, float[]>();

        const int MAX_VOICES = 32;
        /// <summary>
        /// Fixed voice slots, where a slot is free when its data is null. v2c counts the occupied
        /// slots.
        /// </summary>
        readonly Voice[] voices2 = new Voice[MAX_VOICES];

        /// <summary>
        /// Playback position in output frames. It advances only while play is true, and note-on
        /// times are compared against it.
        /// </summary>
        public volatile uint sample = 0;
        public volatile int v2c = 0;

        [NonSerialized]
        public MidiEvent[] NoteOn = new MidiEvent[0];

        public volatile bool play = false;
        public static MIDIPlayer instance;

        #endregion

        #region PUBLIC PROPERTIES

        private static IMIDI2AudioSource _inst;

        public static IMIDI2AudioSource inst
        {
            private get { return _inst; }
            set
            {
                if (value == _inst)
                    return;
                _inst = value;
                noteSampleDic.Clear();
                noteSampleDic = _inst.samples;
            }
        }

        public int bpm
        {
            get { return originMidi.GetBPM(); }
            // Turns each tick delta from originMidi into an absolute frame time using
            // outputSampleRate * ticks * 60 / (bpm * ticksPerQuarter). For example, at 44100 Hz,
            // 120 BPM and 480 ticks per quarter, a 480-tick delta adds 22050 frames, which is half
            // a second.
            set
            {
                uint lastTime = 0;
                for (var i = 0; i < originMidi.Tracks[0].MidiEvents.Length; i++)
                {
                    midi.Tracks[0].MidiEvents[i].deltaTime = lastTime + (uint)(AudioSettings.outputSampleRate * originMidi.Tracks[0].MidiEvents[i].deltaTime *
                        (60 / ((double)value * midi.MidiHeader.DeltaTiming)));
                    lastTime = midi.Tracks[0].MidiEvents[i].deltaTime;
                }
                midi.Tracks[0].TotalTime = midi.Tracks[0].MidiEvents[midi.Tracks[0].MidiEvents.Length - 1].deltaTime;
                midi.BeatsPerMinute = (uint)value;
                // NoteOn has to be rebuilt because the audio callback schedules notes from this
                // cached array.
                NoteOn = midi.GetOn().ToArray();
            }
        }

        public IEnumerable<byte> currentMidiNotes
        {
            // Yields only notes whose start frame equals the current frame exactly.
            get { return NoteOn.Where(me => me.deltaTime == sample).Select(me => me.parameter1); }
        }

        public uint totalTime { get { return (uint)midi.Tracks[0].TotalTime; } }

        #endregion

        #region AUDIO
        /// <summary>
        /// Load MIDI file and combine its tracks
        /// </summary>
        private static MidiFile GetMidi(string filename)
        {
            var m = new MidiFile(filename);
            // After this step, the rest of the class reads events only from Tracks[0].
            m.CombineTracks();
            return m;
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Load MIDI file
        /// </summary>
        public void LoadMidi(string path)
        {
            // Two separate loads give independent event arrays: bpm rewrites midi, while
            // originMidi keeps the original ticks.
            midi = GetMidi(path);
            originMidi = GetMidi(path);
            // Applying the file's own tempo converts the working copy to frame times and fills
            // NoteOn.
            bpm = originMidi.GetBPM();
            sample = 0;
        }

#endregion

        #region MIDI PLAYER

        public void Reset() { sample = 0; }
        public void Play() { play = true; }
        public void Stop() { play = false; }

        /// <summary>
        /// Stops playback from advancing and puts every active voice into its fade-out, so the
        /// voices tail off instead of cutting off.
        /// </summary>
        public void FadeAll()
        {
            play = false;

            lock (voices2)
            for (var i = 0; i < MAX_VOICES; i++)
            {
                if (voices2[i].data == null)
                    continue;
                voices2[i] = voices2[i].Fade();
            }
        }

        /// <summary>
        /// Starts a clip on the given string at the current position. The clip is converted to
        /// interleaved stereo so it mixes the same way as note samples.
        /// </summary>
        public static void AddVoice(AudioClip clip, int stringIndexInArray)
        {
            var a = new Voice
            {
                data = clip.GetSamplesInStereo(),
                start = instance.sample,
                nl = (uint)clip.samples - 1
            };

            instance.AddVoice(a, stringIndexInArray);
        }

        public static int fsl;

        public static void AddVoice(byte note)
        {
            var a = new Voice
            {
                data = noteSampleDic[note],
                start = instance.sample,
                nl = (uint)noteSampleDic[note].Length / CHANNELS - 1
            };

            instance.AddVoice(a, MIDIPlayer.inst.strings(note));
        }

        private static void AddVoice(Voice voice, byte note)
        {
            instance.AddVoice(voice, inst.strings(note));
        }

        /// <summary>
        /// For each string, the slot index of the voice currently sounding on it, or null.
        /// </summary>
        readonly int?[] strings = new int?[STRINGS];

        /// <summary>
        /// First fades the voice already on this string, then takes the lowest free slot. When all
        /// 32 slots are busy, the new voice is not stored and the string keeps pointing at its
        /// fading voice.
        /// </summary>
        private void AddVoice(Voice voice, int stringIndexInArray)
        {
            var i = stringIndexInArray;

            lock (voices2)
            {
                if (strings[i] != null)
                {
                    var vc = voices2[(int)strings[i]];
                    voices2[(int)strings[i]] = vc.Fade();
                }

                for (int k = 0; k < MAX_VOICES; k++)
                    if (voices2[k].data == null)
                    {
                        strings[i] = k;
                        voices2[k] = voice;
                        v2c++;
                        break;
                    }
            }
        }

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            // For example, a fade of 0.1 at 48000 Hz gives 4800 frames.
            fsl = (int)(fade * AudioSettings.outputSampleRate);
        }

        /// <summary>
        /// When set, the callback skips MIDI scheduling and only mixes voices added through
        /// AddVoice.
        /// </summary>
        public static bool engineOnly = false;

        void OnAudioFilterRead(float[] data, int channels)
        {
            if ((!play) && v2c == 0)
                return;

            var dataLen = data.Length / channels;

            // Schedules each note-on that falls inside this buffer's window [sample, sample +
            // dataLen). The voice keeps the exact start frame, so it can begin partway through the
            // buffer.
            if ((!engineOnly) && play)
                for (var i = 0; i < NoteOn.Length; i++)
                {
                    var n = NoteOn[i];
                    if (!(n.deltaTime >= sample && n.deltaTime < (sample + dataLen)))
                        continue;

                    var result = noteSampleDic[n.parameter1];
                    var v = new Voice
                    {
                        data = result,
                        start = n.deltaTime,
                        nl = (uint)(result.Length / channels) - 1
                    };

                    AddVoice(v, n.parameter1);
                }

            lock (voices2)
            for (int s = 0; s < dataLen; s++)
            {
                double l = 0, r = 0;
                for (var i = 0; i < MAX_VOICES; i++)
                {
                    var vc = voices2[i];
                    if (vc.data == null)
                        continue;
                    // A voice waits until the counter reaches its start frame. Once it has played
                    // a frame, it keeps going even if sample stops advancing.
                    if (vc.start > sample && vc.p == 0)
                        continue;

                    // A fading voice's gain drops linearly from full gain at frame fs toward zero
                    // at fs + fl.
                    var ga = vc.f ? (1 - (double)(vc.p - vc.fs) / vc.fl) * gain : gain;

                    // Once past its last frame, the slot is freed and the owning string is
                    // released, so later notes on that string do not fade it.
                    if (vc.p > (int)vc.nl)
                    {
                        voices2[i] = new Voice();
                        v2c--;

                        for (int j = 0; j < STRINGS; j++)
                            if (strings[j] != null && strings[j] == i)
                            {
                                strings[j] = null;
                                break;
                            }

                        continue;
                    }

                    // Only the first two channels of each output frame are written.
                    l += vc.data[vc.p * channels] * ga;
                    r += vc.data[vc.p * channels + 1] * ga;
                    vc.p++;
                    // Voice is a struct, so the advanced copy has to be written back into the
                    // slot.
                    voices2[i] = vc;
                }

                data[s * channels] = Clamp_minus11(l);
                data[s * channels + 1] = Clamp_minus11(r);
                // While paused, fading voices are still mixed but the position stays frozen.
                if (play)
                    sample++;
            }
        }

        private static float Clamp_minus11(double value)
        {
            if (value >= 1)
                return 1f;
            if (value <= -1)
                return -1f;
            return (float)value;
        }

        /// <summary>
        /// data is interleaved stereo. start is the frame where the voice begins, p is the next
        /// frame to play and nl is the last frame to play. f, fs and fl describe a fade that starts
        /// at frame fs and lasts fl frames.
        /// </summary>
        public struct Voice
        {
            public float[] data;
            public uint start;
            public int p;
            public volatile uint nl;

            internal bool f;
            internal int fs;
            internal int fl;

            public override string ToString()
            {
                return string.Format("dl: {0}, p: {1}, nl: {2}, fs: {3}, fl: {4}",
                    data.Length, p, nl, fs, fl);
            }
        }

        #endregion
    }

    static class Extensions
    {
        /// <summary>
        /// Shortens the voice so it ends within fsl more frames. For example, with fsl 4800, p 1000
        /// and nl 100000, the result is fl = 4800, fs = 1000 and nl = 5799. A voice closer to its
        /// end keeps the length it has left.
        /// </summary>
        public static MIDIPlayer.Voice Fade(this MIDIPlayer.Voice vc)
        {
            vc.fl = Mathf.Clamp((int)vc.nl - vc.p, byte.MinValue, MIDIPlayer.fsl);
            vc.f = true;

            vc.fs = vc.p;
            vc.nl = (uint)(vc.p + vc.fl - 1);

            return vc;
        }
    }
}

/*
 * Helpers for the MIDI player that turn clips into interleaved stereo samples, select note-on
 * events and read a file's tempo.
 */
using System.Collections.Generic;
using System.Linq;
using CSharpSynth.Midi;

using UnityEngine;

namespace Midi
{
    public static class Extension
    {
        public static float[] GetSamplesInStereo(this AudioClip clip)
        {
            var stereoSamples = new float[clip.samples * 2];
            // Mono clips are copied into both channels, so mono [a, b] becomes [a, a, b, b].
            if (clip.channels == 2)
                clip.GetData(stereoSamples, 0);
            else
            {
                var monoSamples = new float[clip.samples];
                clip.GetData(monoSamples, 0);
                for (var i = 0; i < monoSamples.Length; i++)
                {
                    stereoSamples[i * 2] = monoSamples[i];
                    stereoSamples[i * 2 + 1] = monoSamples[i];
                }
            }
            return stereoSamples;
        }

        public static IEnumerable<MidiEvent> GetOn(this MidiFile midi)
        {
            // Searches only the first track and skips note-ons with velocity 0.
            return midi.Tracks[0].MidiEvents.Where(e => e.noteOn && e.parameter2 > 0);
        }

        public static int GetBPM(this MidiFile midi)
        {
            var tempo = midi.Tracks.SelectMany(t => t.MidiEvents).FirstOrDefault(e => e.tempo > 0);
            // Tempo is given in microseconds per quarter note, so 500000 gives 60000000 / 500000 =
            // 120 BPM. The value is also 120 when there is no tempo event.
            return tempo != null ? (int)System.Math.Round(60000000.0 / tempo.tempo) : 120;
        }
    }
}

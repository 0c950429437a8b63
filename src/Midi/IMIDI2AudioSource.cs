/*
 * Contract for a source that maps MIDI note bytes to audio clips, sample arrays and per-string
 * data.
 */
namespace Midi
{
    public interface IMIDI2AudioSource
    {
        UnityEngine.AudioClip GetClip(byte midiNote);

        System.Func<byte, int> strings { get; }

        byte[] openStringNotes { get; }

        System.Collections.Generic.Dictionary<byte, float[]> samples { get; }
    }
}

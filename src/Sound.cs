/*
 * Maps MIDI note numbers to a grid of audio sources laid out as string rows by fret columns, for a
 * six-string guitar or a four-string bass, and back again. Awake fills the grid once, and GetClip,
 * samples and the note lookups read it through Note2Array, so Awake must run first. Row 0 stays
 * empty; row 1 is the highest string.
 */
using System.Collections.Generic;
using System.Linq;
using Midi;
using UnityEngine;

public class Sound : MonoBehaviour, IMIDI2AudioSource
{
    public AudioSource[,] sound;
    public bool isBass;
    [SerializeField] private List<AudioClip> clips;

    private void Awake()
    {
        if (!isBass)
        {
            sound = new AudioSource[7, 7];
            var existSources = transform.GetComponentsInChildren<AudioSource>().ToList();

            for (var i = 6; i > 0; i--)
            for (var j = 0; j < 7; j++)
            {
                // Rows step five sources apart but hold seven, so neighbouring rows share sources:
                // row 6 column 5 and row 5 column 0 both take index 5. Rows 2 and 1 are shifted
                // back by one, so row 3 column 4 and row 2 column 0 both take 19.
                var index = (6 - i) * 5 + j + (i == 1 ? -1 : 0) + (i == 2 ? -1 : 0);

                // Child sources are used when any exist; otherwise each cell gets its own added
                // source, so shared indices get separate sources holding the same clip.
                if (existSources.Count != 0)
                    sound[i, j] = existSources[index];
                else
                {
                    var audioSource = gameObject.AddComponent<AudioSource>();
                    audioSource.clip = clips[index];
                    sound[i, j] = audioSource;
                }
            }
        }
        else
        {
            sound = new AudioSource[5, 7];
            var existSources = transform.GetComponentsInChildren<AudioSource>().ToList();
            // Bass rows don't overlap: row i column j takes child (i-1)*7+j, which needs 28 child
            // sources.
            for (var i = 1; i < 5; i++)
            for (var j = 0; j < 7; j++)
                sound[i, j] = existSources[(i - 1) * 7 + j];
        }
    }

    public static Vector2Int Note2Array(byte midiNote, bool bass = false)
    {
        if (bass)
        {
            // For bass, 28 gives (4,0) and 42 gives (2,4). Notes 43 to 49 go to row 1, and higher
            // notes drop an octave until they fit, so 55 plays the clip of 43.
            if (midiNote < 43) return new Vector2Int(4 - (midiNote - 28) / 5, (midiNote - 28) % 5);

            if (midiNote < 50) return new Vector2Int(1, midiNote - 43);

            return Note2Array((byte) (midiNote - 12), true);
        }

        // For guitar, 45 gives (5,0) and 58 gives (3,3). Notes 59 to 63 skip one step, so 59 gives
        // (2,0). Notes from 64 go to row 1, with 70 at column 6.
        if (midiNote < 59) return new Vector2Int(6 - (midiNote - 40) / 5, (midiNote - 40) % 5);

        if (midiNote < 64) return new Vector2Int(6 - (midiNote + 1 - 40) / 5, (midiNote + 1 - 40) % 5);

        return new Vector2Int(1, midiNote - 64);
    }

    public static byte Array2Note(Vector2Int array, bool bass = false)
    {
        // Reverses the guitar branch of Note2Array: (2,0) gives 40+20-1 = 59.
        return (byte) (array.x > 2 ? 40 + (6 - array.x) * 5 + array.y : 40 + (6 - array.x) * 5 + array.y - 1);
    }

    public AudioClip GetClip(byte midiNote)
    {
        var array = Note2Array(midiNote, isBass);

        return sound[array.x, array.y].clip;
    }

    public System.Func<byte, int> strings => note =>
    {
        var line = 0;

        if (!isBass)
        {
            // Gives the string number counted from the lowest string; any note outside these
            // ranges falls back to 0.
            if (40 <= note && note <= 44)
                line = 0;
            else if (45 <= note && note <= 49)
                line = 1;
            else if (50 <= note && note <= 54)
                line = 2;
            else if (55 <= note && note <= 58)
                line = 3;
            else if (59 <= note && note <= 63)
                line = 4;
            else if (64 <= note && note <= 70) line = 5;
        }
        else
        {
            if (28 <= note && note <= 32)
                line = 0;
            else if (33 <= note && note <= 37)
                line = 1;
            else if (38 <= note && note <= 42)
                line = 2;
            else if (43 <= note && note <= 49) line = 3;
        }

        return line;
    };

    public byte[] openStringNotes => isBass ? new byte[] {28, 33, 38, 43} : new byte[] {40, 45, 50, 55, 59, 64};

    /// <summary>
    /// This is rebuilt on every read, with one entry for each note: 40 to 70 for guitar, or 28 to
    /// 76 for bass.
    /// </summary>
    public Dictionary<byte, float[]> samples => (isBass ? Enumerable.Range(28, 49) : Enumerable.Range(40, 31))
        .Select(n => new {samples = GetClip((byte) n).GetSamplesInStereo(), note = (byte) n})
        .Aggregate(new Dictionary<byte, float[]>(),
            (d, t) =>
            {
                d.Add(t.note, t.samples);

                return d;
            });
}

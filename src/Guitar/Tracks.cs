/*
 * Lists the melodies offered for the guitar and for the bass, each with a display name, a number
 * and whether it starts locked. The number names both the track's MIDI file under the streaming
 * assets folder and its key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Guitar
{
    [Serializable]
    public class Tracks
    {
        public List<Track> guitarTracks = new List<Track>
        {
            new Track { name = "Ode to Joy", index = 0 },
            new Track { name = "Twinkle, Twinkle", index = 1 },
            new Track { name = "Frere Jacques", index = 2, locked = true },
            new Track { name = "Mary Had a Little Lamb", index = 3, locked = true }
        };

        public List<Track> bassTracks = new List<Track>
        {
            new Track { name = "When the Saints", index = 10 },
            new Track { name = "Row Your Boat", index = 11, locked = true },
            new Track { name = "London Bridge", index = 12, locked = true }
        };

        public string GetPath(Track track)
        {
            return Path.Combine(Application.streamingAssetsPath, $"melody_{track.index}.mid");
        }
    }

    [Serializable]
    public class Track
    {
        public string name;
        public int index;
        public bool locked;

        /// <summary>
        /// The key is the file name without its extension; e.g. index 10 gives melody_10 here and
        /// melody_10.mid in GetPath.
        /// </summary>
        public string key { get { return $"melody_{index}"; } }
    }
}

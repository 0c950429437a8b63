using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Guitar
{
    // Starts the game: Awake publishes the instance, Start has UI wire its screens. Holds the player's choice
    // (choose: 0 and 1 the guitars, 2 the bass; mode: 0 chords, 1 melodies), the sound sets and the chord tables.
    public class Game : MonoBehaviour
    {
        public static Game instance;
        public int mode;
        public int choose;
        public RxPopup rxPopup;
        public List<Sound> soundList;
        public GitarMode gitar;
        public PlayMode play;
        public Chords chords = new Chords();

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            UI.instance.init();
            Preferences.soundEnabled.Subscribe(on => AudioListener.volume = on ? 1 : 0).AddTo(this);
        }
    }

    // Frets from the lowest string: -1 muted, 0 open. Names are the chord buttons' texts in lower case.
    [Serializable]
    public class Chords
    {
        public List<Chord> dict6 = new List<Chord>
        {
            new Chord("none", 0, 0, 0, 0, 0, 0),
            new Chord("a", -1, 0, 2, 2, 2, 0),
            new Chord("am", -1, 0, 2, 2, 1, 0),
            new Chord("a7", -1, 0, 2, 0, 2, 0),
            new Chord("b7", -1, 2, 1, 2, 0, 2),
            new Chord("c", -1, 3, 2, 0, 1, 0),
            new Chord("c7", -1, 3, 2, 3, 1, 0),
            new Chord("d", -1, -1, 0, 2, 3, 2),
            new Chord("dm", -1, -1, 0, 2, 3, 1),
            new Chord("d7", -1, -1, 0, 2, 1, 2),
            new Chord("e", 0, 2, 2, 1, 0, 0),
            new Chord("em", 0, 2, 2, 0, 0, 0),
            new Chord("e7", 0, 2, 0, 1, 0, 0),
            new Chord("f", 1, 3, 3, 2, 1, 1),
            new Chord("g", 3, 2, 0, 0, 0, 3),
            new Chord("g7", 3, 2, 0, 0, 0, 1)
        };

        public List<Chord> dict4 = new List<Chord>
        {
            new Chord("none", 0, 0, 0, 0),
            new Chord("a", -1, 0, 2, 2),
            new Chord("am", -1, 0, 2, 2),
            new Chord("c", -1, 3, 2, 0),
            new Chord("d", -1, -1, 0, 2),
            new Chord("e", 0, 2, 2, 1),
            new Chord("em", 0, 2, 2, 0),
            new Chord("f", 1, 3, 3, 2),
            new Chord("g", 3, 2, 0, 0)
        };
    }

    [Serializable]
    public class Chord
    {
        public string name;
        public List<int> frets;

        public Chord(string name, params int[] frets)
        {
            this.name = name;
            this.frets = frets.ToList();
        }
    }

    // The chooser's rows of chords, as GitarMode's lists name them.
    [Serializable]
    public class ThreeChord
    {
    }
}

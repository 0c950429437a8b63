/*
 * Drives a note-following view for guitar or bass. Choosing an instrument fills the melody list.
 * Selecting a melody loads its MIDI file and lays pooled takt markers along a scrolling track.
 * Update then moves the track and lights dots as the player's sample position advances. A state
 * machine switches between Idle, Play and Run2NN, where Run2NN advances the position only up to
 * the next note start and then returns to Idle. Tapping a string while idle plays the notes now
 * sounding if that string covers one of them, or else the string's lowest note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CSharpSynth.Midi;
using Standard_Assets.Scripts;
using UniRx;
using Midi;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using XX;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Guitar
{
    public class PlayMode : MonoBehaviour
    {
        /// <summary>
        /// Slack for comparing takt timelines with the playback fraction cp, both doubles.
        /// </summary>
        private const double Tolerance = 0.00001;

        public Game game;
        [SerializeField] List<Takt> guitarTakts;
        [SerializeField] List<Takt> bassTakts;
        [SerializeField] MIDIPlayer midiPlayer;
        [SerializeField] float sample2pixel;
        [SerializeField] Tracks tracks;

        public List<Struna> strunList;

        public RectTransform trackRect;

        public List<Takt> taktList;

        public Sprite dotPlaySprite;
        public Sprite dotDefaultSprite;

        public GameObject melodyObj;
        public GameObject melodyPrefab;
        public Transform melodyListTrans;
        public List<MelodyItem> melodyItemList;

        [FormerlySerializedAs("play")] public Sprite playSprite;
        public Sprite pause;
        public Button playPauseBtn;

        /// <summary>
        /// Tracks of the current instrument, ordered by index; the instrument setter rebuilds it.
        /// </summary>
        List<Track> tracklist;

        [Header("Tracklist Sprites")] public Sprite locked;
        public Sprite selected;
        public Sprite idle;

        public static PlayMode instance;
        /// <summary>
        /// Notes a string tap will play, refilled on every tap.
        /// </summary>
        readonly List<byte> notes = new List<byte>();
        [SerializeField] FX fx;
        /// <summary>
        /// Seconds per output sample, set in Start; Update divides frame time by it to get a sample
        /// count.
        /// </summary>
        double s_time;
        [SerializeField] Recorder recorder;
        Instrument _instrument;

        /// <summary>
        /// Hides every pooled takt of the given instrument and all their dot images, so the track
        /// setter can reuse the pool.
        /// </summary>
        void ClearTakts(Instrument instrument)
        {
            (instrument != Instrument.Bass ? guitarTakts : bassTakts).ForEach(tkt => tkt.gameObject.SetActive(false));
            (instrument != Instrument.Bass ? guitarTakts : bassTakts).SelectMany(tkt => tkt.imageList.Select(im => im.gameObject))
                .ForEach(go => go.SetActive(false));
        }

        public Track track
        {
            // Resets playback, loads the MIDI file for the track, applies the current tempo factor
            // and rebuilds the takt layout from the current instrument's pool. Zip pairs NoteOn
            // events with takts, so only as many notes as there are takts are shown. The
            // instrument must already be set, since it picks the pool and note ranges.
            set
            {
                trackRect.pivot = new Vector2(1, 0.5f);
                midiPlayer.Reset();
                ResetDots();
                midiPlayer.LoadMidi(tracks.GetPath(value));
                // Scales bpm by the tempo factor with truncation: bpm 120 and tempo 0.25 give 120
                // + 30 = 150.
                midiPlayer.bpm += (int) (midiPlayer.bpm * fx.tempo.Value);
                taktList.Clear();
                // Track width in pixels equals total samples times sample2pixel.
                trackRect.sizeDelta = new Vector2(midiPlayer.totalTime * sample2pixel, trackRect.sizeDelta.y);
                ClearTakts(instrument);
                midiPlayer.NoteOn.ToList()
                    .Zip(instrument != Instrument.Bass ? guitarTakts : bassTakts, (me, tkt) => new {me, tkt})
                    .ForEach(mt =>
                    {
                        // Each takt sits left of the anchor by its start time in pixels. Its
                        // timeline is that start as a fraction of the track, so deltaTime 48000 of
                        // totalTime 192000 gives 0.25.
                        mt.tkt.transform.GetComponent<RectTransform>().anchoredPosition =
                            Vector3.left * mt.me.deltaTime * sample2pixel;
                        mt.tkt.timeline = (double) mt.me.deltaTime / midiPlayer.totalTime;
                        mt.tkt.note = mt.me.parameter1;
                        taktList.Add(mt.tkt);
                        // Note2Array's x is 1-based, hence the minus one; only the dot image at
                        // that position is shown.
                        mt.tkt.imageList.ElementAt(Sound.Note2Array(mt.me.parameter1, instrument == Instrument.Bass).x - 1).gameObject.SetActive(true);
                        mt.tkt.gameObject.SetActive(true);
                    });
                // Marks notes at time zero as played and backlights the strings of the upcoming
                // note.
                ActiveDot(0d);
            }
        }

        void Awake() => instance = this;

        void Start()
        {
            // Replaces the serialized reference with the shared player instance.
            midiPlayer = MIDIPlayer.instance;
            s_time = 1d / AudioSettings.outputSampleRate;

            // Skip(1) ignores the first emitted value, and Throttle waits for 250 ms without
            // changes, so a burst of tempo changes triggers OnTempo once.
            fx.tempo
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Subscribe(OnTempo);
            strunList.ForEach(StringTapHandler);
        }

        /// <summary>
        /// Turns off engine-only mode on the shared player and starts over from the beginning,
        /// idle.
        /// </summary>
        void OnEnable()
        {
            MIDIPlayer.engineOnly = false;

            melodyObj.SetActive(true);
            RestartClick();
            state = State.Idle;
            midiPlayer.Reset();
        }

        /// <summary>
        /// Stops sound and clears any recording when the view is disabled.
        /// </summary>
        void OnDisable()
        {
            midiPlayer.Stop();
            midiPlayer.FadeAll();
            recorder.Clear();
        }

        /// <summary>
        /// Reapplies a tempo change while keeping the position. It stops the player, changes bpm,
        /// puts the sample back, repaints the dots, and resumes if the player was playing.
        /// </summary>
        void OnTempo(float tempo)
        {
            print($"Before: {cp}");
            var play = midiPlayer.play;
            var dot = cp;
            midiPlayer.Stop();
            // Index of the NoteOn event that starts exactly at the current sample; FirstOrDefault
            // yields 0 when none matches, which points at the first note.
            var cur = midiPlayer
                .NoteOn
                .Select((value, index) => new {value, index})
                .Where(pair => pair.value.deltaTime == midiPlayer.sample)
                .Select(pair => pair.index)
                .FirstOrDefault();
            midiPlayer.bpm += (int) (midiPlayer.bpm * tempo);
            // When idle, the position snaps to that note's start; otherwise it keeps the same
            // fraction dot of the track length.
            if (state == State.Idle)
            {
                midiPlayer.sample = midiPlayer.NoteOn[cur].deltaTime;
            }
            else
            {
                midiPlayer.sample = (uint) (midiPlayer.totalTime * dot);
            }

            print($"After: {cp}");
            // Dots of takts starting before the new position show as played, the rest as default.
            taktList.ToList()
                .ForEach(t => t.imageList.Where(im => im.gameObject.activeSelf).ToList()
                    .ForEach(im => im.sprite = t.timeline - Tolerance < cp ? dotPlaySprite : dotDefaultSprite));
            if (play) midiPlayer.Play();
        }

        void StringTapHandler(Struna @string)
        {
            // Taps count only while idle.
            @string.GetComponent<Image>()
                .OnPointerDownAsObservable()
                .Where(_ => state == State.Idle)
                .Subscribe(_ =>
                {
                    notes.Clear();
                    // If the string covers any note now sounding in the player, all those notes
                    // are played and Run2NN advances to the next note; otherwise only the string's
                    // lowest note sounds.
                    if (midiPlayer
                        .currentMidiNotes
                        .Any(mn => instrument != Instrument.Bass
                            ? @string.lowerMidiNote <= mn && mn <= @string.upperMidiNote
                            : @string.bassLowerMidiNote <= mn && mn <= @string.bassUpperMidiNote))
                    {
                        notes.AddRange(midiPlayer.currentMidiNotes);
                        state = State.Run2NN;
                    }
                    else notes.Add(instrument != Instrument.Bass ? @string.lowerMidiNote : @string.bassLowerMidiNote);
                    PlayStrings();
                })
                .AddTo(this);
        }

        /// <summary>
        /// Plays and shakes every string whose range contains a pending note; a note inside several
        /// overlapping ranges sounds on each of them.
        /// </summary>
        void PlayStrings()
        {
            strunList.SelectMany(@string =>
                    notes.Where(note =>
                        instrument != Instrument.Bass
                            ? @string.lowerMidiNote <= note && note <= @string.upperMidiNote
                            : @string.bassLowerMidiNote <= note && note <= @string.bassUpperMidiNote)
                        .Select(note => new {note, @string}))
                .ToList()
                .ForEach(ns =>
                {
                    ns.@string.Play(ns.note);
                    ns.@string.Shake();
                });
        }

        public void Play()
        {
            // Starts playback from Idle; from Play it requests Run2NN, and while already in Run2NN
            // the state setter ignores the repeat.
            state = state == State.Idle ? State.Play : State.Run2NN;
        }

        public void CancelRecord()
        {
            recorder.Cancel();
        }

        /// <summary>
        /// Switching instrument rebuilds the melody list from that instrument's tracks, hides the
        /// other instrument's takts, places the strings for the chosen layout and selects the first
        /// track. Setting the current value again does nothing.
        /// </summary>
        public Instrument instrument
        {
            private get { return _instrument; }
            set
            {
                if (_instrument == value) return;
                _instrument = value;
                melodyItemList.Select(t => t.gameObject).ToList().ForEach(Destroy);
                melodyItemList.Clear();


                switch (instrument)
                {
                    case Instrument.Guitar:
                        tracklist = tracks
                            .guitarTracks
                            .OrderBy(t => t.index)
                            .ToList();
                        ClearTakts(Instrument.Bass);

                        break;
                    case Instrument.Bass:
                        tracklist = tracks
                            .bassTracks
                            .OrderBy(t => t.index)
                            .ToList();
                        ClearTakts(Instrument.Guitar);
                        break;
                }

                // When game.choose is 2, strings 4 and 5 are hidden and each string takes its
                // second stored position; strunList needs at least six entries.
                strunList[4].gameObject.SetActive(game.choose != 2);
                strunList[5].gameObject.SetActive(game.choose != 2);
                strunList.ForEach(@string =>
                {
                    @string.transform.localPosition = @string.pos6and4V3[game.choose == 2 ? 1 : 0];
                });
                tracklist.ForEach(AddToTrackList);
                // Needs at least one track, or indexing the empty list throws.
                SelectTrack(melodyItemList[0]);
            }
        }

        void AddToTrackList(Track track)
        {
            var go = Instantiate(melodyPrefab);
            go.transform.SetParent(melodyListTrans);
            // Resets scale after reparenting so the item keeps the prefab's size inside the list.
            go.transform.localScale = Vector3.one;
            var melodyItem = go.GetComponent<MelodyItem>();
            melodyItem.nameText.text = track.name;
            melodyItem.track = track;
            melodyItemList.Add(melodyItem);
            go.GetComponent<LockedItem>().key = track.key;
        }

        /// <summary>
        /// Stops and rewinds playback, then loads the track. It then moves the selected icon: the
        /// first item showing the selected sprite reverts to idle, and this item takes the selected
        /// sprite.
        /// </summary>
        public void SelectTrack(MelodyItem melodyItem)
        {
            state = State.Idle;
            midiPlayer.Reset();
            track = melodyItem.track;
            melodyItemList
                .Where(mi => mi.iconImage.sprite == selected)
                .Take(1)
                .ToList()
                .ForEach(mi => mi.iconImage.sprite = idle);
            melodyItem.iconImage.sprite = selected;
        }


        /// <summary>
        /// Strings whose note range, guitar or bass depending on the current instrument, contains
        /// the takt's note.
        /// </summary>
        IEnumerable<Struna> GetFrom(Takt takt)
        {
            return
                strunList.Where(
                    @string =>
                        instrument != Instrument.Bass
                            ? @string.lowerMidiNote <= takt.note && takt.note <= @string.upperMidiNote
                            : @string.bassLowerMidiNote <= takt.note && takt.note <= @string.bassUpperMidiNote);
        }

        void ShakeItBaby(Takt takt)
        {
            GetFrom(takt)
                .ForEach(s => s.Shake());
        }

        void StringsBacklit(Takt takt)
        {
            GetFrom(takt)
                .ForEach(s => s.image.color = Color.green);
        }

        /// <summary>
        /// Updates the markers for playback fraction cp. Unplayed takts at or before cp are marked
        /// played and their dots switch to the play sprite; strings shake only in Play state.
        /// </summary>
        void ActiveDot(double cp)
        {
            var taktsToDot = taktList.Where(t => !t.played && t.timeline <= cp).ToArray();
            if (state == State.Play)taktsToDot.ForEach(ShakeItBaby);

            taktsToDot
                .Do(t => t.played = true)
                .SelectMany(t => t.imageList.Where(im => im.gameObject.activeSelf))
                .ForEach(im => im.sprite = dotPlaySprite);

            // Walking backwards finds the latest passed takt, then the first takt after it. All
            // strings reset to white, and every takt sharing that next timeline, such as the notes
            // of a chord, backlights its strings green.
            taktList.AsEnumerable().Reverse()
                .Where(t => t.played && t.timeline < cp - Tolerance)
                .SelectMany(tp => taktList.Where(tn => tn.timeline > tp.timeline))
                .Take(1)
                .Do(_ => strunList.ForEach(s => s.image.color = Color.white))
                .SelectMany(tn => taktList.Where(ta => tn.timeline == ta.timeline))
                .ForEach(StringsBacklit);

            // At the start, the entry at index 1 of taktList decides which strings are backlit.
            if (cp == 0d)
            {
                strunList.ForEach(s => s.image.color = Color.white);
                taktList.Skip(1).Take(1)
                    .SelectMany(tn => taktList.Where(ta => tn.timeline == ta.timeline))
                    .ForEach(StringsBacklit);
            }
        }

        /// <summary>
        /// Clears the played flags and restores the default dots so the notes can trigger again.
        /// </summary>
        void ResetDots()
        {
            taktList
                .Do(t => t.played = false)
                .SelectMany(t => t.imageList.Where(im => im.gameObject.activeSelf))
                .ForEach(im => im.sprite = dotDefaultSprite);
        }

        /// <summary>
        /// Rewinds to the start in Idle, with the track scrolled back to its first position.
        /// </summary>
        public void RestartClick()
        {
            state = State.Idle;
            midiPlayer.Reset();
            trackRect.pivot = new Vector2(1, 0.5f);
            ResetDots();
            ActiveDot(0d);
        }

        /// <summary>
        /// Playback position as a fraction of the track: sample 96000 of 192000 gives 0.5.
        /// </summary>
        double cp
        {
            get { return (double) midiPlayer.sample / midiPlayer.totalTime; }
        }

        /// <summary>
        /// Target sample for Run2NN, set when that state is entered.
        /// </summary>
        uint to;
        [SerializeField] State _state;

        State state
        {
            get { return _state; }
            set
            {
                // Setting the current state again does nothing, so the player is not restarted.
                if (value == _state)return;
                _state = value;
                switch (value)
                {
                    case State.Idle:
                        midiPlayer.Stop();
                        playPauseBtn.image.sprite = playSprite;
                        break;
                    case State.Play:
                        midiPlayer.Play();
                        playPauseBtn.image.sprite = pause;
                        break;
                    case State.Run2NN:
                        // The target is the first note start strictly after the current sample, or
                        // totalTime when no note is left.
                        midiPlayer.NoteOn.Select(e => e.deltaTime).Where(s => s > midiPlayer.sample).Take(1)
                            .DefaultIfEmpty(midiPlayer.totalTime).ToList().ForEach(s => to = s);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", value, null);
                }
            }
        }

        void Update()
        {
            // Nothing advances or redraws while idle.
            if (state == State.Idle) return;

            switch (state)
            {
                case State.Idle:
                    break;
                case State.Play:

                    break;
                case State.Run2NN:
                    // Advances by frame time in samples, clamped at the target: 0.02 s at 48000 Hz
                    // adds 960.
                    var sample = (uint) (midiPlayer.sample + Time.deltaTime / s_time);
                    midiPlayer.sample = sample < to ? sample : to;
                    if (midiPlayer.sample == to)
                    {
                        // Reaching a note start switches to Idle; reaching totalTime is left to
                        // the end-of-track check below.
                        if (to != midiPlayer.totalTime)
                        {
                            state = State.Idle;
                            midiPlayer.sample = to;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // At the end, the track rewinds and the dots reset; playback resumes and the state
            // stays Play only if the player was playing.
            if (midiPlayer.sample >= midiPlayer.totalTime)
            {
                var play = midiPlayer.play;
                midiPlayer.Stop();
                midiPlayer.Reset();
                ResetDots();
                if (play) midiPlayer.Play();
                state = play ? State.Play : State.Idle;
            }

            var cp = this.cp;
            // Pivot x runs from 1 to 0 as cp goes from 0 to 1, which scrolls the track across the
            // view.
            trackRect.pivot = new Vector2((float) (1 - cp), 0.5f);
            ActiveDot(cp);
        }

        enum State
        {
            Idle,
            Play,
            Run2NN
        }
    }
}

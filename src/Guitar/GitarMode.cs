/*
 * Drives a guitar chord screen. Choice buttons pick a chord name for a row of slot buttons, the
 * name is looked up in the game's chord tables, and each string object gets the sound clip for its
 * fret, or none when that string is muted. A game.choose value of 2 selects the four-string set of
 * slots, panels and tables; any other value selects the six-string set. Awake wires every UniRx
 * stream once, and the streams built on OnEnableAsObservable with StartWith run at once and again
 * on each enable. Chord unlocks live in PlayerPrefs under "unlock" + choose + the lowercase button
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Midi;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Standard_Assets.Scripts;

namespace Guitar
{
    public class GitarMode : MonoBehaviour
    {
        public Game game;
        public List<Struna> strunList;
        [Header("Объекты")] public List<ThreeChord> threeChord;
        public List<ThreeChord> threeChord4;
        public List<Image> dotImageList;
        public GameObject chord6Obj, chord4Obj;
        public Image bgImage;
        [Header("Ресурсы")] public List<Sprite> chordBtnSprite;
        public List<Sprite> closeBtnSprite;
        public List<Sprite> bgSpriteList;
        [Header("Debug")] public string chordCurrent;
        [Header("Настройки")] public List<LockGitar> gitarLockList;

        [Serializable]
        public class LockGitar
        {
            public List<LockChord> chordList;
        }

        [Serializable]
        public class LockChord
        {
            public List<bool> isLock;
        }

        /// <summary>
        /// Assigned in RxSubscribe during Awake, so it points at the last instance that woke.
        /// </summary>
        [Header("Ubdate")] public static GitarMode Instance;
        [SerializeField] private MIDIPlayer midiPlayer;
        private void Awake() => RxSubscribe();
        /// <summary>
        /// engineOnly is a static member, so setting it here affects MIDIPlayer as a whole, not
        /// just the serialized midiPlayer.
        /// </summary>
        private void OnEnable() => MIDIPlayer.engineOnly = true;
        private void OnDisable()
        {
            // Stops playback, fades what is still sounding and empties the recorder each time the
            // screen is disabled.
            this.midiPlayer.Stop();
            this.midiPlayer.FadeAll();
            this.recorder.Clear();
        }
        public Sprite SelectChord;
        public Sprite UnselectChord;
        public Sprite SelectShordIcon;

        public Button[] Chord6Buttons;
        public Button[] Chord4Buttons;
        
        public Sprite SelectChordIcon;
        public Button ShowChordChoose;
        public GameObject Choose6, Choose4;
        
        /// <summary>
        /// Each array is the group of choice buttons for one six-string slot; the group at position
        /// i is paired with Chord6Buttons[i] by Zip.
        /// </summary>
        public Button[] // Click Buttons
                Chords61Button, 
                Chords62Button, 
                Chords63Button, 
                Chords64Button,
                Chords65Button,
                Chords66Button;
        
        public Button[] // Click Buttons
                Chords41Button, 
                Chords42Button, 
                Chords43Button,
                Chords44Button;
        
        /// <summary>
        /// Slot row of the active mode, refreshed on every enable and read by the selection and
        /// highlight-reset streams below.
        /// </summary>
        private Button[] chordButtons;
        /// <summary>
        /// Choice groups of the active mode in slot order, so list[i] belongs to chordButtons[i].
        /// </summary>
        private Button[][] list;
        
        [SerializeField]
        private Recorder recorder;

        private void RxSubscribe()
        {
            Instance = this;

            this.OnEnableAsObservable()
                .StartWith(Unit.Default)
                .Subscribe(_ =>
                {
                    // This subscription is registered before the others that read chordButtons and
                    // list, and StartWith fills both during Awake, before those streams first need
                    // them.
                    this.chordButtons = game.choose != 2 ? Chord6Buttons : Chord4Buttons;
                    list = game.choose != 2
                        ? new[]
                        {
                            Chords61Button,
                            Chords62Button,
                            Chords63Button,
                            Chords64Button,
                            Chords65Button,
                            Chords66Button
                        }
                        : new[]
                        {
                            Chords41Button,
                            Chords42Button,
                            Chords43Button,
                            Chords44Button
                        };

                });

            // Covers choice buttons of both modes; a button without a LockButton child is filtered
            // out and never locked.
            new[]
                {
                    Chords61Button,
                    Chords62Button,
                    Chords63Button,
                    Chords64Button,
                    Chords65Button,
                    Chords66Button,
                    Chords41Button,
                    Chords42Button,
                    Chords43Button,
                    Chords44Button
                }
                .ToObservable()
                .SelectMany(c => c.ToObservable())
                .SelectMany(b => Observable.Return(b.gameObject.Child("LockButton")).Where(lb => lb != null)
                .SelectMany(lb => Observable.Merge(
                      lb.GetComponent<Button>().OnClickAsObservable().Do(_ => game.rxPopup.gameObject.SetActive(true))
                      .SelectMany(_ => RxPopup.result.Take(1).Where(r => r == Ads.ShowResult.Finished).Select(__ => true))
                      .Do(_ => PlayerPrefs.SetInt("unlock" + game.choose + b.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower(), 1))
                      .Do(_ => game.rxPopup.gameObject.SetActive(false)),
                  this.OnEnableAsObservable().StartWith(Unit.Default).Select(_ => PlayerPrefs.GetInt("unlock" + game.choose + b.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower()) == 1))
                      .Do(unlock => lb.SetActive(!unlock))))
                .Subscribe();

            // On enable, finds in each group the choice button whose text matches its slot's
            // current text. If that chord is still locked, its icon is cleared and the slot falls
            // back to the first unlocked button in the group, whose icon is then selected. If none
            // is unlocked, the slot text stays as it was.
            this.OnEnableAsObservable()
                .StartWith (Unit.Default)
                .SelectMany(_ => list.ToObservable().Zip(chordButtons.ToObservable(), (c1, c2) => new {c1, c2}).SelectMany(p => p.c1.ToObservable()
                    .Where(bs => bs.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower() ==
                                 p.c2.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower())
                    .GroupBy(bs => PlayerPrefs.GetInt("unlock" + game.choose +
                                                    bs.gameObject.Child("ChordText").GetComponent<Text>().text
                                                        .ToLower()) != 1)
                    .SelectMany(gp => gp.Key
                          ? gp.Do(sb => sb.SelectIcon(false)).SelectMany(__ => p.c1.ToObservable().Where(b =>
                                      PlayerPrefs.GetInt("unlock" + game.choose +
                                                         b.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower()) ==
                                      1).Take(1)).Do(defaultChord =>
                                  p.c2.gameObject.Child("ChordText").GetComponent<Text>().text =
                                      defaultChord.gameObject.Child("ChordText").GetComponent<Text>().text)
                          : (IObservable<Button>)gp))
                ).Subscribe(bs => bs.SelectIcon(true));

            // Six-string chord picking: a click in group i clears the group's icons and all slot
            // highlights, marks the clicked button and slot i, and sends the lowercase name to
            // SetChord.
            new[] 
                {
                    Chords61Button,
                    Chords62Button,
                    Chords63Button,
                    Chords64Button,
                    Chords65Button,
                    Chords66Button
                }
                .ToObservable()
                .Zip(Chord6Buttons.ToObservable(), (c1, c2) => new {c1, c2})
                .SelectMany(p => p.c1.ToObservable()
                .SelectMany(b => b.OnClickAsObservable().Select(_ => b))
                .Select(btn =>
                {
                    p.c1.ToList().ForEach(b => b.SelectIcon(false));
                    this.chordButtons.ToList().ForEach(b => b.image.sprite = UnselectChord);
                    btn.SelectIcon(true);
                    p.c2.image.sprite = SelectChord;
                    return (btn.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower());
                })
                .Do(ch => p.c2.gameObject.Child("ChordText").GetComponent<Text>().text = 
                    $"{Char.ToUpper(ch[0])}{ch.Substring(1)}")
                ).Subscribe(SetChord);

            // Same flow for the four-string groups paired with Chord4Buttons.
            new[] 
                {
                    Chords41Button,
                    Chords42Button,
                    Chords43Button,
                    Chords44Button
                }
                .ToObservable()
                .Zip(Chord4Buttons.ToObservable(), (c1, c2) => new {c1, c2})
                .SelectMany(p => p.c1.ToObservable()
                .SelectMany(b => b.OnClickAsObservable().Select(_ => b))
                .Select(btn =>
                {
                    p.c1.ToList().ForEach(b => b.SelectIcon(false));
                    this.chordButtons.ToList().ForEach(b => b.image.sprite = UnselectChord);
                    btn.SelectIcon(true);
                    p.c2.image.sprite = SelectChord;
                    return (btn.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower());
                })
                .Do(ch => p.c2.gameObject.Child("ChordText").GetComponent<Text>().text = 
                    $"{Char.ToUpper(ch[0])}{ch.Substring(1)}")
                ).Subscribe(SetChord);
                
            
            // Clears all slot highlights on each enable; the chord set by init is not highlighted
            // until a slot is clicked.
            this.OnEnableAsObservable()
                .StartWith (Unit.Default)
                .SelectMany(_ => this.chordButtons.ToObservable())
                .Subscribe(b => b.image.sprite = UnselectChord);
                
            
            // Slot clicks toggle. Clicking the slot whose lowercase text equals chordCurrent sends
            // "none" and leaves every slot unhighlighted; any other slot is highlighted and its
            // chord is set. GroupBy checks chordCurrent on each click, so the key reflects the
            // latest SetChord.
            this.Chord6Buttons.ToObservable()
                .SelectMany(b => b.OnClickAsObservable().Select(_ => b))
                .Do(_ => {
                    this.Chord6Buttons.ToList().ForEach(b => b.image.sprite = UnselectChord);
                })
                .GroupBy(b => b.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower() == chordCurrent)
                .SelectMany(gp => gp.Key
                    ? gp.Select(_ => "none")
                    : gp.Do(b => b.image.sprite = SelectChord)
                        .Select(b => b.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower()))
                .Subscribe(SetChord);

            // Four-string counterpart of the slot toggle above.
            this.Chord4Buttons.ToObservable()
                .SelectMany(b => b.OnClickAsObservable().Select(_ => b))
                .Do(_ =>
                {
                    this.Chord4Buttons.ToList().ForEach(b => b.image.sprite = UnselectChord);
                })
                .GroupBy(b => b.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower() == chordCurrent)
                .SelectMany(gp => gp.Key
                    ? gp.Select(_ => "none")
                    : gp.Do(b => b.image.sprite = SelectChord)
                        .Select(b => b.gameObject.Child("ChordText").GetComponent<Text>().text.ToLower()))
                .Subscribe(SetChord);


            // Toggles between the slot panel and the chooser. It also fires on disable when the
            // slot panel is hidden, so the screen is switched back to the slot view.
            this.ShowChordChoose.OnClickAsObservable()
                .Merge(this.OnDisableAsObservable().Where(_ => (game.choose != 2 ? this.chord6Obj : this.chord4Obj).activeSelf == false))
                .Select(_ => game.choose != 2 ? new {chord = chord6Obj, choose = this.Choose6} : new {chord = chord4Obj, choose = this.Choose4})
                .Select(p => p.chord.activeSelf ? 
                            DOTween.Sequence()
                            .Pause()
                            .Append(p.chord.GetComponent<RectTransform>().DOAnchorPosX(120, 0.3f)
                                .OnComplete(() => { p.chord.SetActive(false);}))
                            .Join(ShowChordChoose.GetComponent<RectTransform>().DOLocalMoveX(204, 0)
                                .OnPlay(() => { ShowChordChoose.interactable = false;}))
                            .Append(p.choose.GetComponent<RectTransform>().DOAnchorPosX(0, 0.3f)
                                .OnPlay(() =>
                                {
                                    p.choose.SetActive(true);
                                }))
                            .OnComplete(() => { ShowChordChoose.interactable = true; }) :
                            DOTween.Sequence()
                            .Pause()
                            .Append(p.choose.GetComponent<RectTransform>().DOAnchorPosX(366, 0.3f)
                                .OnComplete(() => { p.choose.SetActive(false);}))
                            .Join(ShowChordChoose.GetComponent<RectTransform>().DOLocalMoveX(440, 0)
                                .OnPlay(() => { ShowChordChoose.interactable = false; }))
                            .Append(p.chord.GetComponent<RectTransform>().DOAnchorPosX(0, 0.3f)
                                .OnPlay(() =>
                                {
                                    p.chord.SetActive(true);
                                }))
                            .OnComplete(() => { ShowChordChoose.interactable = true; }))
                .Subscribe(seq => seq.Play());
        }

        /// <summary>
        /// Resets the string sounds through SetChord("none") and lays out the mode. Strings 0 and 1
        /// are shown only in six-string mode, and every string moves to pos6and4V3[0] for six
        /// strings or [1] for four.
        /// </summary>
        public void init()
        {
            SetChord("none");
            this.strunList[0].gameObject.SetActive(game.choose != 2);
            this.strunList[1].gameObject.SetActive(game.choose != 2);
            this.chord4Obj.SetActive(game.choose == 2);
            this.chord6Obj.SetActive(game.choose != 2);
            foreach (var s in strunList)
            {
                s.transform.localPosition = s.pos6and4V3[game.choose != 2 ? 0 : 1];
            }
        }

        /// <summary>
        /// chordCurrent is stored before the lookup, so an unknown name such as "none" still
        /// becomes the current chord. Because the method returns early in that case, the strings
        /// keep their previous sources.
        /// </summary>
        public void SetChord(string name)
        {
            chordCurrent = name;
            if (game.choose != 2)
            {
                var chord = game.chords.dict6.FirstOrDefault(x => x.name == name);
                if (chord == null)
                {
                    print("NOT FIND NAME");
                    return;
                }
                for (int i = 0; i < chord.frets.Count; i++)
                {
                    // frets[i] drives strunList[5 - i] with clip row 6 - i. For example, i = 0
                    // sets strunList[5] from row 6, and i = 5 sets strunList[0] from row 1. A fret
                    // of -1 mutes the string with a null source.
                    strunList[5 - i].source = chord.frets[i] == -1 ? null : game.soundList[game.choose].sound[6 - i, chord.frets[i]];
                }
            }
            else
            {                
                var chord = game.chords.dict4.FirstOrDefault(x => x.name == name);
                if (chord == null)
                {
                    print("NOT FIND NAME");
                    return;
                }
                for (int i = 0; i < chord.frets.Count; i++)
                {
                    // 3 - i + 2 equals 5 - i, so four-string chords use strunList[5] down to
                    // strunList[2]. These are the strings init leaves visible. Clip rows run from
                    // 4 at i = 0 to 1 at i = 3.
                    strunList[3 - i + 2].source = chord.frets[i] == -1 ? null : game.soundList[game.choose].sound[4 - i, chord.frets[i]];
                }
            }
        }
    }
}

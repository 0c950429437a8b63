// Builds in code the objects that the game's scene would hold, with their serialized fields set and
// their buttons wired, under one inactive root that is activated once all is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Guitar;
using Midi;
using Standard_Assets.Scripts.UI.Toast;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// The root every Find path starts from; set by Build, so Find works only after Build.
    /// </summary>
    public static GameObject root;

    // clip gives the sound of a MIDI note (28..70).
    public static GameObject Build(Func<int, AudioClip> clip)
    {
        root = new GameObject("Scene");
        // Kept inactive so the components added below don't run Awake or OnEnable yet:
        // RxPopup.Awake, Toast.Awake and TweenBehaviour.Awake read fields that are only set
        // further down.
        root.SetActive(false);
        var r = root.transform;
        Add<EventSystem>(r, "EventSystem");
        var game = Add<Game>(r, "Game");
        var mixer = new AudioMixer("Ui", "Pitch", "Decay");

        var sounds = Node(r, "Sounds").transform;
        // The two guitar sound sets each get 31 clips, one per note from 40 to 70 in order.
        for (var i = 0; i < 2; i++)
            Set(Add<Sound>(sounds, "Guitar" + (i + 1)), "clips", Enumerable.Range(40, 31).Select(clip).ToList());
        var bass = Add<Sound>(sounds, "Bass");
        bass.isBass = true;
        // The bass gets 28 sources in groups of seven, highest first: k<7 gives 43..49, and for
        // k≥7 the group k/7 starts at 38, 33 or 28, plus k%7; e.g. k 9 is 28+(4-2)*5+2 = 40 and k
        // 21 is 28. The group starts are the bass strings' lower notes in BuildMelody.
        for (var k = 0; k < 28; k++)
            Add<AudioSource>(bass.transform, "" + k).clip = clip(k < 7 ? 43 + k : 28 + (4 - (k / 7 + 1)) * 5 + k % 7);
        // Children come in creation order, so the list is Guitar1, Guitar2, Bass, matching choose
        // 0, 1 and 2 in Game.
        game.soundList = sounds.Cast<Transform>().Select(t => t.GetComponent<Sound>()).ToList();

        var midi = Node(r, "MIDIPlayer").AddComponent<MIDIPlayer>();
        // Set writes through reflection, so it reaches private serialized fields.
        Set(midi, "gain", .5f);
        Set(midi, "fade", .05f);
        var recorder = Node(r, "Recorder").AddComponent<Recorder>();
        Set(recorder, "fileName", "record");
        Set(recorder, "mixer", mixer);

        var canvas = Node(r, "Canvas");
        var c = canvas.transform;
        var ui = canvas.AddComponent<UI>();
        var fx = canvas.AddComponent<FX>();
        Set(ui, "fx", fx);
        // The menu music is played after activation, at the end of Build.
        canvas.AddComponent<AudioSource>().clip = Clip("menu music");
        Set(ui, "background", Picture(c, "Background"));
        Set(ui, "backs", Sprites("back guitar", "back electric", "back bass"));
        Set(ui, "fade", 1f);
        Set(ui, "showPopup", Clip("show popup"));
        Set(ui, "closePopup", Clip("close popup"));
        ui.clickSnd = Add<AudioSource>(c, "Click");
        ui.urlMoreGames = "https://example.com/more-games";
        ui.urlPolicy = "https://example.com/privacy-policy";
        ui.active = Art("fx active");
        ui.idle = Art("fx idle");

        // Only the menu screen starts active; the choose and game screens start hidden.
        var menu = Screen(c, "Menu", true);
        ui.menuCanvasGroup = menu;
        var m = menu.transform;
        var title = Picture(m, "Title", "title").gameObject;
        // The title moves from (0,400) to (0,250) in half a second, and the Join tween added next
        // scales it from half to full size, also in half a second.
        Tween<MoveTween>(title, AddType.Append, .5f).Set(t => { t.origin = new Vector3(0, 400); t.value = new Vector3(0, 250); });
        Tween<ScaleTween>(title, AddType.Join, .5f).Set(t => { t.origin = Vector3.one * .5f; t.value = Vector3.one; });
        // With a Sequenser on the title, TweenBehaviour.OnEnable returns early, so these two
        // tweens don't build or play on their own.
        Set(title.AddComponent<Sequenser>(), "disableEvents", true);
        // The logo turns a full -360 degrees about z every four seconds, looping.
        var logo = Tween<RotateTween>(Picture(m, "Logo", "logo").gameObject, AddType.Append, 4);
        logo.value = new Vector3(0, 0, -360);
        logo.loop = true;
        // Gets a Text child with the English label and a LocalizeText holding the Russian one.
        var play = Button(m, "Play", ui.btnPlay, "PLAY NOW", "ИГРАТЬ");
        play.gameObject.AddComponent<Shake>();
        Button(m, "MoreGames", ui.btnMoreGames, "MORE GAMES", "ДРУГИЕ ИГРЫ");
        ui.policyText = Button(m, "Policy", ui.btnPolicy, "Privacy Policy").GetComponentInChildren<Text>(true);
        Button(m, "Sound", ui.btnSound);
        Button(m, "Vibration", ui.btnVibro);

        var choose = Screen(c, "Choose", false);
        ui.chooseCanvasGroup = choose;
        var ch = choose.transform;
        // Select's index gives each button its own i, so they call btnChoose with 0, 1, 2 and
        // btnChooseMode with 0, 1, matching Game.choose and Game.mode.
        ui.guitarBtnList = new[] { "Guitar", "Electric", "Bass" }.Select((n, i) => Slide(Button(ch, n, () => ui.btnChoose(i)))).ToList();
        ui.guitarModeBtnList = new[] { "Chords", "Melodies" }.Select((n, i) => Slide(Button(ch, n, () => ui.btnChooseMode(i)))).ToList();
        // Apply grows from nothing to full size in 0.3 s each time it becomes active.
        Tween<ScaleTween>(Button(ch, "Apply", ui.applyChoose).gameObject, AddType.Append, .3f).Set(t => { t.origin = Vector3.zero; t.value = Vector3.one; });
        Button(ch, "Back", ui.btnBack2);

        var screen = Screen(c, "GameScreen", false);
        ui.gameCanvasGroup = screen;
        var s = screen.transform;
        var bg = Picture(s, "Background");
        // The back button slides from x -500 to -300 at height 300.
        Tween<MoveTween>(Button(s, "Back", ui.btnBack).gameObject, AddType.Append, .3f).Set(t => { t.origin = new Vector3(-500, 300); t.value = new Vector3(-300, 300); });
        ui.fxPopup = Node(s, "FXPopup", false);
        ui.showFXPopup = Button(s, "FX", () => ui.fxPopup.SetActive(true));
        var f = ui.fxPopup.transform;
        Set(fx, "mixer", mixer);
        // Pitch runs 0..2 from 1, reverb 0.1..20 from 0.1 and speed -0.5..0.5 from 0.
        Set(fx, "pitch", Slider(f, "Pitch", 0, 2, 1));
        Set(fx, "reverb", Slider(f, "Reverb", .1f, 20, .1f));
        Set(fx, "speed", Slider(f, "Speed", -.5f, .5f, 0));
        Button(f, "Close", () => ui.fxPopup.SetActive(false));
        // The record button calls its own Record on click and gets its image, its button and the
        // idle and recording sprites.
        var record = Button(s, "Record").gameObject.AddComponent<RecordButton>();
        record.GetComponent<Button>().onClick.AddListener(record.Record);
        Set(record, "image", record.GetComponent<Image>());
        Set(record, "button", record.GetComponent<Button>());
        Set(record, "idle", Art("record idle"));
        Set(record, "record", Art("record on"));
        Set(record, "flashTime", .5f);

        // Both play modes start hidden; the same objects are handed to Game, UI and FX.
        var gitar = Node(s, "Guitar", false).AddComponent<GitarMode>();
        var melody = Node(s, "Melody", false).AddComponent<Guitar.PlayMode>();
        game.gitar = gitar;
        game.play = melody;
        Set(ui, "guitar", gitar.gameObject);
        ui.play = melody.gameObject;
        Set(fx, "guitarMode", gitar.gameObject);
        Set(fx, "playMode", melody.gameObject);
        Button(s, "CancelRecord", melody.CancelRecord);
        BuildGitar(gitar, game, bg, midi, recorder);
        BuildMelody(melody, game, midi, recorder, fx, s);
        ui.tracklist = Node(s, "TrackList", false);
        ui.tracklist.AddComponent<CanvasGroup>();
        melody.melodyListTrans = Node(ui.tracklist.transform, "Items").transform;

        var popup = Node(c, "RxPopup", false).AddComponent<RxPopup>();
        popup.question = Add<Text>(popup.transform, "Question");
        // An empty label still creates the Text child that RxPopup.Awake looks up to write the
        // localized yes.
        popup.yesButton = Button(popup.transform, "Yes", null, "");
        Button(popup.transform, "Close", popup.Close);
        game.rxPopup = popup;
        var toast = Node(c, "Toast").AddComponent<Toast>();
        toast.text = Add<Text>(toast.transform, "Text");

        // Activating runs the held-back Awake and OnEnable calls with every field above already
        // set.
        root.SetActive(true);
        canvas.GetComponent<AudioSource>().Play();
        return root;
    }

    static void BuildGitar(GitarMode gitar, Game game, Image bg, MIDIPlayer midi, Recorder recorder)
    {
        var g = gitar.transform;
        gitar.game = game;
        gitar.bgImage = bg;
        gitar.bgSpriteList = Sprites("guitar", "electric", "bass").ToList();
        Set(gitar, "midiPlayer", midi);
        Set(gitar, "recorder", recorder);
        gitar.SelectChord = Art("chord selected");
        gitar.UnselectChord = Art("chord");
        gitar.SelectChordIcon = Art("chord icon");
        gitar.strunList = Strings(g, (k, str) =>
        {
            Set(str, "idx", k);
            // Two layouts by string count: with six strings y = 150 - 60k, from 150 down to -150;
            // with four, y = 150 - 100(k - 2), so strings k 2..5 span 150 to -150.
            str.pos6and4V3 = new List<Vector3> { new Vector3(0, 150 - k * 60), new Vector3(0, 150 - (k - 2) * 100) };
        });
        gitar.chord6Obj = Node(g, "Chords6");
        gitar.chord4Obj = Node(g, "Chords4", false);
        gitar.Chord6Buttons = new[] { "Am", "C", "D", "Em", "G", "E" }.Select(n => Chord(gitar.chord6Obj.transform, n)).ToArray();
        gitar.Chord4Buttons = new[] { "E", "A", "D", "G" }.Select(n => Chord(gitar.chord4Obj.transform, n)).ToArray();
        gitar.ShowChordChoose = Button(g, "ShowChordChoose");
        gitar.Choose6 = Node(g, "Choose6", false);
        gitar.Choose4 = Node(g, "Choose4", false);
        // Each row offers the chords for one slot; the last of each row is locked.
        var rows6 = new[] { "Am A A7", "C C7 F", "D Dm D7", "Em E7 B7", "G G7 C7", "E Em E7" }.Select((row, i) => Row(gitar.Choose6, i, row)).ToArray();
        // Rows go one per slot in order, so rows4[0] lands in Chords41Button.
        var rows4 = new[] { "E Em F", "A Am C", "D C G", "G E A" }.Select((row, i) => Row(gitar.Choose4, i, row)).ToArray();
        (gitar.Chords61Button, gitar.Chords62Button, gitar.Chords63Button, gitar.Chords64Button, gitar.Chords65Button, gitar.Chords66Button) =
            (rows6[0], rows6[1], rows6[2], rows6[3], rows6[4], rows6[5]);
        (gitar.Chords41Button, gitar.Chords42Button, gitar.Chords43Button, gitar.Chords44Button) = (rows4[0], rows4[1], rows4[2], rows4[3]);
    }

    static Button[] Row(GameObject choose, int i, string chords)
    {
        var row = Node(choose.transform, "Row" + (i + 1)).transform;
        var buttons = chords.Split(' ').Select(n => Chord(row, n)).ToArray();
        // The LockButton is a child of the row's last chord button.
        Button(buttons.Last().transform, "LockButton");
        return buttons;
    }

    static void BuildMelody(Guitar.PlayMode melody, Game game, MIDIPlayer midi, Recorder recorder, FX fx, Transform screen)
    {
        var p = melody.transform;
        melody.game = game;
        Set(melody, "midiPlayer", midi);
        Set(melody, "recorder", recorder);
        Set(melody, "fx", fx);
        Set(melody, "sample2pixel", .01f);
        melody.melodyObj = Node(p, "View");
        var view = melody.melodyObj.transform;
        // Ranges of each string, lowest first, for the guitar and the bass (Sound.strings).
        int[] low = { 40, 45, 50, 55, 59, 64 }, high = { 44, 49, 54, 58, 63, 70 }, bassLow = { 28, 33, 38, 43, 0, 0 }, bassHigh = { 32, 37, 42, 49, 0, 0 };
        // Only strings k 0..3 have bass ranges; k 4 and 5 get zeros. E.g. k 0 spans 40..44 on the
        // guitar and 28..32 on the bass.
        melody.strunList = Strings(view, (k, str) =>
        {
            Set(str, "idx", k);
            (str.lowerMidiNote, str.upperMidiNote, str.bassLowerMidiNote, str.bassUpperMidiNote) = ((byte)low[k], (byte)high[k], (byte)bassLow[k], (byte)bassHigh[k]);
            // The reverse of the chord view: y = 60k - 150, so with six strings k 0 sits at -150
            // and k 5 at 150; with four, y = 100k - 150.
            str.pos6and4V3 = new List<Vector3> { new Vector3(0, k * 60 - 150), new Vector3(0, k * 100 - 150) };
        });
        melody.trackRect = Node(view, "Track").GetComponent<RectTransform>();
        melody.dotPlaySprite = Art("dot played");
        melody.dotDefaultSprite = Art("dot");
        // Guitar and bass each get 32 hidden notes under the track, each with six dots showing the
        // default sprite.
        Set(melody, "guitarTakts", Takts(melody.trackRect, "GuitarTakt", melody.dotDefaultSprite));
        Set(melody, "bassTakts", Takts(melody.trackRect, "BassTakt", melody.dotDefaultSprite));
        melody.playSprite = Art("play");
        melody.pause = Art("pause");
        melody.playPauseBtn = Button(p, "PlayPause", melody.Play);
        Button(p, "Restart", melody.RestartClick);
        melody.locked = Art("locked");
        melody.selected = Art("selected");
        melody.idle = Art("idle");
        // A template for melody list entries, with its button, icon and name set here; PlayMode
        // gets it as melodyPrefab.
        var prefab = Host.Prefab("MelodyItem");
        var item = prefab.AddComponent<MelodyItem>();
        prefab.AddComponent<LockedItem>();
        item.button = prefab.AddComponent<Button>();
        item.iconImage = Picture(prefab.transform, "Icon");
        item.nameText = Add<Text>(prefab.transform, "Name");
        melody.melodyPrefab = prefab;
    }

    /// <summary>
    /// Notes are numbered from 1, e.g. GuitarTakt1..GuitarTakt32, and their dots Dot1..Dot6.
    /// </summary>
    static List<Takt> Takts(Transform track, string name, Sprite dot) => Enumerable.Range(1, 32).Select(i =>
    {
        var takt = Node(track, name + i, false).AddComponent<Takt>();
        takt.imageList = Enumerable.Range(1, 6).Select(k => Picture(takt.transform, "Dot" + k)).ToList();
        takt.imageList.ForEach(dotImage => dotImage.sprite = dot);
        return takt;
    }).ToList();

    /// <summary>
    /// Makes String1..String6 under a Strings node, each with an Image, and calls set with k 0..5
    /// before the list is returned.
    /// </summary>
    static List<Struna> Strings(Transform parent, Action<int, Struna> set)
    {
        var strings = Node(parent, "Strings").transform;
        return Enumerable.Range(0, 6).Select(k =>
        {
            var str = Add<Struna>(strings, "String" + (k + 1));
            str.image = str.gameObject.AddComponent<Image>();
            set(k, str);
            return str;
        }).ToList();
    }

    static Button Chord(Transform parent, string name)
    {
        var b = Button(parent, name);
        Add<Text>(b.transform, "ChordText").text = name;
        return b;
    }

    // A choice button whose picture slides up when chosen.
    static Button Slide(Button b)
    {
        // The picture sits in a Mask child and is named Guitar.
        Picture(Node(b.transform, "Mask").transform, "Guitar");
        return b;
    }

    static CanvasGroup Screen(Transform parent, string name, bool active) => Node(parent, name, active).AddComponent<CanvasGroup>();

    /// <summary>
    /// Adds a tween of type T on g, aimed at g's own transform, with the given add type and
    /// duration; its Awake and OnEnable run later, when the root is activated.
    /// </summary>
    static T Tween<T>(GameObject g, AddType add, float time) where T : TweenBehaviour
    {
        var t = g.AddComponent<T>();
        t._addType = add;
        t._time = time;
        t._overrideOrigin = true;
        t.target = g.transform;
        return t;
    }

    /// <summary>
    /// Runs set on o and hands o back, so a tween can be made and configured in one expression, as
    /// in Tween&lt;MoveTween&gt;(...).Set(t =&gt; ...).
    /// </summary>
    static T Set<T>(this T o, Action<T> set)
    {
        set(o);
        return o;
    }

    static Slider Slider(Transform parent, string name, float min, float max, float value)
    {
        var slider = Add<Slider>(parent, name);
        (slider.minValue, slider.maxValue, slider.value) = (min, max, value);
        return slider;
    }

    /// <summary>
    /// The sprite is named after the button. russian needs label too, as it goes on the Text child
    /// that label creates; without it Find gives null and the call throws.
    /// </summary>
    static Button Button(Transform parent, string name, UnityAction click = null, string label = null, string russian = null)
    {
        var b = Add<Button>(parent, name);
        b.gameObject.AddComponent<Image>().sprite = Art(name);
        if (click != null) b.onClick.AddListener(click);
        if (label != null) Add<Text>(b.transform, "Text").text = label;
        if (russian != null) b.transform.Find("Text").gameObject.AddComponent<LocalizeText>().text_ru = russian;
        return b;
    }

    static Image Picture(Transform parent, string name, string sprite = null)
    {
        var image = Add<Image>(parent, name);
        if (sprite != null) image.sprite = Art(sprite);
        return image;
    }

    static T Add<T>(Transform parent, string name) where T : Component => Node(parent, name).AddComponent<T>();

    /// <summary>
    /// The active state is set before parenting, so the node is active in the hierarchy only if
    /// every node up to the root is active.
    /// </summary>
    static GameObject Node(Transform parent, string name, bool active = true)
    {
        var g = new GameObject(name);
        g.SetActive(active);
        g.transform.SetParent(parent);
        return g;
    }

    // Blank placeholders for the art and the sounds that the scene would reference.
    static Sprite Art(string name) => new Sprite { name = name };
    static Sprite[] Sprites(params string[] names) => names.Select(Art).ToArray();
    /// <summary>
    /// One silent mono sample at 44.1 kHz.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 1, 1, 44100, false);

    /// <summary>
    /// Walks from the runtime type up through its base types, asking each for its own field, so a
    /// private field declared in a base class is found; a name found on none throws
    /// MissingFieldException and Build stops.
    /// </summary>
    static void Set(object o, string field, object value)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo info)
            {
                info.SetValue(o, value);
                return;
            }
        throw new MissingFieldException(o.GetType().Name, field);
    }

    // The object at a path from the root, such as "Canvas/Menu/Play"; a number names a child by its place.
    public static GameObject Find(string path) => path.Split('/', StringSplitOptions.RemoveEmptyEntries)
        .Aggregate(root.transform, (t, n) => t?.Find(n) ?? (int.TryParse(n, out var i) && i < t?.childCount ? t.GetChild(i) : null))?.gameObject;
}

// The game's parts, each through the start's scene, driven through the engine stand-in's host side as a player would.
// One scene serves all the tests, as one scene serves the game: each test starts from the menu.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Guitar;
using Midi;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every field is static and set once by the static constructor. Parallel runs are off because all
/// tests drive the same static Host, scene and PlayerPrefs, and whatever a test changes stays for
/// the next test unless it puts it back.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Becomes persistentDataPath, so record.wav and record.mp3 land here; it is also the child
    /// process's working directory in the language test.
    /// </summary>
    static readonly string dir = Directory.CreateTempSubdirectory("guitar").FullName;
    /// <summary>
    /// Every line the game sends to Host.log, in order. The Links test clears it under the same
    /// lock before looking for its own lines.
    /// </summary>
    static readonly List<string> log = new List<string>();
    /// <summary>
    /// The last audio block Host handed out. Tests read mix[0] for what sounds at a block's start;
    /// it starts empty, so indexing it before any audio frame throws.
    /// </summary>
    static float[] mix = new float[0];
    /// <summary>
    /// The largest absolute sample over all blocks since the last reset to 0. Only the Melodies
    /// test resets and reads it.
    /// </summary>
    static float loudest;
    const string Guitar = "Canvas/GameScreen/Guitar/", Melody = "Canvas/GameScreen/Melody/";

    /// <summary>
    /// persistentDataPath is set before Scene.Build, so the scene sees the temp folder from the
    /// start; Run(1.5f) then steps about 90 frames before any test.
    /// </summary>
    static GameTests()
    {
        Application.persistentDataPath = dir;
        Host.log = s => { lock (log) log.Add(s); };
        Host.audio += m =>
        {
            mix = m;
            loudest = Math.Max(loudest, m.Max(Math.Abs));
        };
        Scene.Build(Clip);
        Run(1.5f);
    }

    // Note n sounds as a constant n / 1000 for 4000 samples, so the mix tells which notes sound.
    static AudioClip Clip(int n)
    {
        // The name is the note number as text, which Sources() and GetClip are compared against.
        // 4000 samples at 44100 Hz last about 0.09 s; Clip(64) is named 64 and every sample is
        // 0.064.
        var clip = AudioClip.Create("" + n, 4000, 1, 44100, false);
        clip.SetData(Enumerable.Repeat(n / 1000f, 4000).ToArray(), 0);
        return clip;
    }

    static void Run(float seconds)
    {
        // Steps about seconds × 60 frames of 1/60 s, so Run(.5f) is about 30 frames. Run(0) steps
        // none, which lets Click(path, 0) leave the frames to the caller.
        for (var t = 0f; t < seconds; t += 1 / 60f) Host.Frame(1 / 60f);
    }

    static GameObject Find(string path) => Scene.Find(path);
    static T Get<T>(string path) => Find(path).GetComponent<T>();
    static bool Active(string path) => Find(path).activeInHierarchy;
    static string Sprite(string path) => Get<Image>(path).sprite.name;
    /// <summary>
    /// Reads a non-public instance field by reflection; a wrong name makes GetField return null and
    /// the call throw NullReferenceException.
    /// </summary>
    static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    static void Click(string path, float wait = .5f)
    {
        Host.Click(Find(path));
        Run(wait);
    }

    static void Escape()
    {
        Host.Key(KeyCode.Escape);
        Run(.5f);
    }

    // Back to the menu from wherever the game was left.
    static void Menu()
    {
        // With the popups hidden, the loop below presses Escape only while a screen other than the
        // menu is up, so it never presses Escape on the bare menu, which sets Host.quit.
        Find("Canvas/GameScreen/FXPopup").SetActive(false);
        Find("Canvas/RxPopup").SetActive(false);
        while (!Active("Canvas/Menu") || Active("Canvas/Choose") || Active("Canvas/GameScreen")) Escape();
        // Most tests open through here, so an error recorded by Host in one test fails the next
        // one at this check.
        Assert.Empty(Host.errors);
    }

    // instrument: 0 guitar, 1 electric, 2 bass; mode: 0 chords, 1 melodies.
    static void Enter(int instrument, int mode)
    {
        Menu();
        Click("Canvas/Menu/Play");
        // The index picks the button name, so Enter(2, 1) clicks Bass then Melodies; a number
        // outside these arrays throws IndexOutOfRangeException.
        Click("Canvas/Choose/" + new[] { "Guitar", "Electric", "Bass" }[instrument]);
        Click("Canvas/Choose/" + new[] { "Chords", "Melodies" }[mode]);
        Click("Canvas/Choose/Apply");
    }

    static void Strum(params int[] strings)
    {
        Run(.2f);
        foreach (var k in strings) Host.Enter(Find(Guitar + "Strings/String" + k));
        // One frame after the strings are entered, so the next block in mix holds their notes.
        Host.Frame(1 / 60f);
    }

    /// <summary>
    /// One clip name per string, first to sixth. ?. gives null for a string with no source, such as
    /// the sixth string in the C chord.
    /// </summary>
    static string[] Sources() => Enumerable.Range(1, 6).Select(k => Get<Struna>(Guitar + "Strings/String" + k).source?.clip.name).ToArray();

    [Fact]
    public void Start_ShowsTheMenuInEnglish_AndInRussianWhereTheLanguageIsRussian_WithRotationsScalesAndSlidersInInvariantNumbers()
    {
        Menu();
        Assert.Equal(1, Get<CanvasGroup>("Canvas/Menu").alpha);
        Assert.Equal("PLAY NOW", Get<Text>("Canvas/Menu/Play/Text").text);
        Assert.Equal("Privacy Policy", Get<Text>("Canvas/Menu/Policy/Text").text);

        // The game's own assembly runs again as a child process with LANG set to ru_RU.UTF-8,
        // which Application.systemLanguage maps to Russian; this process keeps the English menu.
        var start = new ProcessStartInfo("dotnet", $"\"{typeof(Scene).Assembly.Location}\" none out.wav")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir, Environment = { ["LANG"] = "ru_RU.UTF-8" }
        };
        using var process = Process.Start(start);
        process.StandardInput.Write("wait 0.1\nshow Canvas/Menu\nwait 1\nclick Canvas/Menu/Play\nwait 0.5\nclick Canvas/Choose/Apply\nwait 0.8\n" +
            "click Canvas/GameScreen/FX\nwait 0.3\nslide Canvas/GameScreen/FXPopup/Pitch 1.5\nshow Canvas/GameScreen/FXPopup\n");
        // Closing standard input ends the script; ReadToEnd then blocks until the child closes its
        // output.
        process.StandardInput.Close();
        var shown = process.StandardOutput.ReadToEnd();
        Assert.Matches(@"Logo \(0, 0, 0\) rotation \(0, 0, -[\d.]+\)", shown);
        Assert.Matches(@"Title \(0, [\d.]+, 0\) scale \(0\.\d+, 0\.\d+, 0\.\d+\)", shown);
        Assert.Contains("Pitch (0, 0, 0) value 1.5", shown);
        // No digit, comma, digit anywhere: under a Russian culture 1.5 would print as 1,5, so
        // every number must be written invariantly.
        Assert.DoesNotMatch(@"\d,\d", shown);
        Assert.Contains("\"ИГРАТЬ\"", shown);
        Assert.Contains("\"ДРУГИЕ ИГРЫ\"", shown);
        Assert.Contains("\"Политика Конфиденциальности\"", shown);
    }

    [Fact]
    public void Screens_StepForwardAndBack_EscapeClosesPopups_AndQuitsOnTheMenu()
    {
        Menu();
        Click("Canvas/Menu/Play");
        Assert.True(Active("Canvas/Choose"));
        Assert.False(Active("Canvas/Menu"));
        Click("Canvas/Choose/Back");
        Assert.True(Active("Canvas/Menu"));
        Assert.False(Active("Canvas/Choose"));

        Enter(0, 1);
        Assert.True(Active("Canvas/GameScreen"));
        Click("Canvas/GameScreen/FX");
        Assert.True(Active("Canvas/GameScreen/FXPopup"));
        Escape();
        Assert.False(Active("Canvas/GameScreen/FXPopup"));
        // Track 2 is locked, so clicking it opens the ad popup instead of selecting it, as the
        // Melodies test also shows.
        Click("Canvas/GameScreen/TrackList/Items/2");
        Assert.True(Active("Canvas/RxPopup"));
        Escape();
        Assert.False(Active("Canvas/RxPopup"));
        Assert.True(Active("Canvas/GameScreen"));
        Escape();
        Assert.True(Active("Canvas/Menu"));
        Assert.False(Active("Canvas/GameScreen"));

        Click("Canvas/Menu/Play");
        Escape();
        Assert.True(Active("Canvas/Menu"));
        // Escape on the choose screen only goes back; a second Escape, on the menu itself, sets
        // Host.quit, which is static and so is put back below.
        Assert.False(Host.quit);
        Escape();
        Assert.True(Host.quit);
        Host.quit = false;
    }

    [Fact]
    public void Links_OpenTheirAddresses()
    {
        Menu();
        lock (log) log.Clear();
        Click("Canvas/Menu/MoreGames");
        Click("Canvas/Menu/Policy");
        // The stub's OpenURL only logs, so the two clicks are checked through their log lines, in
        // click order.
        Assert.Equal(new[] { "OpenURL https://example.com/more-games", "OpenURL https://example.com/privacy-policy" }, log.Where(l => l.StartsWith("OpenURL")));
    }

    [Fact]
    public void SoundAndVibrationButtons_AreStored_AndSoundOffMutesTheOutput()
    {
        // The first pass turns both settings off and the second turns them on again. This needs
        // both to start on, and it ends the test with sound on for the others.
        foreach (var on in new[] { 0, 1 })
        {
            Menu();
            Click("Canvas/Menu/Sound");
            Click("Canvas/Menu/Vibration");
            Assert.Equal(on, PlayerPrefs.GetInt("SoundEnabled"));
            Assert.Equal(on, PlayerPrefs.GetInt("VibrationEnabled"));
            Enter(0, 0);
            Strum(1);
            // Only string 1, holding note 64, is strummed: with sound on the first sample is 1 ×
            // 0.5 × 64 / 1000 = 0.032, and with it off it is 0.
            Assert.Equal(on * .5f * 64 / 1000, mix[0], 4);
        }
    }

    [Fact]
    public void Choice_LeadsToTheGameScreenWithItsViewBackgroundAndStrings()
    {
        Enter(2, 1);
        Assert.True(Active(Melody + "View"));
        Assert.False(Active(Guitar));
        Assert.Equal("bass", Sprite("Canvas/GameScreen/Background"));
        Assert.Equal("back bass", Sprite("Canvas/Background"));
        // Bass melodies show strings 1 to 4, while bass chords below hide strings 1 and 2 and play
        // on 3 to 6.
        Assert.Equal(new[] { true, true, true, true, false, false }, Enumerable.Range(1, 6).Select(k => Active(Melody + "View/Strings/String" + k)));
        Assert.Equal("When the Saints", Get<Text>("Canvas/GameScreen/TrackList/Items/0/Name").text);

        Enter(1, 0);
        Assert.True(Active(Guitar + "Chords6"));
        Assert.False(Active(Guitar + "Chords4"));
        Assert.False(Active(Melody));
        Assert.Equal("electric", Sprite("Canvas/GameScreen/Background"));
        Assert.All(Enumerable.Range(1, 6), k => Assert.True(Active(Guitar + "Strings/String" + k)));

        Enter(2, 0);
        Assert.True(Active(Guitar + "Chords4"));
        Assert.False(Active(Guitar + "Strings/String1"));
        Assert.False(Active(Guitar + "Strings/String2"));
    }

    [Fact]
    public void Chords_StrummingSoundsTheChosenChordsClipsOnItsStrings()
    {
        Enter(0, 0);
        Click(Guitar + "Chords6/C", .1f);
        Assert.Equal(new[] { "64", "60", "55", "52", "48", null }, Sources());
        Strum(1, 2, 3, 4, 5, 6);
        // Five strings hold a clip, so the expected first sample is 0.5 × (64 + 60 + 55 + 52 + 48)
        // / 1000 = 0.1395; the sixth string adds nothing.
        Assert.Equal(.5f * (64 + 60 + 55 + 52 + 48) / 1000, mix[0], 4);

        // Clicking the chosen chord again gives every string its fret-0 note, as the Sound test
        // maps 64, 59, 45 and 40 to fret 0.
        Click(Guitar + "Chords6/C", .1f);
        Assert.Equal(new[] { "64", "59", "55", "50", "45", "40" }, Sources());

        Enter(2, 0);
        Click(Guitar + "Chords4/A", .1f);
        // Strings 1 and 2 are hidden on bass, so whatever they hold is blanked before comparing.
        // The strum expects 0.5 × (45 + 40 + 33) / 1000 = 0.059.
        Assert.Equal(new[] { null, null, "45", "40", "33", null }, Sources().Select((s, k) => k < 2 ? null : s));
        Strum(3, 4, 5, 6);
        Assert.Equal(.5f * (45 + 40 + 33) / 1000, mix[0], 4);
    }

    [Fact]
    public void Chooser_PicksAChordForItsSlot_AndALockedChordOpensAfterAWatchedVideo()
    {
        Enter(0, 0);
        Click(Guitar + "ShowChordChoose", 1);
        Assert.True(Active(Guitar + "Choose6"));
        Assert.False(Active(Guitar + "Chords6"));
        Click(Guitar + "Choose6/Row1/A", .1f);
        // Picking A fills the slot still named Am: the slot keeps its object name and only its
        // ChordText changes.
        Assert.Equal("A", Get<Text>(Guitar + "Chords6/Am/ChordText").text);
        Assert.Equal(new[] { "64", "61", "57", "52", "45", null }, Sources());

        Click(Guitar + "Choose6/Row2/F");
        Assert.True(Active("Canvas/RxPopup"));
        Assert.Equal("Open new element for viewing ads?", Get<Text>("Canvas/RxPopup/Question").text);
        Click("Canvas/RxPopup/Yes");
        // With no video available, Yes gives the failure toast and the F lock stays.
        Assert.Equal("Failed to load the video. Check internet connection", Get<Text>("Canvas/Toast/Text").text);
        Assert.True(Active(Guitar + "Choose6/Row2/F/LockButton"));
        Click("Canvas/RxPopup/Close");
        Assert.False(Active("Canvas/RxPopup"));

        Click(Guitar + "Choose6/Row2/F");
        // A Finished result pushed into RxPopup.result counts as a watched video: the popup
        // closes, the lock goes and unlock0f is stored as 1.
        RxPopup.result.OnNext(Ads.ShowResult.Finished);
        Run(.1f);
        Assert.False(Active("Canvas/RxPopup"));
        Assert.False(Active(Guitar + "Choose6/Row2/F/LockButton"));
        Assert.Equal(1, PlayerPrefs.GetInt("unlock0f"));
        Click(Guitar + "Choose6/Row2/F", .1f);
        Assert.Equal("F", Get<Text>(Guitar + "Chords6/C/ChordText").text);
        Assert.Equal(new[] { "65", "60", "57", "53", "48", "41" }, Sources());
        // These picks put Am and C back, as the last check shows, so later tests start from the
        // same chords. F stays unlocked for the run, since PlayerPrefs are kept in memory.
        Click(Guitar + "Choose6/Row1/Am", .1f);
        Click(Guitar + "Choose6/Row2/C", .1f);
        Click(Guitar + "ShowChordChoose", 1);
        Assert.True(Active(Guitar + "Chords6"));
        Assert.Equal(new[] { "Am", "C" }, new[] { "Am", "C" }.Select(n => Get<Text>(Guitar + "Chords6/" + n + "/ChordText").text));
    }

    [Fact]
    public void Melodies_LayOutPlayStepAndLoop_AndLockedOnesStayLocked()
    {
        Enter(0, 1);
        var play = Find(Melody).GetComponent<Guitar.PlayMode>();
        var midi = MIDIPlayer.instance;
        Click("Canvas/GameScreen/TrackList/Items/1");
        Assert.Equal("selected", Sprite("Canvas/GameScreen/TrackList/Items/1/Icon"));
        Assert.Equal("idle", Sprite("Canvas/GameScreen/TrackList/Items/0/Icon"));
        Assert.Equal(14, midi.NoteOn.Length);
        Assert.Equal(14, play.taktList.Count);
        for (var i = 0; i < 14; i++)
        {
            var takt = play.taktList[i];
            // Each takt sits at minus the note's time in samples × 0.01, to one decimal place: a
            // note at 44100 samples sits at x = −441.
            Assert.Equal(-midi.NoteOn[i].deltaTime * .01f, takt.GetComponent<RectTransform>().anchoredPosition.x, 1);
            // The one visible dot in each takt is at the note's string number minus 1.
            Assert.Equal(Sound.Note2Array(midi.NoteOn[i].parameter1).x - 1, takt.imageList.FindIndex(im => im.gameObject.activeSelf));
        }
        var file = new NAudio.Midi.MidiFile(Path.Combine(Application.streamingAssetsPath, "melody_1.mid"), false);
        var ticks = file.Events[0].OfType<NAudio.Midi.NoteOnEvent>().Where(e => e.Velocity > 0).Select(e => e.AbsoluteTime).ToList();
        // Each note time must lie up to 20 samples below ticks × 44100 × 60 / (100 × 480): a note
        // at tick 480 is expected between 26440 and 26460 samples.
        for (var i = 0; i < 14; i++) Assert.InRange<double>(midi.NoteOn[i].deltaTime, ticks[i] * 44100 * 60 / (100 * 480.0) - 20, ticks[i] * 44100 * 60 / (100 * 480.0));

        // The first note is 55, on the fourth string: tapping it steps to the next note.
        Assert.Equal(55, midi.NoteOn[0].parameter1);
        // Pressing the string that holds note 0 moves the playhead straight to note 1's time. Takt
        // 1 then shows the played dot and takt 2 the plain one.
        Host.Down(Find(Melody + "View/Strings/String4"));
        Run(1);
        Assert.Equal(midi.NoteOn[1].deltaTime, midi.sample);
        Assert.Equal("dot played", play.taktList[1].imageList.Single(im => im.gameObject.activeSelf).sprite.name);
        Assert.Equal("dot", play.taktList[2].imageList.Single(im => im.gameObject.activeSelf).sprite.name);

        loudest = 0;
        Click(Melody + "PlayPause", 1);
        Assert.Equal("pause", Sprite(Melody + "PlayPause"));
        // One second of play moves the playhead between 40000 and 46000 samples past note 1, a
        // range that takes in 44100.
        Assert.InRange(midi.sample, midi.NoteOn[1].deltaTime + 40000, midi.NoteOn[1].deltaTime + 46000u);
        // The peak is half the highest note sounded during play. Skip(1) leaves out note 0, which
        // was tapped before loudest was reset.
        Assert.Equal(.5f * midi.NoteOn.Where(n => n.deltaTime < midi.sample).Skip(1).Max(n => n.parameter1) / 1000, loudest, 4);
        Assert.Equal(midi.NoteOn.Count(n => n.deltaTime <= midi.sample), play.taktList.Count(t => t.played));
        // With the playhead 100 samples before the end, 0.1 s later play is still on and the
        // playhead has wrapped to about 4410 − 100 samples.
        midi.sample = midi.totalTime - 100;
        Run(.1f);
        Assert.True(midi.play);
        Assert.InRange(midi.sample, 1u, 5000u);
        Click(Melody + "PlayPause", 1);
        Assert.False(midi.play);
        // Pausing returns the playhead to where play began, at note 1's time.
        Assert.Equal(midi.NoteOn[1].deltaTime, midi.sample);
        Click(Melody + "Restart");
        Assert.Equal(0u, midi.sample);

        // Track 2, with no video, stays locked and never gets a melody_2 key. Track 3, given a
        // Finished result, opens and is stored as melody_3 = 1.
        Click("Canvas/GameScreen/TrackList/Items/2");
        Click("Canvas/RxPopup/Yes");
        Click("Canvas/RxPopup/Close");
        Assert.Equal("locked", Sprite("Canvas/GameScreen/TrackList/Items/2/Icon"));
        Assert.False(PlayerPrefs.HasKey("melody_2"));
        Click("Canvas/GameScreen/TrackList/Items/3");
        RxPopup.result.OnNext(Ads.ShowResult.Finished);
        Click("Canvas/GameScreen/TrackList/Items/3");
        Assert.Equal("selected", Sprite("Canvas/GameScreen/TrackList/Items/3/Icon"));
        Assert.Equal(1, PlayerPrefs.GetInt("melody_3"));
    }

    [Fact]
    public void FX_SlidersSetTheMixer_TempoRescalesTheTrack_AndLeavingResetsThem()
    {
        Enter(0, 1);
        var midi = MIDIPlayer.instance;
        var mixer = (AudioMixer)Field(Get<FX>("Canvas"), "mixer");
        Click("Canvas/GameScreen/FX");
        // Setting value runs the slider's onValueChanged; the Reverb slider drives the mixer's
        // Decay parameter.
        Get<Slider>("Canvas/GameScreen/FXPopup/Pitch").value = 1.5f;
        Get<Slider>("Canvas/GameScreen/FXPopup/Reverb").value = 3;
        Assert.True(mixer.GetFloat("Pitch", out var pitch) && pitch == 1.5f);
        Assert.True(mixer.GetFloat("Decay", out var decay) && decay == 3);
        Assert.Contains("mixer Pitch = 1.5", log);

        Click(Melody + "Restart");
        var before = midi.NoteOn[1].deltaTime;
        // Speed takes effect with a delay: after 0.1 s note 1's time is unchanged, and after
        // another 0.3 s it has been divided by 1.5, to within 20 samples, so a note at 30000 moves
        // to 20000.
        Get<Slider>("Canvas/GameScreen/FXPopup/Speed").value = .5f;
        Run(.1f);
        Assert.Equal(before, midi.NoteOn[1].deltaTime);
        Run(.3f);
        Assert.InRange<double>(midi.NoteOn[1].deltaTime, before / 1.5 - 20, before / 1.5 + 20);

        Escape();
        Menu();
        Assert.Equal(1, Get<Slider>("Canvas/GameScreen/FXPopup/Pitch").value);
        Assert.Equal(0, Get<Slider>("Canvas/GameScreen/FXPopup/Speed").value);
    }

    [Fact]
    public void Recording_EndsAsAWavAndAnMp3OfItsLength_CancelStops_AndAFailedConversionShowsTheToast()
    {
        Enter(0, 0);
        Click("Canvas/GameScreen/Record", .1f);
        Assert.Equal(Recorder.State.Rec, Recorder.state.Value);
        Assert.Equal("mixer Ui = -80", log.Last(l => l.StartsWith("mixer Ui")));
        Strum(1, 2, 3);
        Run(.6f);
        Assert.Equal("record on", Sprite("Canvas/GameScreen/Record"));
        Run(.3f);
        // When stopped, the recording has run about 0.1 + 0.2 + 1/60 + 0.6 + 0.3 ≈ 1.22 s, which
        // the WAV length range of 1.2 to 1.25 s checks.
        Click("Canvas/GameScreen/Record", 0);
        // Each round steps a frame and sleeps 10 ms of real time, for up to 500 rounds, so work
        // that takes real time rather than frames can finish before ShareReady is checked.
        for (var i = 0; i < 500 && Recorder.state.Value != Recorder.State.ShareReady; i++)
        {
            Host.Frame(1 / 60f);
            Thread.Sleep(10);
        }
        Assert.Equal(Recorder.State.ShareReady, Recorder.state.Value);
        using (var wav = new WaveFileReader(Path.Combine(dir, "record.wav")))
        {
            Assert.Equal((44100, 2, 16), (wav.WaveFormat.SampleRate, wav.WaveFormat.Channels, wav.WaveFormat.BitsPerSample));
            Assert.InRange(wav.TotalTime.TotalSeconds, 1.2, 1.25);
        }
        using (var mp3 = File.OpenRead(Path.Combine(dir, "record.mp3")))
        {
            double seconds = 0;
            for (Mp3Frame frame; (frame = Mp3Frame.LoadFromStream(mp3)) != null;) seconds += (double)frame.SampleCount / frame.SampleRate;
            Assert.InRange(seconds, 1.2, 1.3);
        }

        // Cancel after the share step keeps ShareReady; only going back to the menu returns the
        // state to Idle.
        Click("Canvas/GameScreen/CancelRecord", .1f);
        Assert.Equal(Recorder.State.ShareReady, Recorder.state.Value);
        Menu();
        Assert.Equal(Recorder.State.Idle, Recorder.state.Value);

        Enter(0, 0);
        Click("Canvas/GameScreen/Record", .1f);
        Click("Canvas/GameScreen/CancelRecord", .1f);
        Assert.Equal(Recorder.State.Idle, Recorder.state.Value);
        // After a cancel mid-recording, record.wav must not grow over a further 0.2 s.
        var size = new FileInfo(Path.Combine(dir, "record.wav")).Length;
        Run(.2f);
        Assert.Equal(size, new FileInfo(Path.Combine(dir, "record.wav")).Length);

        File.Delete(Path.Combine(dir, "record.mp3"));
        // A directory in record.mp3's place makes writing the MP3 fail, which must end in Idle
        // with the failure toast. The directory is removed at the end.
        Directory.CreateDirectory(Path.Combine(dir, "record.mp3"));
        Click("Canvas/GameScreen/Record", .5f);
        Click("Canvas/GameScreen/Record", 0);
        for (var i = 0; i < 500 && Recorder.state.Value != Recorder.State.Idle; i++)
        {
            Host.Frame(1 / 60f);
            Thread.Sleep(10);
        }
        Run(.1f);
        Assert.Equal("Some problems. Failed to save the record.", Get<Text>("Canvas/Toast/Text").text);
        Assert.True(Active("Canvas/Toast/Text"));
        Directory.Delete(Path.Combine(dir, "record.mp3"));
    }

    [Fact]
    public void TweenComponents_MoveRotateScaleAndShake_AndSequenserRunsItsCallbacks()
    {
        Menu();
        var title = Find("Canvas/Menu/Title").transform;
        var completed = false;
        Find("Canvas/Menu/Title").GetComponent<Sequenser>().Play(() => completed = true);
        Run(.25f);
        // At 0.25 s the title is still above its resting y of 250 and the EventSystem is off. By
        // 0.6 s the title rests at 250 with scale 1, the callback has run and the EventSystem is
        // on again.
        Assert.InRange(title.localPosition.y, 251, 399);
        Assert.False(Get<EventSystem>("EventSystem").enabled);
        Run(.35f);
        Assert.Equal(new Vector3(0, 250), title.localPosition);
        Assert.Equal(Vector3.one, title.localScale);
        Assert.True(completed);
        Assert.True(Get<EventSystem>("EventSystem").enabled);

        var angle = Find("Canvas/Menu/Logo").transform.eulerAngles.z;
        // Ten frames of 0.05 s: the Play button's position must take more than three distinct
        // values, and the logo's z angle must have changed.
        var shake = Enumerable.Range(0, 10).Select(_ => { Host.Frame(.05f); return Find("Canvas/Menu/Play").transform.localPosition; }).ToList();
        Assert.NotEqual(angle, Find("Canvas/Menu/Logo").transform.eulerAngles.z);
        Assert.True(shake.Distinct().Count() > 3);

        Assert.False(Get<Image>("Canvas/Menu/Logo").raycastTarget);
        Click("Canvas/Menu/Play", .15f);
        // At 0.15 s the Apply button is partway through its scale, and at 0.35 s it is at full
        // scale.
        Assert.InRange(Find("Canvas/Choose/Apply").transform.localScale.x, .05f, .95f);
        Run(.2f);
        Assert.Equal(Vector3.one, Find("Canvas/Choose/Apply").transform.localScale);
        // The menu, left while its logo turns, gives the logo its raycasts back.
        Assert.True(Get<Image>("Canvas/Menu/Logo").raycastTarget);

        var moved = false;
        Get<MoveTween>("Canvas/GameScreen/Back").callbacks.onComplete.AddListener(() => moved = true);
        Click("Canvas/Choose/Apply", .15f);
        // At 0.15 s the Back button is between x −499 and −301; at 0.35 s it is at (−300, 300) and
        // onComplete has run.
        Assert.InRange(Find("Canvas/GameScreen/Back").transform.localPosition.x, -499, -301);
        Run(.2f);
        Assert.Equal(new Vector3(-300, 300), Find("Canvas/GameScreen/Back").transform.localPosition);
        Assert.True(moved);

        // A tween whose only sequencer sits on an inactive child plays by itself.
        var holder = new GameObject("Holder");
        holder.SetActive(false);
        var child = new GameObject("Child");
        child.transform.SetParent(holder.transform);
        child.AddComponent<Sequenser>();
        child.SetActive(false);
        // The tween is set up while holder is inactive, so activating holder is what starts it. It
        // must reach scale 2 within 0.2 s with no errors.
        var grow = holder.AddComponent<ScaleTween>();
        (grow.value, grow._time) = (Vector3.one * 2, .1f);
        holder.SetActive(true);
        Run(.2f);
        Assert.Empty(Host.errors);
        Assert.Equal(Vector3.one * 2, holder.transform.localScale);
        // Destroyed so the extra object does not stay in the shared scene.
        UnityEngine.Object.Destroy(holder);
    }

    [Fact]
    public void PlayerPrefsSerializer_SavesAndLoadsAnObject()
    {
        PlayerPrefsSerializer.Save("list", new List<int> { 3, 1, 2 });
        Assert.Equal(new List<int> { 3, 1, 2 }, PlayerPrefsSerializer.Load("list"));
        Assert.Equal(new List<int> { 3, 1, 2 }, PlayerPrefsSerializer.Load<List<int>>("list"));
        Assert.Null(PlayerPrefsSerializer.Load("none"));
        Assert.Null(PlayerPrefsSerializer.Load<List<int>>("none"));
    }

    [Fact]
    public void Sound_MapsNotesToStringsAndFretsAndBack()
    {
        // Note2Array gives (string, fret): on guitar, 40 is string 6 fret 0 and 63 is string 2
        // fret 4.
        var guitar = new Dictionary<byte, (int, int)> { [40] = (6, 0), [45] = (5, 0), [58] = (3, 3), [59] = (2, 0), [63] = (2, 4), [64] = (1, 0), [70] = (1, 6) };
        foreach (var (note, cell) in guitar) Assert.Equal(cell, (Sound.Note2Array(note).x, Sound.Note2Array(note).y));
        // With the bass flag, 43 and 55 both map to string 1 fret 0, twelve notes apart, and bass
        // GetClip(55) likewise gives the clip named 43.
        var bass = new Dictionary<byte, (int, int)> { [28] = (4, 0), [42] = (2, 4), [43] = (1, 0), [49] = (1, 6), [55] = (1, 0) };
        foreach (var (note, cell) in bass) Assert.Equal(cell, (Sound.Note2Array(note, true).x, Sound.Note2Array(note, true).y));
        for (byte note = 40; note <= 70; note++) Assert.Equal(note, Sound.Array2Note(Sound.Note2Array(note)));

        var sounds = Find("Sounds").GetComponentsInChildren<Sound>();
        // strings maps a note to an index from 0 to 5: 45 gives 1 and 70 gives 5, while 71, above
        // the range, gives 0, as 40 does.
        Assert.Equal(new[] { 0, 0, 1, 3, 4, 5, 0 }, new byte[] { 40, 44, 45, 58, 59, 70, 71 }.Select(sounds[0].strings));
        Assert.Equal(new[] { 0, 1, 2, 3 }, new byte[] { 32, 33, 42, 49 }.Select(sounds[2].strings));
        Assert.Equal("43", sounds[2].GetClip(55).name);
        Assert.Equal(49, sounds[2].samples.Count);
    }

    [Fact]
    public void MIDIPlayer_FadesAVoiceReplacedOnItsString_AndSoundsANoteOnABlocksEndOnce()
    {
        Enter(0, 0);
        Run(.2f);
        MIDIPlayer.AddVoice(Clip(40), 0);
        Host.Frame(1 / 60f);
        // One voice of note 40 gives 0.5 × 0.04 = 0.02.
        Assert.Equal(.02f, mix[0], 4);
        // Note 70 replaces 40 on string 0 and 60 starts on string 1. The replaced 40 still counts
        // in full at the block's start and fades linearly, scaled by 1 − 734/2205 at the sample
        // checked near the block's end.
        MIDIPlayer.AddVoice(Clip(70), 0);
        MIDIPlayer.AddVoice(Clip(60), 1);
        Host.Frame(1 / 60f);
        Assert.Equal(.5f * (.07f + .06f + .04f), mix[0], 4);
        Assert.Equal(.5f * (.07f + .06f + .04f * (1 - 734 / 2205f)), mix[mix.Length - 2], 4);
        Run(.1f);
        Assert.Equal(0, MIDIPlayer.instance.v2c);
        // With no fade, a voice replaced before it sounds never sounds.
        var fade = MIDIPlayer.fsl;
        MIDIPlayer.fsl = 0;
        MIDIPlayer.AddVoice(Clip(40), 0);
        MIDIPlayer.AddVoice(Clip(50), 0);
        Host.Frame(1 / 60f);
        MIDIPlayer.fsl = fade;
        Assert.Equal(.025f, mix[0], 4);
        Run(.1f);
        Assert.Equal(0, MIDIPlayer.instance.v2c);

        Enter(0, 1);
        var midi = MIDIPlayer.instance;
        // The playhead starts mix.Length / 2 samples before note 1, so that note falls at a
        // block's end; two frames later v2c must be 1.
        midi.sample = midi.NoteOn[1].deltaTime - (uint)mix.Length / 2;
        midi.Play();
        Host.Frame(1 / 60f);
        Host.Frame(1 / 60f);
        midi.Stop();
        Assert.Equal(1, midi.v2c);
        // Restart puts the playhead back to 0 for later tests.
        Click(Melody + "Restart");
    }

    [Fact]
    public void MidiFile_GivesNoteOnsAndTempo()
    {
        var ode = new CSharpSynth.Midi.MidiFile(Path.Combine(Application.streamingAssetsPath, "melody_0.mid"));
        ode.CombineTracks();
        Assert.Equal(112, ode.GetBPM());
        Assert.Equal(new byte[] { 64, 64, 65, 67, 67, 65, 64, 62, 60, 60, 62, 64, 64, 62, 62 }, ode.GetOn().Select(e => e.parameter1));

        // A note on of velocity 0 ends a note; a file with no tempo plays at 120.
        var path = Path.Combine(dir, "plain.mid");
        File.WriteAllBytes(path, new byte[]
        {
            0x4D, 0x54, 0x68, 0x64, 0, 0, 0, 6, 0, 0, 0, 1, 1, 0xE0, 0x4D, 0x54, 0x72, 0x6B, 0, 0, 0, 13,
            0, 0x90, 45, 100, 0x83, 0x60, 0x90, 45, 0, 0, 0xFF, 0x2F, 0
        });
        var plain = new CSharpSynth.Midi.MidiFile(path);
        plain.CombineTracks();
        Assert.Equal(120, plain.GetBPM());
        Assert.Equal(new byte[] { 45 }, plain.GetOn().Select(e => e.parameter1));
    }
}

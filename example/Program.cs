// The start: plays Unity's part for the game's scripts. Usage: Example SOUNDS_DIR OUT.wav
// Builds the scene, runs frames at 60 a second of real time and takes commands on standard input, one a line.
// SOUNDS_DIR holds the instrument's clips as NN.wav by MIDI note (44.1 kHz); a missing one is a silent placeholder.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Writes each buffer Host.audio delivers to OUT.wav as 32-bit float stereo at the output rate,
    /// builds the scene with clips read from SOUNDS_DIR, then runs frames until a quit command sets
    /// Host.quit.
    /// </summary>
    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example SOUNDS_DIR OUT.wav");
            Environment.Exit(2);
        }
        using var output = new WaveFileWriter(args[1], WaveFormat.CreateIeeeFloatWaveFormat(AudioSettings.outputSampleRate, 2));
        Host.audio += mix => output.WriteSamples(mix, 0, mix.Length);
        Scene.Build(note => Load(args[0], note));

        // Standard input is read on its own background thread so a blocking ReadLine doesn't stall
        // frames; at end of input it queues quit, so a piped script ends the run.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        var frames = 0L;
        var waitUntil = 0f;
        while (!Host.quit)
        {
            // Commands run only once Time.time reaches waitUntil, and any number can run in one
            // frame; e.g. wait 1.5 taken at Time.time 2 holds the rest until 3.5.
            while (Time.time >= waitUntil && !Host.quit && commands.TryTake(out var line))
                waitUntil = Time.time + Run(line.Trim());
            Host.Frame(1 / 60f);
            // Paces to real time: frame n is due at n*1000/60 ms, so frame 60 is due at 1000 ms
            // and with 990 elapsed it sleeps 10 ms; a late frame doesn't sleep and the next runs
            // at once.
            var ahead = ++frames * 1000 / 60 - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
        }
    }

    // Runs one command; gives the seconds to wait before the next.
    static float Run(string line)
    {
        // Splits into the command and the rest of the line; a blank line gives no words,
        // FirstOrDefault gives null and nothing runs.
        var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var arg = words.Length > 1 ? words[1] : "";
        try
        {
            switch (words.FirstOrDefault())
            {
                case null: break;
                case "click": Host.Click(Find(arg)); break;
                case "enter": Host.Enter(Find(arg)); break;
                case "down": Host.Down(Find(arg)); break;
                case "key": Host.Key(Enum.Parse<KeyCode>(arg, true)); break;
                case "slide":
                    // The value follows the last space, so a path with spaces still works; with no
                    // space the range [..-1] throws ArgumentOutOfRangeException, an
                    // ArgumentException, which the catch reports. An inactive slider is left as it
                    // is.
                    var slider = Find(arg[..arg.LastIndexOf(' ')]);
                    if (slider.activeInHierarchy) slider.GetComponent<Slider>().value = float.Parse(arg[(arg.LastIndexOf(' ') + 1)..], CultureInfo.InvariantCulture);
                    break;
                case "wait": return float.Parse(arg, CultureInfo.InvariantCulture);
                case "show": Show((arg == "" ? Scene.root : Find(arg)).transform, 0); break;
                case "prefs":
                    foreach (var p in Host.prefs.OrderBy(p => p.Key)) Console.WriteLine($"{p.Key} = {p.Value}");
                    break;
                case "quit": Host.quit = true; break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is NullReferenceException)
        {
            // Bad numbers, unknown key names, missing objects and null references only print a
            // message and the run goes on; any other exception ends it.
            Console.WriteLine($"cannot {line}: {e.Message}");
        }
        return 0;
    }

    static GameObject Find(string path) => Scene.Find(path) ?? throw new ArgumentException("no object at " + path);

    // The screen's stand-in: the active objects with their positions, rotations and scales (where not the
    // defaults), texts, sprites, alpha and slider values.
    static void Show(Transform t, int depth)
    {
        var g = t.gameObject;
        if (!g.activeInHierarchy) return;
        var line = new string(' ', depth * 2) + t.name + " " + t.localPosition;
        if (t.eulerAngles != Vector3.zero) line += " rotation " + t.eulerAngles;
        if (t.localScale != Vector3.one) line += " scale " + t.localScale;
        if (g.GetComponent<Text>() is Text text) line += $" \"{text.text}\"";
        if (g.GetComponent<Image>() is Image image && image.sprite) line += $" [{image.sprite.name}]";
        if (g.GetComponent<CanvasGroup>() is CanvasGroup group) line += FormattableString.Invariant($" alpha {group.alpha:0.##}");
        if (g.GetComponent<Slider>() is Slider slider) line += FormattableString.Invariant($" value {slider.value:0.##}");
        Console.WriteLine(line);
        foreach (Transform child in t) Show(child, depth + 1);
    }

    static AudioClip Load(string dir, int note)
    {
        var path = Path.Combine(dir, note + ".wav");
        // A missing note becomes a one-sample silent mono clip at the output rate.
        if (!File.Exists(path)) return AudioClip.Create(note + "", 1, 1, AudioSettings.outputSampleRate, false);
        using var reader = new AudioFileReader(path);
        // AudioFileReader gives 32-bit floats, so Length in bytes over 4 is the sample count; read
        // over channels gives frames per channel.
        var data = new float[reader.Length / 4];
        var channels = reader.WaveFormat.Channels;
        var read = reader.Read(data, 0, data.Length);
        var clip = AudioClip.Create(note + "", read / channels, channels, reader.WaveFormat.SampleRate, false);
        clip.SetData(data, 0);
        return clip;
    }
}

// Stand-in for CSharpSynth's MIDI file, reading the file with NAudio.Midi: only what the game calls.
using System.Collections.Generic;
using System.Linq;

namespace CSharpSynth
{
    // The game imports this namespace; the synthesizer itself is not needed.
    static class Synth { }
}

namespace CSharpSynth.Midi
{
    public class MidiEvent
    {
        public uint deltaTime;
        public byte parameter1;
        public byte parameter2;
        public bool noteOn;
        // Microseconds per quarter note; 0 where the event is no tempo change.
        public int tempo;
    }

    public class MidiTrack
    {
        public MidiEvent[] MidiEvents;
        public ulong TotalTime;
    }

    public class MidiHeader
    {
        public int DeltaTiming;
    }

    public class MidiFile
    {
        public MidiHeader MidiHeader = new MidiHeader();
        public MidiTrack[] Tracks;
        public uint BeatsPerMinute = 120;

        public MidiFile(string path)
        {
            var file = new NAudio.Midi.MidiFile(path, false);
            MidiHeader.DeltaTiming = file.DeltaTicksPerQuarterNote;
            Tracks = new MidiTrack[file.Tracks];
            for (var t = 0; t < file.Tracks; t++)
            {
                var events = file.Events[t].Select(ToEvent).ToArray();
                Tracks[t] = new MidiTrack { MidiEvents = events, TotalTime = (ulong)events.Sum(e => (long)e.deltaTime) };
            }
        }

        static MidiEvent ToEvent(NAudio.Midi.MidiEvent e)
        {
            var note = e as NAudio.Midi.NoteEvent;
            var tempo = e as NAudio.Midi.TempoEvent;
            return new MidiEvent
            {
                deltaTime = (uint)e.DeltaTime,
                parameter1 = note != null ? (byte)note.NoteNumber : (byte)0,
                parameter2 = note != null ? (byte)note.Velocity : (byte)0,
                noteOn = e.CommandCode == NAudio.Midi.MidiCommandCode.NoteOn,
                tempo = tempo != null ? tempo.MicrosecondsPerQuarterNote : 0
            };
        }

        // Merges all tracks into Tracks[0] in time order, deltas relative to the previous merged event.
        public void CombineTracks()
        {
            var timed = new List<KeyValuePair<ulong, MidiEvent>>();
            foreach (var track in Tracks)
            {
                ulong time = 0;
                foreach (var e in track.MidiEvents)
                {
                    time += e.deltaTime;
                    timed.Add(new KeyValuePair<ulong, MidiEvent>(time, e));
                }
            }

            var merged = timed.OrderBy(p => p.Key).ToArray();
            ulong last = 0;
            foreach (var p in merged)
            {
                p.Value.deltaTime = (uint)(p.Key - last);
                last = p.Key;
            }
            Tracks = new[] { new MidiTrack { MidiEvents = merged.Select(p => p.Value).ToArray(), TotalTime = last } };
        }
    }
}

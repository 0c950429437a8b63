/*
 * Encodes a WAV file to MP3 at the given bit rate using NAudio's reader and a LAME writer, and
 * emits one Unit once the copy finishes.
 */
using System;
using UniRx;
using NAudio.Wave;
using NAudio.Lame;

static class Wav2Mp3
{
    public static IObservable<Unit> WaveToMP3(string waveFileName, string mp3FileName, int bitRate = 128)
    {
        return Observable.Start(() => {
            using (var reader = new AudioFileReader(waveFileName))
            using (var writer = new LameMP3FileWriter(mp3FileName, reader.WaveFormat, bitRate)) {
                reader.CopyTo(writer);
            }

            return Unit.Default;
        });
    }
}

/*
 * Writes a WAV file under the persistent data path in three steps: CreateFile opens it and
 * reserves the header, ConvertAndWrite appends samples as 16-bit little-endian PCM, and
 * WriteHeader fills in the header and closes it. A lock guards the shared stream so calls from
 * different threads don't interleave. Once the file is ended or Reset, further writes are dropped.
 */
using System;
using System.IO;
using UnityEngine;

// Streams recorded audio to a 16-bit PCM WAV file; the header is filled in when recording ends.
public static class Save2Wav
{
    const int HEADER_SIZE = 44;

    static readonly object sync = new object();
    static FileStream stream;

    public static string fileName { private get; set; }

    public static string filePath { get { return Path.Combine(Application.persistentDataPath, fileName + ".wav"); } }

    public static void CreateFile()
    {
        lock (sync)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            stream = new FileStream(filePath, FileMode.Create);
            // Reserves 44 zero bytes so the samples land after the header that WriteHeader writes
            // later.
            stream.Write(new byte[HEADER_SIZE], 0, HEADER_SIZE);
        }
    }

    public static void ConvertAndWrite(float[] data)
    {
        var bytes = new byte[data.Length * 2];
        for (var i = 0; i < data.Length; i++)
        {
            // Clamped to -1..1 and scaled by 32767, e.g. 0.5 gives 16383 and 2 gives 32767; the
            // low byte is stored first.
            var value = (short)(Math.Max(-1f, Math.Min(1f, data[i])) * short.MaxValue);
            bytes[i * 2] = (byte)value;
            bytes[i * 2 + 1] = (byte)(value >> 8);
        }

        lock (sync)
            if (stream != null)
                stream.Write(bytes, 0, bytes.Length);
    }

    public static void WriteHeader(int sampleRate, int channels, int samples)
    {
        lock (sync)
        {
            // samples counts per channel: 44100 stereo samples give 176400 data bytes and a RIFF
            // size of 176436; the file length is cut or padded to match.
            var dataSize = samples * channels * 2;
            stream.SetLength(HEADER_SIZE + dataSize);
            stream.Seek(0, SeekOrigin.Begin);
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write("RIFF"u8);
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt "u8);
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write("data"u8);
                writer.Write(dataSize);
            }
            stream = null;
        }
    }

    public static void Reset()
    {
        lock (sync)
        {
            if (stream != null)
                stream.Dispose();
            stream = null;
        }
    }
}

// Stand-in for NAudio.Lame's MP3 file writer, encoding through Debian's libmp3lame0 by P/Invoke.
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    // Encodes interleaved IEEE-float PCM written into it to an MP3 file through the system's libmp3lame.
    public class LameMP3FileWriter : Stream
    {
        /// <summary>
        /// The library is loaded from the system by its Linux shared-object name, where NAudio.Lame
        /// loads the Windows libmp3lame DLLs that ship with it.
        /// </summary>
        const string LAME = "libmp3lame.so.0";

        [DllImport(LAME)] static extern IntPtr lame_init();
        [DllImport(LAME)] static extern int lame_set_num_channels(IntPtr gfp, int channels);
        [DllImport(LAME)] static extern int lame_set_in_samplerate(IntPtr gfp, int rate);
        [DllImport(LAME)] static extern int lame_set_brate(IntPtr gfp, int kbps);
        [DllImport(LAME)] static extern int lame_init_params(IntPtr gfp);
        [DllImport(LAME)] static extern unsafe int lame_encode_buffer_interleaved_ieee_float(IntPtr gfp, float* pcm, int frames, byte[] mp3, int mp3Size);
        [DllImport(LAME)] static extern int lame_encode_flush(IntPtr gfp, byte[] mp3, int mp3Size);
        [DllImport(LAME)] static extern int lame_close(IntPtr gfp);

        readonly FileStream output;
        readonly int channels;
        IntPtr lame;
        byte[] mp3 = new byte[8192];

        public LameMP3FileWriter(string path, WaveFormat format, int bitRate)
        {
            // Only IEEE-float input is accepted here, taken as 32 bits per sample without a check,
            // while NAudio.Lame also takes 16-bit PCM.
            if (format.Encoding != WaveFormatEncoding.IeeeFloat || format.Channels > 2)
                throw new ArgumentException("Mono or stereo IEEE-float input expected", "format");
            channels = format.Channels;
            output = new FileStream(path, FileMode.Create);
            lame = lame_init();
            if (lame == IntPtr.Zero)
                throw new InvalidOperationException("lame_init failed");
            lame_set_num_channels(lame, channels);
            lame_set_in_samplerate(lame, format.SampleRate);
            lame_set_brate(lame, bitRate);
            if (lame_init_params(lame) < 0)
            {
                lame_close(lame);
                throw new ArgumentException("LAME rejected the format or bit rate");
            }
        }

        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            var frames = count / (4 * channels);
            if (frames == 0)
                return;
            if (mp3.Length < frames * 5 / 4 + 7200)
                mp3 = new byte[frames * 5 / 4 + 7200];
            int size;
            fixed (byte* pcm = &buffer[offset])
                size = lame_encode_buffer_interleaved_ieee_float(lame, (float*)pcm, frames, mp3, mp3.Length);
            if (size < 0)
                throw new IOException("LAME encoding failed: " + size);
            output.Write(mp3, 0, size);
        }

        protected override void Dispose(bool disposing)
        {
            if (lame != IntPtr.Zero)
            {
                var size = lame_encode_flush(lame, mp3, mp3.Length);
                if (size > 0)
                    output.Write(mp3, 0, size);
                lame_close(lame);
                lame = IntPtr.Zero;
                output.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return output.Length; } }
        public override long Position { get { return output.Position; } set { throw new NotSupportedException(); } }
        public override void Flush() { output.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}

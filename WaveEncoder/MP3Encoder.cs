/*
 * Encodes a whole buffer of interleaved 16-bit PCM to constant-bit-rate MP3 in one call through
 * native LAME functions. EncodePcmData maps compression to a kbps value and creates a LAME
 * context. It applies every setting and then calls lame_init_params. It encodes all samples at
 * once, flushes the frames still held by the encoder into a second buffer, and joins the two
 * outputs. The native context exists only for the length of the call and is closed on every path.
 */
using System;
using System.Runtime.InteropServices;

namespace WaveEncoder
{
    /// <summary>
    /// MPEG-1 Layer III encoding through the LAME library (Debian package libmp3lame0), constant
    /// bit rate with no VBR header frame, so every frame in the output is audio.
    /// </summary>
    public static class MP3Encoder
    {
        private const string LAME = "libmp3lame.so.0";

        /// <summary>
        /// Bit rates in kbps in ascending order; compression indexes into this table.
        /// </summary>
        private static readonly int[] bitRates = { 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };

        [DllImport(LAME)] private static extern IntPtr lame_init();
        [DllImport(LAME)] private static extern int lame_set_num_channels(IntPtr flags, int channels);
        [DllImport(LAME)] private static extern int lame_set_in_samplerate(IntPtr flags, int rate);
        [DllImport(LAME)] private static extern int lame_set_out_samplerate(IntPtr flags, int rate);
        [DllImport(LAME)] private static extern int lame_set_brate(IntPtr flags, int kbps);
        [DllImport(LAME)] private static extern int lame_set_mode(IntPtr flags, int mode);
        [DllImport(LAME)] private static extern int lame_set_bWriteVbrTag(IntPtr flags, int write);
        [DllImport(LAME)] private static extern int lame_init_params(IntPtr flags);
        [DllImport(LAME)] private static extern int lame_encode_buffer_interleaved(IntPtr flags, short[] pcm, int samplesPerChannel, byte[] mp3, int mp3Size);
        [DllImport(LAME)] private static extern int lame_encode_buffer(IntPtr flags, short[] left, short[] right, int samples, byte[] mp3, int mp3Size);
        [DllImport(LAME)] private static extern int lame_encode_flush(IntPtr flags, byte[] mp3, int mp3Size);
        [DllImport(LAME)] private static extern int lame_close(IntPtr flags);

        /// <summary>
        /// Encodes interleaved 16-bit samples. compression (0..100) picks the bit rate, from 32 kbps
        /// at 0 to 320 kbps at 100. The input's rate is given as sampleRate, which must be an MPEG-1
        /// rate (32000, 44100 or 48000). samplesPerFrame sizes the output buffer.
        /// </summary>
        public static byte[] EncodePcmData(short[] data, int numChannels, int compression, int sampleRate, int samplesPerFrame)
        {
            // Scales compression across the 14 entries, truncating, then clamps the index to
            // 0..13. For example, 50 gives 50*13/100 = 6 (96 kbps), 99 gives 1287/100 = 12 (256
            // kbps), and values below 0 or above 100 clamp to 32 or 320.
            int bitRate = bitRates[Math.Max(0, Math.Min(bitRates.Length - 1, compression * (bitRates.Length - 1) / 100))];
            IntPtr flags = lame_init();
            if (flags == IntPtr.Zero)
                throw new Exception("Failed to start the MP3 encoder");
            try
            {
                lame_set_num_channels(flags, numChannels);
                lame_set_in_samplerate(flags, sampleRate);
                lame_set_out_samplerate(flags, sampleRate);
                lame_set_brate(flags, bitRate);
                // LAME mode 3 is mono and is used for one channel; any other channel count gets
                // mode 1, joint stereo.
                lame_set_mode(flags, numChannels == 1 ? 3 : 1);
                lame_set_bWriteVbrTag(flags, 0);
                // Parameters are fixed here, so every setter must run before this call; a negative
                // result means LAME refused the combination.
                if (lame_init_params(flags) < 0)
                    throw new Exception("MP3 encoder rejected its settings");

                // Integer division drops a trailing partial sample group when the length is not a
                // multiple of numChannels.
                int samplesPerChannel = data.Length / numChannels;
                // Allows 1.25 bytes per sample plus 7200 bytes plus two frames. For example, 44100
                // samples with 1152-sample frames need 55125 + 7200 + 2304 = 64629 bytes.
                byte[] buffer = new byte[samplesPerChannel * 5 / 4 + 7200 + 2 * samplesPerFrame];
                // The mono path passes the same array as both channel arrays; the stereo path
                // hands over the interleaved left/right pairs unchanged.
                int written = numChannels == 1
                    ? lame_encode_buffer(flags, data, data, samplesPerChannel, buffer, buffer.Length)
                    : lame_encode_buffer_interleaved(flags, data, samplesPerChannel, buffer, buffer.Length);
                // A negative count is a LAME error code and is put into the message.
                if (written < 0)
                    throw new Exception("MP3 encoding failed: " + written);
                // The flush writes the audio LAME still holds, including the final padded frame,
                // so it gets its own buffer.
                byte[] tail = new byte[7200 + 2 * samplesPerFrame];
                int flushed = lame_encode_flush(flags, tail, tail.Length);
                if (flushed < 0)
                    throw new Exception("MP3 encoding failed: " + flushed);

                // Copies only the bytes actually produced by the encode and the flush, in that
                // order.
                byte[] result = new byte[written + flushed];
                Array.Copy(buffer, result, written);
                Array.Copy(tail, 0, result, written, flushed);
                return result;
            }
            finally
            {
                // Runs even when a setting or the encoding throws, so the context from lame_init
                // is always released.
                lame_close(flags);
            }
        }
    }
}

using System;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// IMA ADPCM: 16-bit little-endian samples in, four bits per sample out, two samples per byte
    /// with the first in the low nibble. The predictor and step index start at 0 and run through
    /// the whole buffer.
    /// </summary>
    public static class ADPCMEncoder
    {
        private static readonly int[] indexTable = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };

        private static readonly int[] stepTable =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45,
            50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307,
            337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
            2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899,
            15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767
        };

        public static byte[] EncodeADPCM(byte[] pcm16)
        {
            int numSamples = pcm16.Length / 2;
            byte[] encoded = new byte[(numSamples + 1) / 2];
            int predictor = 0;
            int index = 0;

            for (int i = 0; i < numSamples; i++)
            {
                int sample = BitConverter.ToInt16(pcm16, i * 2);
                int step = stepTable[index];
                int diff = sample - predictor;
                int nibble = 0;
                if (diff < 0)
                {
                    nibble = 8;
                    diff = -diff;
                }

                // Quantise the difference to three bits and track the decoder's reconstruction.
                int delta = step >> 3;
                if (diff >= step) { nibble |= 4; diff -= step; delta += step; }
                step >>= 1;
                if (diff >= step) { nibble |= 2; diff -= step; delta += step; }
                step >>= 1;
                if (diff >= step) { nibble |= 1; delta += step; }

                predictor += (nibble & 8) != 0 ? -delta : delta;
                predictor = Math.Max(short.MinValue, Math.Min(short.MaxValue, predictor));
                index = Math.Max(0, Math.Min(stepTable.Length - 1, index + indexTable[nibble]));

                encoded[i / 2] |= (byte)((i & 1) == 0 ? nibble : nibble << 4);
            }
            return encoded;
        }
    }
}

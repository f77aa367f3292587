// Stand-in for the console vendor's XMA2 encoder, which cannot be had here. It keeps the encoder's
// calls and block layout (loop and play regions in 128-sample units, a seek table per block) but
// stores the audio as 16-bit PCM in 2048-byte packets instead of compressing it.
using System;
using System.Collections.Generic;

namespace WaveEncoder
{
    public class XMA2Encoder
    {
        private const int PACKET_BYTES = 2048;
        private const int SUBFRAME = 128;

        private byte[] encodedData;
        private ushort[] seekTable;
        private HeaderInfo headerInfo;

        public class HeaderInfo
        {
            public uint SampleRate;
            public uint SamplesEncoded;
            public uint LoopBegin;
            public uint LoopLength;
            public uint PlayBegin;
            public uint PlayLength;
        }

        /// <summary>
        /// data is interleaved; loopStart and loopEnd are indices into it (a negative start means no
        /// loop). blockSize is the number of packets per block; one seek entry is kept per block,
        /// the samples per channel that end in it. compression is accepted but, without the
        /// codec, changes nothing.
        /// </summary>
        public void EncodeBuffer(short[] data, int numChannels, int compression, int sampleRate, int loopStart, int loopEnd, int blockSize)
        {
            int samples = data.Length / numChannels;
            int paddedSamples = (samples + SUBFRAME - 1) / SUBFRAME * SUBFRAME;
            int bytes = paddedSamples * numChannels * 2;
            encodedData = new byte[(bytes + PACKET_BYTES - 1) / PACKET_BYTES * PACKET_BYTES];
            Buffer.BlockCopy(data, 0, encodedData, 0, data.Length * 2);

            int blockBytes = PACKET_BYTES * Math.Max(1, blockSize);
            List<ushort> seek = new List<ushort>();
            for (int end = blockBytes; end - blockBytes < bytes; end += blockBytes)
                seek.Add((ushort)Math.Min(ushort.MaxValue, Math.Min(end, bytes) / (numChannels * 2)));
            seekTable = seek.ToArray();

            headerInfo = new HeaderInfo { SampleRate = (uint)sampleRate, SamplesEncoded = (uint)samples, PlayBegin = 0, PlayLength = (uint)paddedSamples };
            if (loopStart >= 0 && loopEnd > loopStart)
            {
                headerInfo.LoopBegin = (uint)(loopStart / numChannels / SUBFRAME * SUBFRAME);
                headerInfo.LoopLength = (uint)(((loopEnd / numChannels) - headerInfo.LoopBegin) / SUBFRAME * SUBFRAME);
            }
        }

        public HeaderInfo GetHeaderInfo()
        {
            return headerInfo;
        }

        public byte[] GetEncodedData()
        {
            return encodedData;
        }

        public ushort[] GetSeekTable()
        {
            return seekTable;
        }
    }
}

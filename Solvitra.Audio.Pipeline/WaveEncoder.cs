/*
 * Turns 16-bit PCM samples into XMA2 or MP3 data packaged as an EncoderResult, and hands ADPCM
 * input straight to its encoder. The XMA path runs one XMA2Encoder instance through EncodeBuffer,
 * then reads its header info, encoded bytes and seek table. It converts the reported sample
 * positions into 128-sample block counts and checks that they fit the result's narrow fields. The
 * MP3 path passes the samples to PCMData and MP3Data, which encode in their constructor, and
 * reuses the result's loop fields for a version number and a flag.
 */
using System;
using WaveEncoder;

namespace Solvitra.Audio.Pipeline
{
    public class WaveEncoder
    {
        /// <summary>
        /// Every field is readonly and set only by the constructor, so each encode builds a new
        /// instance.
        /// </summary>
        public class EncoderResult
        {
	        public readonly byte[] EncodedData;
            public readonly PackageSeekTableObject SeekTable;
            /// <summary>
            /// Only XMA and MP3 are produced here, because the ADPCM path returns raw bytes without
            /// a result.
            /// </summary>
            public readonly PackageWaveFormatObject.FormatType Format;
	        /// <summary>
	        /// For XMA this holds the loop begin in 128-sample blocks. For MP3 it holds the
	        /// caller's loop offset in samples.
	        /// </summary>
	        public readonly int LoopPointSample;
            public readonly UInt16 SampleRate;
            /// <summary>
            /// For XMA this is the encoder's SamplesEncoded, and for MP3 it is the count of input
            /// shorts.
            /// </summary>
            public readonly UInt32 LengthSamples;
            /// <summary>
            /// XMA stores play begin in 128-sample blocks, so it can hold at most 255 blocks; MP3
            /// results always hold 0 here and in PlayEnd.
            /// </summary>
            public readonly byte PlayBegin;
            public readonly UInt16 PlayEnd;
	        /// <summary>
	        /// In MP3 results LoopBegin holds the format version 1 and LoopEnd holds the
	        /// preserve-transients flag, not loop positions.
	        /// </summary>
	        public readonly UInt16 LoopBegin;
	        public readonly UInt16 LoopEnd;

	        public EncoderResult(
                byte[] encodedData, 
                PackageSeekTableObject seekTable,
                PackageWaveFormatObject.FormatType format,
                UInt16 sampleRate, 
                int loopPointSample,
                UInt32 lengthSamples,
                byte playBegin,
                UInt16 playEnd,
                UInt16 loopBegin,
                UInt16 loopEnd)
	        {
		        this.EncodedData = encodedData;
                this.SeekTable = seekTable;
                this.Format = format;
		        this.LoopPointSample = loopPointSample;
                this.SampleRate = sampleRate;
                this.LengthSamples = lengthSamples;
                this.PlayBegin = playBegin;
                this.PlayEnd = playEnd;
		        this.LoopBegin = loopBegin;
		        this.LoopEnd = loopEnd;
	        }
        }
		
        public static EncoderResult EncodeXMA( XMAEncoderParams parameters )
	    {
		    return EncodeXMA(parameters.Data, parameters.NumChannels, parameters.SampleRate, parameters.LoopStart, parameters.LoopEnd, parameters.Compression, parameters.BlockSize );
	    }

        /// <summary>
        /// Groups the arguments of the array-based EncodeXMA overload; its setters are private, so
        /// the values are fixed once it is constructed.
        /// </summary>
        public class XMAEncoderParams
        {
            public XMAEncoderParams(
                short[] data,
                int numChannels,
                int sampleRate,
                int loopStart,
                int loopEnd,
                int compression,
                int blockSize)
            {
                Data = data;
                SampleRate = sampleRate;
                NumChannels = numChannels;
                LoopStart = loopStart;
                LoopEnd = loopEnd;
                Compression = compression;
                BlockSize = blockSize;
            }

            public short[] Data { get; private set; }
            public int NumChannels { get; private set; }
            public int SampleRate { get; private set; }
            public int LoopStart { get; private set; }
            public int LoopEnd { get; private set; }
            public int Compression { get; private set; }
            public int BlockSize { get; private set; }
        }

	    public static EncoderResult EncodeXMA(
            short[] data, 
            int numChannels, 
            int sampleRate, 
            int loopStart, 
            int loopEnd, 
            int compression,
            int blockSize )
	    {
		    var xma2Encoder = new XMA2Encoder();
            // The encoder takes compression before the sample rate, which is a different order
            // from this method's own parameters.
            xma2Encoder.EncodeBuffer(data,
                                     numChannels, 
                                     compression, 
                                     sampleRate, 
                                     loopStart, 
                                     loopEnd,
                                     blockSize );
           
            // Header info, encoded data and seek table are all read from this same encoder after
            // EncodeBuffer has run.
            var xmaInfo = xma2Encoder.GetHeaderInfo();

            // The package stores loop points as 16-bit counts of 128-sample blocks. Unaligned or
            // oversized values are rejected rather than rounded.
            uint loopBeginAsBlockAligned = xmaInfo.LoopBegin / 128;
            // For example, a loop begin of 384 gives 3 blocks and passes, while 300 gives 2
            // blocks, which is 256 samples back, and throws.
            if (loopBeginAsBlockAligned > UInt16.MaxValue || loopBeginAsBlockAligned * 128 != xmaInfo.LoopBegin)
                throw new Exception("Invalid Loop Begin");

            // Loop end is begin plus length, so a begin of 256 and a length of 1024 give 1280
            // samples, or 10 blocks.
            uint loopEndAsBlockAligned = (xmaInfo.LoopBegin + xmaInfo.LoopLength) / 128;
            if (loopEndAsBlockAligned > UInt16.MaxValue || loopEndAsBlockAligned * 128 != xmaInfo.LoopBegin + xmaInfo.LoopLength)
                throw new Exception("Invalid Loop End");

            // The byte limit caps play begin at 255 blocks, which is 32640 samples.
            uint beginAsBlockAligned = xmaInfo.PlayBegin / 128;
            // Play begin must fit a byte. When it is unusable, encoding still succeeds: a warning
            // is printed and 0 is used.
            if (beginAsBlockAligned > byte.MaxValue || beginAsBlockAligned * 128 != xmaInfo.PlayBegin)
            {
                Console.WriteLine("Warning: Invalid play begin: " + beginAsBlockAligned );
                beginAsBlockAligned = 0;
            }

            // For example, a play begin of 0 and a length of 44100 give 344 blocks, but 344 * 128
            // = 44032 misses 44100, so the warning fires and 0 is stored.
            uint endAsBlockAligned = (xmaInfo.PlayBegin + xmaInfo.PlayLength) / 128;
            // An unusable play end becomes 0 with a warning instead of failing the encode.
            if (endAsBlockAligned > UInt16.MaxValue || endAsBlockAligned * 128 != xmaInfo.PlayBegin + xmaInfo.PlayLength)
            {
                Console.Out.WriteLine("warning: Invalid play end: " + endAsBlockAligned);
                endAsBlockAligned = 0;
            }

            // The same block count fills both LoopPointSample and LoopBegin.
            return new EncoderResult(
                xma2Encoder.GetEncodedData(),
                new PackageSeekTableObject(xma2Encoder.GetSeekTable()),
                PackageWaveFormatObject.FormatType.XMA,
                (UInt16)xmaInfo.SampleRate,
                (int)loopBeginAsBlockAligned,
                xmaInfo.SamplesEncoded,
                (byte)beginAsBlockAligned,
                (UInt16)endAsBlockAligned,
                (UInt16)loopBeginAsBlockAligned,
                (UInt16)loopEndAsBlockAligned );
        }

	    public static EncoderResult EncodeMP3(short[] data, int numChannels, int sampleRate, int compression, int loopOffsetSamples, bool preserveTransients)
	    {
            // This counts shorts across all channels, not frames per channel.
            UInt32 lengthSamples = (UInt32)data.Length;

            // The loop offset becomes the PCMData loop start, and MP3Data pads or repeats the
            // samples differently for -1, 0 and positive values before encoding.
            var pcmData = new PCMData(data, numChannels, sampleRate, loopOffsetSamples);
            // Encoding, seek-table building and frame trimming all happen inside this constructor.
            var mp3Data = new MP3Data(pcmData, compression, preserveTransients);

            UInt16 version = 1; // For backwards compatibility
            UInt16 preserveStartEnd = (UInt16)(preserveTransients ? 1 : 0);
		
		

            // Play begin and end are passed as 0, while version and preserveStartEnd take the loop
            // begin and loop end slots.
            return new EncoderResult(mp3Data.Data, 
                                     new PackageSeekTableObject(mp3Data.SeekTable), 
                                     PackageWaveFormatObject.FormatType.MP3, 
                                     (UInt16)sampleRate, 
                                     loopOffsetSamples, 
                                     lengthSamples, 
                                     0, 
                                     0, 
                                     version, 
                                     preserveStartEnd);
	    }

        public static byte[] EncodeADPCM(byte[] data)
        {
            // Returns the encoded bytes alone, with no format, rate or seek table attached.
            return ADPCMEncoder.EncodeADPCM(data);
        }
    }
}

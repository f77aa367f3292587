/*
 * Encodes interleaved 16-bit PCM into MP3 frames, then trims the result so the stored bytes and a
 * per-frame length table cover only the wanted audio. The constructor runs PreprocessData to
 * repeat or pad the samples and pads them to whole frames. It then calls MP3Encoder, builds the
 * frame table with MP3Parser.GenerateSeekTable and lets PostProcessMp3Frames cut frames from both
 * ends. The preprocessed loop start picks the trim: 0 keeps the middle third of a tripled signal,
 * a positive value keeps frames up to the end of the first repeated tail, and anything else drops
 * the first and last frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WaveEncoder
{
    public class MP3Data
    {
        readonly int headroom;
        public int Headroom
        {
            get { return headroom; }
        }
        
        // The actual encoded data
        readonly byte[] encodedData;
        /// <summary>
        /// Returns the stored array itself, so changes by a caller alter this object's data.
        /// </summary>
        public byte[] Data 
        {
            get { return encodedData; }
        }
        
        // An index of the start of each mp3 frame
        readonly UInt16[] seekTable;
        /// <summary>
        /// Each entry is the byte length of one frame, not an offset; a frame's start offset is the
        /// sum of all earlier entries.
        /// </summary>
        public UInt16[] SeekTable
        {
            get { return seekTable; }
        }

        /// <summary>
        /// Construct a new MP3Data using the supplied PCMData
        /// </summary>
        /// <param name="pcmData">The data to be encoded</param>
        /// <param name="compression">How much to compress the data</param>
        /// <param name="preserveTransients">True to preserve the original start / loop points</param>
        public MP3Data(PCMData pcmData, int compression, bool preserveTransients)
        {
            // From here on pcmData is the repeated or padded copy, and its LoopStart may have
            // moved.
            pcmData = PreprocessData(pcmData, preserveTransients);
            
            int samplesPerFrame = 1152;
            int sampleRate = pcmData.SampleRate;
            // Snaps the rate up to 32000, 44100 or 48000; for example 22050 becomes 32000 and
            // 96000 becomes 48000. Only this value goes to the encoder; the samples are unchanged.
            if(sampleRate <= 32000)
            {
                sampleRate = 32000;
            }
            else if (sampleRate <= 44100)
            {
                sampleRate = 44100;
            }
            else
            {
                sampleRate = 48000;
            }
            
            IEnumerable<short> samples = pcmData.Data;
            
            // Fills the last frame, counted in interleaved samples. With stereo a frame is 2304
            // samples, so 5000 samples leave 392 over and need 1912 zeros, giving 6912 samples,
            // which is three frames.
            var paddingSamples = samplesPerFrame * pcmData.NumChannels - (pcmData.Data.Length % (samplesPerFrame * pcmData.NumChannels));
            // An exact multiple would otherwise get a whole frame of needless zeros.
            if (paddingSamples == samplesPerFrame * pcmData.NumChannels)
            {
                paddingSamples = 0;
            }
            
            // A tripled signal gets one more frame of silence, so its frame count differs from the
            // other branches.
            if(pcmData.LoopStart == 0)
            {
                paddingSamples += samplesPerFrame * pcmData.NumChannels;
            }
            
            var remainder = new short[paddingSamples];
            samples = samples.Concat(remainder);
            
            this.encodedData = MP3Encoder.EncodePcmData(samples.ToArray(), pcmData.NumChannels, compression, sampleRate, samplesPerFrame);
            // Scans the encoded bytes for frame headers, so the table matches the encoder's real
            // frame sizes.
            this.seekTable = MP3Parser.GenerateSeekTable(encodedData).ToArray();

            // Passes the loop start and the data length, both after preprocessing, and the frame
            // size in interleaved samples, as they count.
            var processedData = PostProcessMp3Frames(this.encodedData, samplesPerFrame * pcmData.NumChannels, this.seekTable, pcmData.LoopStart, pcmData.Data.Length);
            
            // Both fields are replaced, so the untrimmed encoding is not kept.
            this.encodedData = processedData.Item1;
            this.seekTable = processedData.Item2;
        }

        /// <summary>
        /// Returns a new PCMData with the repeated or padded samples and an adjusted loop start;
        /// the input is left unchanged.
        /// </summary>
        PCMData PreprocessData(PCMData pcmData, bool preserveTransients)
        {
            IEnumerable<Int16> d = pcmData.Data;
            int loopStart = pcmData.LoopStart;
            // Only -1 adds leading zeros, and only when preserveTransients is true; -1 without it,
            // or any other negative value, leaves the data as it is.
            if(pcmData.LoopStart == -1 && preserveTransients)
            {
                int zero_padding = 2 * 608 * pcmData.NumChannels;
                d = new Int16[zero_padding].Concat(pcmData.Data);
	        }
	        else if(pcmData.LoopStart == 0)
            {
                // The whole clip is played three times in a row; the loop start stays 0, which
                // later tells PostProcessMp3Frames to keep the middle third.
                d = pcmData.Data.Concat(pcmData.Data).Concat(pcmData.Data);
	        }
	        else if(pcmData.LoopStart > 0)
            {
                // The looped tail is appended twice. With 1000 samples and loop start 400, the
                // tail is 600, so 2200 samples result and the loop start becomes 1000.
                int loopLength = pcmData.Data.Length - pcmData.LoopStart;
                d = pcmData.Data.Concat(pcmData.Data.Skip(pcmData.LoopStart).Take(loopLength)).Concat(pcmData.Data.Skip(pcmData.LoopStart).Take(loopLength));
                loopStart = pcmData.LoopStart + loopLength;
	        }

            return new PCMData(d.ToArray(), pcmData.NumChannels, pcmData.SampleRate, loopStart);
        }

        /// <summary>
        ///   native code has ignored seektable[x] if x is less than 2 frames
        ///   before or after the final loop point.  This sucks... for example
        ///   we might have a situation where there are only double or even
        ///   only two frames that represent our final audio, so lets write our
        ///   own version here.
        /// </summary>
        Tuple<byte[], UInt16[]> PostProcessMp3Frames(byte[] mp3Data, int samplesPerFrame, UInt16[] seekTable, int loopStart, int pcmDataLength)
        {
            // The number of frames the parser found.
            var table_size = seekTable.Length;
            if(loopStart == 0)
            {
                //  if we don't have a loop, we just repeat 3x before encoding, so we need to drop twice that data
                int begin = (table_size - 2)/3 + 1;
                // With 11 frames, begin = 9/3+1 = 4 and end = 18/3+1 = 7, so frames 4 to 6 are
                // kept.
                int end = ((table_size - 2)*2)/3 + 1;

                int skipNumBytes = 0;
                int takeNumBytes = 0;

                // Adds up the lengths of the frames before begin to find the byte offset of frame
                // begin.
                for(int i = 0; i < begin; ++i)
                {
                    skipNumBytes += seekTable[i];
                }
                for(int i = begin; i < end; ++i)
                {
                    takeNumBytes += seekTable[i];
                }

                // The byte slice and the table slice cover the same frames, so they stay in step.
                return new Tuple<byte[], UInt16[]>(mp3Data.Skip(skipNumBytes).Take(takeNumBytes).ToArray(), 
                                                         seekTable.Skip(begin).Take(end - begin).ToArray());
	        }
	        else if(loopStart > 0)
            {
                //  If loopStart > 0, then assume we're encoding speech after we've originally set us up to repeat 3x,
                //  So we just need to discard front 1/3 and back 1/3 of the data, but need to tell X360 where
                //  to play back from
                int originalDataSize = (pcmDataLength - loopStart)/2;
                // Given how PreprocessData lays out the samples, (length - loopStart)/2 is the
                // tail length. With 2200 samples and loop start 1000 it is 600, so newLoopStart is
                // 1600, the end of the first repeat.
                int newLoopStart = loopStart + originalDataSize;
                // Integer division then plus one: 1600 mono samples with 1152 per frame gives 2.
                int numFrames = newLoopStart / samplesPerFrame + 1;

                int totalFrameBytes = 0;

                // Starts at 1 because frame 0 is dropped. The kept frames are 1 to numFrames-1.
                for(int i = 1; i < numFrames; ++i)
                {
                    totalFrameBytes += seekTable[i];
                }

                return new Tuple<byte[], UInt16[]>(mp3Data.Skip(seekTable[0]).Take(totalFrameBytes).ToArray(), 
                                              seekTable.Skip(1).Take(numFrames - 1).ToArray());
            }
	        else
            {
		        // Dropping two frames only makes sense when at least one would be left.
		        if(table_size > 2)
                {
			        // The bytes of every frame except the first and the last.
			        var totalFrameBytes = mp3Data.Length;
			        totalFrameBytes -= seekTable[0] + seekTable[table_size-1];

                    return new Tuple<byte[], ushort[]>(mp3Data.Skip(seekTable[0]).Take(totalFrameBytes).ToArray(),
                                                       seekTable.Skip(1).Take(seekTable.Length - 2).ToArray());
                }
                else
                {
                    // With two frames or fewer, copies are returned, so the stored arrays never
                    // share storage with the parser's list.
                    return new Tuple<byte[], ushort[]>((byte[]) mp3Data.Clone(),
                                                       (ushort[]) seekTable.Clone());
                }
            }
        }

        public class MP3Parser
        {
            enum audMpegVersions : int 
            {
	            Mpeg1 = 0,
	            Mpeg2,
	            Mpeg2_5
            }

            enum audMpegLayers : int 
            {
	            Layer1 = 0,
	            Layer2,
	            Layer3
            }

            /// <summary>
            /// Maps the two version bits of a header to an audMpegVersions value; -1 marks the code
            /// the parser rejects.
            /// </summary>
            static readonly int[] ms_mpegVersionTable = { 2, -1, 1, 0 };

            /// <summary>
            /// Maps the two layer bits to an audMpegLayers value, in reverse bit order; -1 is
            /// rejected.
            /// </summary>
            static readonly int[] ms_mpegLayerTable = { -1, 2, 1, 0 };

            /// <summary>
            /// Padding adds this many bytes per frame, indexed by layer value.
            /// </summary>
            static readonly int[] ms_mpegSlotBytes = { 4, 1, 1 };

            static readonly int[][] ms_mpeg1BitrateTable = 
        {
            new[] { -1, -1, -1 },
            new[] { 32, 32, 32 },
            new[] { 64, 48, 40 },
            new[] { 96, 56, 48 },
            new[] { 128, 64, 56 },
            new[] { 160, 80, 64 },
            new[] { 192, 96, 80 },
            new[] { 224, 112, 96 },
            new[] { 256, 128, 112 },
            new[] { 288, 160, 128 },
            new[] { 320, 192, 160 },
            new[] { 352, 224, 192 },
            new[] { 384, 256, 224 },
            new[] { 416, 320, 256 },
            new[] { 448, 384, 320 },
            new[] { -1, -1, -1 },
        };

            static readonly int[][] ms_mpeg2BitrateTable = 
        {
            new[] { -1, -1, -1 },
            new[] { 32, 8, 8 },
            new[] { 48, 16, 16 },
            new[] { 56, 24, 24 },
            new[] { 64, 32, 32 },
            new[] { 80, 40, 40 },
            new[] { 96, 48, 48 },
            new[] { 112, 56, 56 },
            new[] { 128, 64, 64 },
            new[] { 144, 80, 80 },
            new[] { 160, 96, 96 },
            new[] { 176, 112, 112 },
            new[] { 192, 128, 128 },
            new[] { 224, 144, 144 },
            new[] { 256, 160, 160 },
            new[] { -1, -1, -1 },
        };

            /// <summary>
            /// Indexed by the two sample-rate bits, then by version value; the last row is
            /// rejected.
            /// </summary>
            static readonly int[][] ms_mpegSampleRateTable = 
        {
            new[] { 44100, 22050, 11025 },
            new[] { 48000, 24000, 12000 },
            new[] { 32000, 16000, 8000 },
            new[] { -1, -1, -1 },
        };

            /// <summary>
            /// Walks the stream frame by frame and records each frame's byte length in order.
            /// </summary>
            public static List<UInt16> GenerateSeekTable(byte[] mp3Data)
            {
                List<UInt16> table = new List<ushort>();

                for (int i = 0; i < mp3Data.Length; i++)
                {
                    // A frame starts at 0xFF followed by a byte with its top three bits set. Bytes
                    // that do not match are passed over one at a time.
                    if (mp3Data[i] == 0xff && ((mp3Data[i + 1] & 0xe0) == 0xe0))
                    {
                        int mpegVersion = (mp3Data[i + 1] >> 3) & 0x3;
                        int mpegVersionId = ms_mpegVersionTable[mpegVersion];
                        if (mpegVersionId == -1)
                        {
                            throw new Exception("Invalid MPEG version");
                        }

                        int mpegLayer = (mp3Data[i + 1] >> 1) & 0x3;
                        int mpegLayerId = ms_mpegLayerTable[mpegLayer];
                        if (mpegLayerId < 0)
                        {
                            throw new Exception("Error: Invalid MPEG layer");
                        }

                        // The bitrate tables give kbps per layer; MPEG 2 and 2.5 share the second
                        // table.
                        int mpegBitrateIndex = (mp3Data[i + 2] >> 4) & 0xf;
                        int mpegBitRate;
                        if (mpegVersionId == (int)audMpegVersions.Mpeg1)
                        {
                            mpegBitRate = ms_mpeg1BitrateTable[mpegBitrateIndex][mpegLayerId] * 1000;
                        }
                        else
                        {
                            mpegBitRate = ms_mpeg2BitrateTable[mpegBitrateIndex][mpegLayerId] * 1000;
                        }
                        if (mpegBitRate < 0)
                        {
                            throw new Exception("Error: Invalid MPEG bitrate");
                        }

                        int mpegSampleRateIndex = (mp3Data[i + 2] >> 2) & 0x3;
                        int mpegSampleRate = ms_mpegSampleRateTable[mpegSampleRateIndex][mpegVersionId];
                        if (mpegSampleRate < 0)
                        {
                            throw new Exception("Error: Invalid MPEG sample rate");
                        }

                        int frameHasPadding = (mp3Data[i + 2] >> 1) & 0x1;

                        int frameSlotSize = frameHasPadding * ms_mpegSlotBytes[mpegLayerId];
                        int samplesPerFrame = 1152;
                        // With 1152 samples per frame this is 144 × bitrate / sample rate plus
                        // padding, in integer division. For example 128 kbps at 44100 Hz gives
                        // 18432000/44100 = 417, or 418 with padding.
                        int frameLength = (samplesPerFrame / 8) * mpegBitRate / mpegSampleRate + frameSlotSize;

                        table.Add((UInt16)frameLength);

                        // The loop's own increment adds the last byte, so i lands on the first
                        // byte of the next frame.
                        i += (frameLength - 1);
                    }
                }
                return table;
            }
        }
    }
}

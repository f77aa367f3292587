/*
 * Encodes every wave object in a package into the compressed form named by its properties (XMA2,
 * MP3, PCM or ADPCM) and appends the resulting data, seek, marker and format chunks to the same
 * package. Process loads each file, requires that headroom and first-peak properties already
 * exist, and then takes the branch for the compression type. For non-stream XMA2 files with
 * iterative encoding enabled, a range of quality levels is encoded in parallel through a dataflow
 * block and the smallest output is kept. CreateFormatChunk merges encoder timing values with the
 * file's headroom, peak and lipsync properties. New chunks are gathered in a list and appended
 * only after the loop, so the collection being enumerated is not changed mid-loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Xml.Serialization;
using Solvitra.Audio.Data;
using Wavelib;
using rage;
using System.Diagnostics;
using rage.ToolLib;
using static Solvitra.Audio.Pipeline.Platform;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Performs format conversion on a given WAV file based on the preset values
    /// </summary>
    public class WaveEncode : IPipelineStageProcessor
    {
        /// <summary>
        /// Process gives each member its own branch, which decides which chunks are produced: XMA2
        /// and MP3 emit Data and Seek chunks, while PCM and ADPCM emit only a Data chunk.
        /// </summary>
        public enum CompressionType
        {
            XMA2,
            MP3,
            PCM,
            ADPCM
        }

        // Constants
        public const string COMPRESSION_TYPE = "Compression.Type";
        /// <summary>
        /// Property keys read from each input file; numeric ones are read as double and truncated
        /// to int, so a quality of 62.7 becomes 62.
        /// </summary>
        public const string COMPRESSION_QUALITY = "Compression.Quality";
        public const string COMPRESSION_BLOCKSIZE = "Compression.BlockSize";
        public const string ITERATIVE_ENCODING = "Compression.IterativeEncoding";

        /// <summary>
        /// A stream file always loops over its whole length in the XMA2 and MP3 branches, and it
        /// never takes the iterative XMA2 path.
        /// </summary>
        public const string IS_STREAM = "IsStream";
        public const string HAS_LIPSYNC = "HasLipsync";
        /// <summary>
        /// Both of these must already be present on the input file, or Process throws before any
        /// encoding starts.
        /// </summary>
        public const string HEADROOM = "Headroom";
        public const string FIRSTPEAKSAMPLE = "FirstPeakSample";

        public const string PRESERVE_TRANSIENT = "PreserveTransient";

        /// <summary>
        /// Used when the matching property is absent. Iterative encoding is off whenever the
        /// property equals "disabled", compared without regard to case.
        /// </summary>
        private const int DEFAULT_XMA_QUALITY = 50;
        private const int DEFAULT_XMA_BLOCKSIZE = 2;
        private const string DEFAULT_XMA_ITERATIVEENCODING = "disabled";

        private const string TOOL_IDENTIFIER = "waveencoder-1.0";
        public string ToolIdentifier
        {
            get { return TOOL_IDENTIFIER; }
        }

        /// <summary>
        /// Create a package wave object to be used in the metadata
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="encodedData"></param>
        /// <returns></returns>
        private PackageWaveFormatObject CreateFormatChunk(PackageFile inputFile, WaveEncoder.EncoderResult encodedData)
        {
            // Forwards the encoder's own format, loop and play values, so XMA2 and MP3 chunks
            // describe the encoded stream rather than the source wave.
            return CreateFormatChunk(inputFile,
                encodedData.Format,
                encodedData.LoopPointSample,
                encodedData.SampleRate,
                encodedData.LengthSamples,
                encodedData.LoopBegin,
                encodedData.LoopEnd,
                encodedData.PlayBegin,
                encodedData.PlayEnd);
        }

        private PackageWaveFormatObject CreateFormatChunk(
            PackageFile inputFile,
            PackageWaveFormatObject.FormatType format,
            int loopPointSample,
            ushort sampleRate,
            uint lengthSamples,
            ushort loopBegin,
            ushort loopEnd,
            byte playBegin,
            ushort playEnd)
         {
            // The double-to-ushort casts truncate: a headroom of 0.456 becomes 45.6 and is stored
            // as 45. The 0.0 defaults are not reached from Process, because it rejects files
            // lacking either property.
            return new PackageWaveFormatObject()
            {
                LoopPointSamples = loopPointSample,
                SampleRate = sampleRate,
                LengthSamples = lengthSamples,
                Headroom = (ushort)(inputFile.Properties.GetValue(HEADROOM, 0.0d) * 100.0d),
                FirstPeakSample = (ushort)inputFile.Properties.GetValue(FIRSTPEAKSAMPLE, 0.0d),
                HasCustomLipsync = inputFile.Properties.GetValue(HAS_LIPSYNC, false),
                Format = format,
                LoopBegin = loopBegin,
                LoopEnd = loopEnd,
                PlayBegin = playBegin,
                PlayEnd = playEnd
            };
        }

        /// <summary>
        /// Process the given package
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public Package Process(Package package)
        {
            // Output chunks are buffered here and appended to package.Files after every input file
            // has been handled.
            List<PackageFile> newFiles = new List<PackageFile>();

            foreach (PackageFile inputFile in package.Files)
            {
                // Load the pwav file
                inputFile.LoadObject();

                // Files whose loaded object is not a wave are left untouched and produce no
                // chunks.
                PackageWaveObject inputObject = inputFile.Object as PackageWaveObject;
                if (inputObject == null)
                    continue;

                if (!inputFile.Properties.ContainsKey(HEADROOM))
                    throw new Exception("Peaknormalisation has not been done for file " + inputFile.ObjectName + ", please normalise before encoding");

                if (!inputFile.Properties.ContainsKey(FIRSTPEAKSAMPLE))
                    throw new Exception("Peak envelope has not been calculated for file " + inputFile.ObjectName + ", please calculate peak envelope before encoding");

                PackageWaveFormatObject wavFormatFormatObject = null;
                // The quality preset is used as-is by the single-pass XMA2 path and by MP3, and it
                // is the centre of the search range for iterative XMA2.
                int preset = (int)inputFile.Properties.GetValue(COMPRESSION_QUALITY, (double)DEFAULT_XMA_QUALITY);

                bool isStreamFile = inputFile.Properties.GetValue(IS_STREAM, false);
                int loopStartSample = inputObject.SampleData.LoopStart;
                int loopEndSample = inputObject.SampleData.LoopEnd;
                // Stream files ignore the authored loop points and use 0..NumSamples. This applies
                // only to the XMA2 and MP3 branches, because PCM and ADPCM read LoopStart and
                // LoopEnd directly.
                if (isStreamFile)
                {
                    loopStartSample = 0;
                    loopEndSample = inputObject.SampleData.NumSamples;
                }

                WaveEncoder.EncoderResult encoded = null;
                switch (rage.ToolLib.Enum<CompressionType>.Parse(inputFile.Properties[COMPRESSION_TYPE]))
                {
                    case CompressionType.XMA2:

                        int blockSize = (int)inputFile.Properties.GetValue(COMPRESSION_BLOCKSIZE, (double)DEFAULT_XMA_BLOCKSIZE);
                        string iterativeParams = inputFile.Properties.GetValue(ITERATIVE_ENCODING, DEFAULT_XMA_ITERATIVEENCODING);
                        // The iterative search runs only when the file is not a stream and the
                        // iterative property holds something other than "disabled".
                        if (!isStreamFile && !string.Equals(iterativeParams, DEFAULT_XMA_ITERATIVEENCODING, StringComparison.OrdinalIgnoreCase))
                        {
                            // Encode using the iterate parameters
                            int min = preset - 3;
                            // Default search window: with preset 50 it spans 47 to 65 before
                            // clamping.
                            int max = preset + 15;
                            if (!String.IsNullOrEmpty(iterativeParams))
                            {
                                // The property is parsed as key/value pairs. "decrease" and
                                // "increase" replace the default offsets, and their sign is
                                // dropped by Math.Abs, so decrease=-5 with preset 50 gives min 45.
                                // A non-numeric value makes int.Parse throw.
                                Dictionary<string, string> parameters = Utility.ParseKeyValueString(iterativeParams);
                                if (parameters.ContainsKey("decrease"))
                                {
                                    min = preset - Math.Abs(int.Parse(parameters["decrease"]));
                                }
                                if (parameters.ContainsKey("increase"))
                                {
                                    max = preset + Math.Abs(int.Parse(parameters["increase"]));
                                }
                            }

                            // clamp the values in-range
                            min = Math.Max(1, min);
                            // Keeps qualities within 1..100. For example, preset 90 gives max 105,
                            // which is clamped to 100.
                            max = Math.Min(100, max);

                            // Task-Level Parallelism
                            TransformBlock<WaveEncoder.XMAEncoderParams, WaveEncoder.EncoderResult> block = new TransformBlock<WaveEncoder.XMAEncoderParams, WaveEncoder.EncoderResult>((xmaParameters) => WaveEncoder.EncodeXMA(xmaParameters), new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = System.Environment.ProcessorCount });
                            // The count excludes max itself, so 47..65 yields 18 encodes at
                            // qualities 47 through 64. Math.Max guarantees at least one encode
                            // when min reaches max: preset 100 with decrease=0 gives min 100 and
                            // max 100, which still encodes once at 100.
                            int count = Math.Max(1, max - min);
                            for (int c = 0; c < count; ++c)
                            {
                                // Every post requests the interleaved sample data again. Loop
                                // points are multiplied by the channel count because the encoder
                                // indexes interleaved samples, so a stereo loop start of 1000
                                // becomes 2000.
                                int p = min + c;

                                // Post input for encoding
                                block.Post(new WaveEncoder.XMAEncoderParams(
                                    inputObject.SampleData.GetGameChannelMappedInterleavedShortData(true),
                                    inputObject.SampleData.NumChannels,
                                    (int)inputObject.SampleData.SampleRate,
                                    loopStartSample * inputObject.SampleData.NumChannels,
                                    loopEndSample * inputObject.SampleData.NumChannels,
                                    p,
                                    blockSize));
                            }

                            // All input is posted
                            block.Complete();

                            // Wait for results and pick the smallest
                            for (int c = 0; c < count; ++c)
                            {
                                try
                                {
                                    // Receive waits for the next output. If an encode throws, the
                                    // block faults and Receive raises InvalidOperationException;
                                    // the handler then rethrows the first inner exception from
                                    // Completion, wrapped with its message.
                                    WaveEncoder.EncoderResult result = block.Receive();
                                    // Keeps the result with the smallest encoded size; on a tie,
                                    // the result received earlier wins.
                                    if (encoded == null || result.EncodedData.Length < encoded.EncodedData.Length)
                                    {
                                        encoded = result;
                                    }
                                }
                                catch (InvalidOperationException)
                                {
                                    throw new Exception("Error encoding xma: " + block.Completion.Exception.InnerException.Message, block.Completion.Exception.InnerException);
                                }
                            }
                        }
                        else
                        {
                            // Single-pass XMA2 encode at the preset quality, using the same
                            // interleaved loop offsets as the iterative path.
                            encoded = WaveEncoder.EncodeXMA(
                                inputObject.SampleData.GetGameChannelMappedInterleavedShortData(true),
                                inputObject.SampleData.NumChannels,
                                (int)inputObject.SampleData.SampleRate,
                                loopStartSample * inputObject.SampleData.NumChannels,
                                loopEndSample * inputObject.SampleData.NumChannels,
                                preset,
                                blockSize);
                        }

                        if (encoded == null)
                            throw new Exception("Encoder returned null!");

                        // The Data and Seek chunks share the input's ObjectName and are told apart
                        // only by ObjectType.
                        newFiles.Add(new PackageFile()
                        {
                            ObjectName = inputFile.ObjectName,
                            ObjectType = ChunkType.Data.ToString(),
                            Object = new PackageGenericObject(encoded.EncodedData)
                        });

                        newFiles.Add(new PackageFile()
                        {
                            ObjectName = inputFile.ObjectName,
                            ObjectType = ChunkType.Seek.ToString(),
                            Object = encoded.SeekTable
                        });

                        wavFormatFormatObject = CreateFormatChunk(inputFile, encoded);
                        break;

                    case CompressionType.MP3:
                        // MP3 receives only the interleaved loop start, with no loop end or block
                        // size, plus the transient flag, which defaults to false.
                        bool preserveTransient = inputFile.Properties.GetValue(PRESERVE_TRANSIENT, false);
                        encoded = WaveEncoder.EncodeMP3(
                            inputObject.SampleData.GetGameChannelMappedInterleavedShortData(true),
                            inputObject.SampleData.NumChannels,
                            (int)inputObject.SampleData.SampleRate,
                            preset,
                            loopStartSample * inputObject.SampleData.NumChannels,
                            preserveTransient);

                        newFiles.Add(new PackageFile()
                        {
                            ObjectName = inputFile.ObjectName,
                            ObjectType = ChunkType.Data.ToString(),
                            Object = new PackageGenericObject(encoded.EncodedData)
                        });

                        newFiles.Add(new PackageFile()
                        {
                            ObjectName = inputFile.ObjectName,
                            ObjectType = ChunkType.Seek.ToString(),
                            Object = encoded.SeekTable
                        });

                        wavFormatFormatObject = CreateFormatChunk(inputFile, encoded);
                        break;

                    case CompressionType.PCM:

                        // PCM rebuilds a 16-bit wave from the channel data with the original loop
                        // points and markers, then stores its raw data bytes unchanged.
                        bwWaveFile encodedPCM = bwWaveFile.Create16BitFromChannelData(
                            inputObject.SampleData.ChannelData,
                            inputObject.SampleData.SampleRate,
                            inputObject.SampleData.LoopStart,
                            inputObject.SampleData.LoopEnd,
                            inputObject.SampleData.Markers
                            );

                        newFiles.Add(new PackageFile()
                        {
                            ObjectName = inputFile.ObjectName,
                            ObjectType = ChunkType.Data.ToString(),
                            Object = new PackageGenericObject(encodedPCM.Data.RawData)
                        });

                        // Without an encoder result, the format values come straight from the
                        // source wave, and the play begin and end are fixed at 0.
                        wavFormatFormatObject = CreateFormatChunk(
                            inputFile,
                            PackageWaveFormatObject.FormatType.PCM,
                            inputObject.SampleData.LoopStart, // loop point sample
                            (ushort)inputObject.SampleData.SampleRate,
                            (uint)inputObject.SampleData.NumSamples,
                            (ushort)inputObject.SampleData.LoopStart, // loop start
                            (ushort)inputObject.SampleData.LoopEnd, // loop end
                            0, // play begin %
                            0); // play end %
                        break;

                    case CompressionType.ADPCM:

                        // ADPCM first builds the same 16-bit wave as PCM, then compresses only its
                        // raw data bytes.
                        bwWaveFile encodedADPCM = bwWaveFile.Create16BitFromChannelData(
                            inputObject.SampleData.ChannelData,
                            inputObject.SampleData.SampleRate,
                            inputObject.SampleData.LoopStart,
                            inputObject.SampleData.LoopEnd,
                            inputObject.SampleData.Markers
                            );

                        // Get the encoded raw data
                        byte[] adpcmData = WaveEncoder.EncodeADPCM(
                            encodedADPCM.Data.RawData
                            );

                        newFiles.Add(new PackageFile()
                        {
                            ObjectName = inputFile.ObjectName,
                            ObjectType = ChunkType.Data.ToString(),
                            Object = new PackageGenericObject(adpcmData)
                        });

                        wavFormatFormatObject = CreateFormatChunk(
                            inputFile,
                            PackageWaveFormatObject.FormatType.ADPCM,
                            inputObject.SampleData.LoopStart, // loop point sample
                            (ushort)inputObject.SampleData.SampleRate,
                            (uint)inputObject.SampleData.NumSamples,
                            (ushort)inputObject.SampleData.LoopStart, // loop start
                            (ushort)inputObject.SampleData.LoopEnd, // loop end
                            0, // play begin %
                            0); // play end %
                        break;

                    // Reached only when the parsed type matches none of the branches above.
                    default:
                        throw new Exception("Compression Type " + inputFile.Properties[COMPRESSION_TYPE] + " not supported by the WaveEncoder module.");
                }

                // Add in cue points that were specified in the WAV file
                if (inputObject.SampleData.Markers.Count > 0)
                {
                    PackageWaveMarkerObject cueObject = new PackageWaveMarkerObject();
                    foreach (bwMarker m in inputObject.SampleData.Markers)
                    {
                        cueObject.Add(new PackageWaveMarkerObject.WaveMetadataMarker(m.Name, m.Position));
                    }

                    newFiles.Add(new PackageFile()
                    {
                        ObjectName = inputFile.ObjectName,
                        ObjectType = ChunkType.Markers.ToString(),
                        Object = cueObject
                    });
                }

                // Every branch that does not throw assigns wavFormatFormatObject, so each wave
                // file gains exactly one Format chunk.
                newFiles.Add(new PackageFile()
                {
                    ObjectName = inputFile.ObjectName,
                    ObjectType = ChunkType.Format.ToString(),
                    Object = wavFormatFormatObject
                });

                
            }

            // Add/overwrite the files in the final package
            foreach (PackageFile addedFile in newFiles)
                package.Files.Add(addedFile);


            // The same package instance is returned after the new chunks are appended; nothing
            // here removes the source wave files.
            return package;
        }
    }
}

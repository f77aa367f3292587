/*
 * Builds audio banks by running bank configurations through nested TPL Dataflow blocks: Process
 * runs banks in parallel, each bank runs its waves in parallel, and each wave goes through a chain
 * of peak normalise, optional resample, peak envelope and wave encode. Every stage, including the
 * final bank build, goes through ProcessPackage, which returns a cached output when the cache has
 * one and otherwise runs the stage and writes the result back. Settings are copied into package
 * properties before a wave enters the chain, and the chain's stages read them from the package's
 * first file. A failure in any block faults it, the waiting Receive then throws, and the error is
 * rethrown upward with the bank or wave name in the message. Workers on many threads share the
 * cache client and the CurrentStatus property.
 */
using rage.ToolLib;
using Solvitra.Audio.Data;
using Solvitra.Audio.Pipeline;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks.Dataflow;
using Wavelib;


namespace Solvitra.Audio.AudioAssetBuilder
{
    public class LocalPipelineProcessor : IPipelineProcessor, INotifyPropertyChanged
    {
        /// <summary>
        /// Carries every exception gathered from a faulted block; the base inner exception is the
        /// first of them, so code reading only InnerException still sees one cause.
        /// </summary>
        public class MultiException : Exception
        {
            public ICollection<Exception> InnerExceptions = new System.Collections.ObjectModel.ReadOnlyCollection<Exception>(new List<Exception>());
            public MultiException(string message, ICollection<Exception> innerExceptions) : base(message, innerExceptions.FirstOrDefault())
            {
                this.InnerExceptions = innerExceptions;
            }
        }
        #region Fields
        /// <summary>
        /// Shared by all parallel workers and passed to every ProcessPackage call.
        /// </summary>
        private CacheClient cache;
        private string _currentStatus;
        /// <summary>
        /// Serialises writes to the status and the PropertyChanged raise, since waves update it
        /// from several threads at once.
        /// </summary>
        private readonly object _currentStatusLock = new object();
        #endregion
        #region Constructors
        public LocalPipelineProcessor(CacheClient cache)
        {
            this.cache = cache;
        }
        #endregion
        #region Properties

        public string CurrentStatus
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                lock (_currentStatusLock)
                {
                    _currentStatus = value;
                    OnPropertyChanged("CurrentStatus");
                }
            }
        }
        #endregion
        #region Public Functions

        /// <summary>
        /// Wraps the single configuration in a one-item list and returns that list's only package.
        /// </summary>
        public Package Process(BankBuildConfiguration bankConfiguration)
        {
            return this.Process(new List<BankBuildConfiguration>() { bankConfiguration }).First();
        }

        /// <summary>
        /// Banks run in parallel, up to one per processor; TransformBlock keeps output order by
        /// default, so the returned list matches the input order.
        /// </summary>
        public List<Package> Process(List<BankBuildConfiguration> bankBuildConfigurations)
        {                       
            var createBankBlock = new TransformBlock<BankBuildConfiguration, Package>((bankBuildConfiguration) => processBankBlock(bankBuildConfiguration), new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = Environment.ProcessorCount });

            foreach (var bankBuildConfiguration in bankBuildConfigurations)
            {
                createBankBlock.Post(bankBuildConfiguration);
            }

            // Marks that no more input will come, so the block can finish, or fault, once every
            // posted bank is done.
            createBankBlock.Complete();
            var processedAndOutputFiles = new List<Package>();



            // One Receive per posted bank. If a bank fails, the block faults and Receive throws
            // InvalidOperationException once no output remains; the block's exceptions are then
            // flattened and rethrown together. With three failures the message reads "Error
            // processing banks (2 more Exceptions):" followed by the first message.
            for (int i = 0; i < bankBuildConfigurations.Count; i++)
            {
                try
                {
                    processedAndOutputFiles.Add(createBankBlock.Receive());
                }
                catch (InvalidOperationException)
                {
                    var injectedExceptions = createBankBlock.Completion.Exception.Flatten().InnerExceptions;
                    throw new MultiException("Error processing banks" + (injectedExceptions.Count > 1 ? " (" + (injectedExceptions.Count - 1) + " more Exceptions)" : "") + ": \n" + injectedExceptions.First().Message, injectedExceptions);
                }
            }

            return processedAndOutputFiles;
        }

        /// <summary>
        /// Copies bank settings into the bank package, adds generic chunk files, processes all
        /// waves in parallel, merges their files into the bank package, and finally runs the bank
        /// builder stage through the cache.
        /// </summary>
        private Package processBankBlock(BankBuildConfiguration bankBuildConfiguration)
        {

            var processChunkBlock = new TransformBlock<WaveBuildConfiguration, Package>((waveBuildConfiguration) => processWaveBlock(waveBuildConfiguration), new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = Environment.ProcessorCount });
            var bankPackage = new Package();
            bankPackage.Properties.SetValue("BankName", bankBuildConfiguration.BankName);
            bankPackage.Properties.SetValue("PackingType", bankBuildConfiguration.PackingType.ToString());
            bankPackage.Properties.SetValue("IsBigEndian", bankBuildConfiguration.IsBigEndian);
            bankPackage.Properties.SetValue("EncryptionKey", bankBuildConfiguration.EncryptionKey);
            bankPackage.Properties.SetValue("Platform", bankBuildConfiguration.Platform);

            foreach (var genericChunkFile in bankBuildConfiguration.GenericChunkFiles)
            {
                var packageChunkFile = new PackageFile();
                packageChunkFile.Object = new PackageGenericObject(genericChunkFile);
                packageChunkFile.SetObjectNameAndTypeFromFileName(genericChunkFile);

                // The object type, taken from the file name, must parse case-insensitively as a
                // ChunkType; otherwise the bank fails, and the exception faults the outer bank
                // block.
                if (Enum<ChunkType>.TryParse(packageChunkFile.ObjectType, true) == null)
                    throw new Exception(genericChunkFile + " is not a supported chunk type");
                bankPackage.Files.Add(packageChunkFile);
            }
            

            foreach(var waveBuildConfiguration in bankBuildConfiguration.WaveBuildConfigurations)
            {
                processChunkBlock.Post(waveBuildConfiguration);
            }

            processChunkBlock.Complete();

            // Receives in wave configuration order, so wave files are appended to the bank package
            // in that order, after the generic chunks.
            for (int i = 0; i < bankBuildConfiguration.WaveBuildConfigurations.Count; i++)
            {
                Package processedWave;

                try
                {
                    processedWave = processChunkBlock.Receive();
                }
                catch (InvalidOperationException)
                {
                    var injectedExceptions = processChunkBlock.Completion.Exception.Flatten().InnerExceptions;
                    throw new MultiException("Bank " + bankBuildConfiguration.BankName + " could not be processed" + (injectedExceptions.Count > 1 ? " (" + (injectedExceptions.Count - 1) + " more Exceptions)" : "") + ": \n" + injectedExceptions.First().Message, injectedExceptions);
                }

                foreach (var file in processedWave.Files)
                {
                    bankPackage.Files.Add(file);
                }
            }

            // Runs only after every wave package has been merged, so the bank builder sees all
            // files.
            return ProcessPackage(cache, bankPackage, new BankBuilder());


        }

        /// <summary>
        /// Builds one wave package from the source file and its settings, pushes it through the
        /// four linked stages, and returns the encoded package.
        /// </summary>
        private Package processWaveBlock(WaveBuildConfiguration waveBuildConfiguration)
        {
            // Set from parallel workers, so listeners see whichever wave set it last.
            CurrentStatus = String.Format("Processing: {0} ", waveBuildConfiguration.FileName);

            var peakNormalise = new TransformBlock<Package, Package>((inputPack) => ProcessPackage(cache, inputPack, new PeakNormalise()));
            
            var resample = new TransformBlock<Package, Package>(inputPack =>
                {
                    // Resampling runs only when the targeted rate is above the targeted loop
                    // alignment. Otherwise the package passes on unchanged. Both default to 0, so
                    // a package lacking them skips this stage. They are set on the wave's file.
                    var properties = inputPack.Files[0].Properties;
                    if (properties.GetValue("TargetedSampleRate", 0.0) > properties.GetValue("TargetedLoopAlignment", 0.0))
                        return ProcessPackage(cache, inputPack, new Resample());
                    else
                        return inputPack;
                });
            
            var peakEnvelope = new TransformBlock<Package, Package>(( inputPack) => ProcessPackage(cache, inputPack, new PeakEnvelope()));
            var wavEncode = new TransformBlock<Package, Package>((inputPack) =>
                {
                    // ADPCM is swapped for PCM on waves shorter than 1728 samples. A missing
                    // sample count reads as 0 and so also falls back to PCM.
                    var properties = inputPack.Files[0].Properties;
                    // For example, ADPCM with 1000 samples becomes PCM, while ADPCM with 44100
                    // samples stays ADPCM.
                    if (properties.GetValue("Compression.Type", WaveEncode.CompressionType.PCM.ToString()).Equals(WaveEncode.CompressionType.ADPCM.ToString()) && properties.GetValue("NumberOfSamples", 0.0) < 1728)
                    {
                        properties.SetValue("Compression.Type", WaveEncode.CompressionType.PCM.ToString());
                    }
                    if (properties.GetValue("Compression.Type", WaveEncode.CompressionType.PCM.ToString()).Equals(WaveEncode.CompressionType.ADPCM.ToString()) && properties.GetValue("NumberOfSamples", 0.0) < 192)
                    {
                        properties.SetValue("Compression.Type", WaveEncode.CompressionType.PCM.ToString());
                    }

                    return ProcessPackage(cache, inputPack, new WaveEncode());
                });

            // PropagateCompletion carries both completion and faults down the chain, so completing
            // peakNormalise completes wavEncode, and a failure in any stage makes the final
            // Receive throw.
            var linkOptions = new DataflowLinkOptions { PropagateCompletion = true };
            peakNormalise.LinkTo(resample, linkOptions);
            resample.LinkTo(peakEnvelope, linkOptions);
            peakEnvelope.LinkTo(wavEncode, linkOptions);

            var waveChunk = new Package();

            var waveFile = new PackageFile();
            
            // Reads the source wave; its own sample rate and sample count feed the properties
            // below.
            var wavSample = new WaveSample(new bwWaveFile(waveBuildConfiguration.FileName, false));
            waveFile.Object = new PackageWaveObject(wavSample);
            waveFile.SetObjectNameAndTypeFromFileName(waveBuildConfiguration.FileName);
            waveChunk.Files.Add(waveFile);

            waveFile.Properties.SetValue("DesiredPeakThreshold", waveBuildConfiguration.DesiredPeakLevel);

            // Silence settings are written only when markers are requested, and each threshold
            // only when it has a value; otherwise those keys are absent from the file's
            // properties.
            if (waveBuildConfiguration.AddSilenceMarkers)
            {
                waveFile.Properties.SetValue("AddSilenceMarkers", waveBuildConfiguration.AddSilenceMarkers);
                if (waveBuildConfiguration.SilenceVolumeThreshold.HasValue)
                    waveFile.Properties.SetValue("SilenceVolumeThreshold", waveBuildConfiguration.SilenceVolumeThreshold.Value);
            
                if (waveBuildConfiguration.SilenceLengthTreshold.HasValue)
                    waveFile.Properties.SetValue("SilenceLengthThreshold", waveBuildConfiguration.SilenceLengthTreshold.Value);
            }

            // Numeric settings are stored as doubles, matching the double defaults the resample
            // and encode stages read them with.
            waveFile.Properties.SetValue("TargetedLoopAlignment", (double)waveBuildConfiguration.AlignmentSamples);

            waveFile.Properties.SetValue("TargetedSampleRate", (double) waveBuildConfiguration.SampleRate);
            // Starts as the source file's own rate.
            waveFile.Properties.SetValue("SampleRateAfterResampling", (double) wavSample.SampleRate);
            waveFile.Properties.SetValue("NumberOfSamples", (double) wavSample.NumSamples);

            waveFile.Properties.SetValue("Compression.Type", waveBuildConfiguration.CompressionType.ToString());
            waveFile.Properties.SetValue("Compression.Quality", (double) waveBuildConfiguration.CompressionQuality);
            waveFile.Properties.SetValue("Compression.BlockSize", (double) waveBuildConfiguration.CompressionBlockSize);

            waveFile.Properties.SetValue("HasLipsync", waveBuildConfiguration.HasLipsync);
            waveFile.Properties.SetValue("IsStream", waveBuildConfiguration.IsStream);
            waveFile.Properties.SetValue("Compression.IterativeEncoding", waveBuildConfiguration.IterativeEncoding);
            waveFile.Properties.SetValue("PreserveTransient", waveBuildConfiguration.PerserveTransient);

            // Called once all properties are set and before the package is posted.
            waveFile.CalculateHash();

            // Only one package is posted, so a single Receive collects the result.
            peakNormalise.Post(waveChunk);
            peakNormalise.Complete();

            Package processedWave;
            try
            {
                processedWave = wavEncode.Receive();
            }
            catch (InvalidOperationException)
            {
                // Only the first flattened exception is kept, wrapped with the wave's file name;
                // the bank block then gathers it into a MultiException.
                var injectedException = wavEncode.Completion.Exception.Flatten().InnerException;
                throw new Exception("Wave " + waveBuildConfiguration.FileName + " could not be processed: " + injectedException.Message, injectedException);
            }
            

            return processedWave;
        }

        /// <summary>
        /// Stamps the package with the stage's tool identifier before the lookup, so the cache sees
        /// which stage is asking. On a hit the stored output is returned without running the stage;
        /// on a miss the stage runs, and its input and output are written as a new cache entry.
        /// </summary>
        private static Package ProcessPackage(CacheClient cache, Package inputPackage, IPipelineStageProcessor processor)
        {
            inputPackage.Properties["Tool"] = processor.ToolIdentifier;
            var cacheOutput = cache.Access(inputPackage);

            if (cacheOutput != null)
            {
                Console.WriteLine("Found result in cache");
            }
            else
            {

                var procOutput = processor.Process(inputPackage);

                cacheOutput = new CacheEntry(inputPackage, procOutput);
                cache.Write(cacheOutput);
            }

            return cacheOutput.Output;
        }

        #endregion
        #region Events

        /// <summary>
        /// Occurs when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate, even if the last subscriber leaves in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

       
        #endregion
    }
}

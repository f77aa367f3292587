/*
 * Builds one wave container from the files of a package and adds it back to the package as a new
 * file of type awc. Input files are grouped by object name into data, mid-info and other chunks.
 * The PackingType property picks one of three container kinds. Each group becomes a container
 * object whose chunks are made by CreateChunk, which serializes them and, for wave-loaded
 * containers, encrypts them. The finished container is serialized once to check its size, then
 * appended, and the same package instance is returned.
 */
using rage.ToolLib;
using rage.ToolLib.Encryption;
using Solvitra.Audio.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace Solvitra.Audio.Pipeline
{
    public class BankBuilder : IPipelineStageProcessor
    {
        private const string TOOL_IDENTIFIER = "bankbuilder-1.0";

        /// <summary>
        /// Package property keys read by Process; PackingType is parsed case-insensitively against
        /// the PackingTypes names.
        /// </summary>
        public const string BANK_NAME = "BankName";
        public const string BANK_PACKING_TYPE = "PackingType";
        public const string BANK_ISBIGENDIAN = "IsBigEndian";
        public const string BANK_PLATFORM = "Platform";
        public const string BANK_ENCRYPTIONKEY = "EncryptionKey";
        private const string BANK_FILE_EXT = "awc";

        public string ToolIdentifier
        {
            get { return TOOL_IDENTIFIER;  }
        }

        public Package Process(Package package)
        {
            string container_name = package.Properties[BANK_NAME];
            string platform = package.Properties[BANK_PLATFORM];

            // The encrypter comes from the key property, and its IsEncrypting flag is passed to
            // whichever container is built below.
            IEncrypter encrypter = EncrypterFactory.Create(package.Properties[BANK_ENCRYPTIONKEY]);

            PackageFile containerPackageFile = new PackageFile()
            {
                ObjectName = container_name,
                ObjectType = BANK_FILE_EXT
            };

            Dictionary<string, FilesPerAsset> fileAssetMapping = createFilesPerAssetLookupDictionary(package.Files);
            bool isBigEndian = package.Properties.GetValue(BANK_ISBIGENDIAN, false);
            Container container = null;

            // Each of the three PackingTypes values maps to its own container class; the null
            // check after the switch guards any value the switch does not handle.
            switch (Enum<PackingTypes>.Parse(package.Properties[BANK_PACKING_TYPE], true))
            {
                case PackingTypes.BankLoaded:
                    container = new ContainerBankLoaded(encrypter.IsEncrypting); break;
                case PackingTypes.Stream:
                    container = new ContainerStreamed(encrypter.IsEncrypting); break;
                case PackingTypes.WaveLoaded:
                    container = new ContainerWaveLoaded(encrypter.IsEncrypting); break;
            }

            if (container == null) throw new Exception("No container implementation found for " + package.Properties[BANK_PACKING_TYPE]);
            
            foreach (KeyValuePair<string, FilesPerAsset> pair in fileAssetMapping)
            {
                ContainerObject containerObject = null;
                // In a streamed container, the asset whose name equals the bank name exactly
                // (case-sensitive) feeds the container's existing global object instead of getting
                // its own entry.
                bool isGlobalObject = container is ContainerStreamed && pair.Key.Equals(container_name);
                if (isGlobalObject)
                {
                    containerObject = (container as ContainerStreamed).getGlobalObject();
                }
                else
                {
                    containerObject = new ContainerObject(pair.Key);
                    container.Objects.Add(containerObject);
                }

                // Wave-loaded and bank-loaded objects get their data and mid-info chunks first,
                // ahead of the other chunks. Streamed objects other than the global one never
                // receive these two chunks.
                if (!(container is ContainerStreamed))
                {
                    if (pair.Value.dataFile != null) containerObject.Chunks.Add(CreateChunk(pair.Value.dataFile, platform, container is ContainerWaveLoaded, encrypter));
                    if (pair.Value.midFile != null) containerObject.Chunks.Add(CreateChunk(pair.Value.midFile, platform, container is ContainerWaveLoaded, encrypter));
                }

                // Set once any format chunk is seen.
                bool hasFormatChunk = false;
                foreach (PackageFile packageFile in pair.Value.otherFiles)
                {
                    // Chunk types are compared upper-cased, so "format" and "Format" both count.
                    if (packageFile.ObjectType.ToUpper().Equals(ChunkType.Format.ToString().ToUpper()))
                        hasFormatChunk = true;

                    // A Markers chunk is skipped when the upper-cased platform string equals one
                    // of these three Platform names as ToString gives them.
                    if (
                        packageFile.ObjectType.ToUpper().Equals(ChunkType.Markers.ToString().ToUpper())
                        && 
                        (platform.ToUpper().Equals(Platform.PlayStation3.ToString()) ||
                        platform.ToUpper().Equals(Platform.PlayStation4.ToString()) ||
                        platform.ToUpper().Equals(Platform.Windows.ToString())) 
                        )
                    {
                        continue;
                    }
                    containerObject.Chunks.Add(CreateChunk(packageFile, platform, container is ContainerWaveLoaded, encrypter));
                }

                // A non-streamed asset needs either a mid-info file or a format chunk; for
                // example, an asset with only a data file throws here with its name.
                if (!(container is ContainerStreamed) && pair.Value.midFile == null && !hasFormatChunk) throw new Exception("Wave missing format chunk - " + pair.Key);

                // For the streamed global object, data and mid-info chunks are appended after all
                // other chunks, the reverse of the non-streamed order.
                if (isGlobalObject)
                {
                    if (pair.Value.dataFile != null) containerObject.Chunks.Add(CreateChunk(pair.Value.dataFile, platform, container is ContainerWaveLoaded, encrypter));
                    if (pair.Value.midFile != null) containerObject.Chunks.Add(CreateChunk(pair.Value.midFile, platform, container is ContainerWaveLoaded, encrypter));
                }
            }

            containerPackageFile.Object = new PackageWaveContainer(container);

            // The whole container is serialized into memory only to measure it. Non-streamed
            // containers of 100,000,000 bytes or more are rejected; streamed containers have no
            // cap.
            using (MemoryStream stream = new MemoryStream())
            {
                containerPackageFile.Object.SerializeToStream(stream, false);
                if (stream.Length >= 100 * 1000 * 1000 && !(container is ContainerStreamed))
                    throw new Exception(container_name + " container exceeds 100,000,000 bytes");
            }

            package.Files.Add(containerPackageFile);
            return package;
        }

        /// <summary>
        /// Loads the file's object, serializes it into a byte array and passes the bytes with the
        /// file's type string to Chunk.ChunkFactory. The bytes are encrypted in place only when
        /// waveloaded is true, so the other container kinds get unencrypted chunk bytes.
        /// </summary>
        public static Chunk CreateChunk(PackageFile packageFile, string platform, bool waveloaded, IEncrypter encrypter)
        {
            packageFile.LoadObject();
            using (MemoryStream stream = new MemoryStream())
            {
                packageFile.Object.SerializeToStream(stream, false);
                Byte[] buffer = new Byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(buffer, 0, buffer.Length);

                if (waveloaded)
                    encrypter.Encrypt(buffer, true);

                return Chunk.ChunkFactory(packageFile.ObjectType, buffer, platform, waveloaded);
            }
        }

        /// <summary>
        /// Groups files by ObjectName using case-sensitive keys. A later Data or MidInfo file for
        /// the same name replaces the earlier one, and every other chunk type accumulates in
        /// otherFiles. A file whose type parse throws ArgumentException is dropped, but its name's
        /// entry is still created, so an asset with only such files still reaches the format-chunk
        /// check in Process.
        /// </summary>
        private Dictionary<string, FilesPerAsset> createFilesPerAssetLookupDictionary(PackageFileCollection inputPackageFiles)
        {
            Dictionary<string, FilesPerAsset> dictionary = new Dictionary<string, FilesPerAsset>();
            foreach (PackageFile packageFile in inputPackageFiles)
            {
                if (!dictionary.ContainsKey(packageFile.ObjectName))
                   dictionary.Add(packageFile.ObjectName, new FilesPerAsset());

                try
                {
                    switch (Enum<ChunkType>.Parse(packageFile.ObjectType, true))
                    {
                        case ChunkType.Data: dictionary[packageFile.ObjectName].dataFile = packageFile; break;
                        case ChunkType.MidInfo: dictionary[packageFile.ObjectName].midFile = packageFile; break;
                        default: dictionary[packageFile.ObjectName].otherFiles.Add(packageFile); break;
                    }
                }
                catch (ArgumentException) { }
            }
            return dictionary;
        }
        /// <summary>
        /// Per-asset bucket; a null dataFile or midFile means no file of that type was found for
        /// the name.
        /// </summary>
        public class FilesPerAsset
        {
            public PackageFile dataFile = null;
            public PackageFile midFile = null;
            public PackageFileCollection otherFiles = new PackageFileCollection();
        }


        public enum PackingTypes { WaveLoaded, BankLoaded, Stream };
    }
}

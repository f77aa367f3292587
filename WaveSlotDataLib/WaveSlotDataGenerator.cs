/*
 * Converts the binary wave slot list in a metadata file into an XML document. The constructor
 * checks that the three input paths are set and exist, then loads the metadata file. Run then
 * builds a table of bank paths keyed by hash from the pack list and the pack files it names. It
 * finds the WAVESLOTSLIST object and indexes every Slot object by the hash of its name. Last, it
 * decodes the list's data into one Slot element per stored hash. Banks, WaveSlotsObject and
 * WaveSlotObjects are filled during Run in that order, and each later step reads what the earlier
 * ones built.
 */
using rage.ToolLib;
using rage.ToolLib.Reader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using WaveSlotDataLib.Enums;
using MetadataLib;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace WaveSlotDataLib
{
    public class WaveSlotDataGenerator
    {
        /// <summary>
        /// Collects every failure message and is never cleared, so messages from earlier Run calls
        /// on the same instance also appear in the exception text.
        /// </summary>
        private StringBuilder error = new StringBuilder(); 
        /// <summary>
        /// Hash of the string "0", computed once in the constructor; WriteObjectToFile treats a
        /// static bank hash equal to it, or to 0, as having no bank.
        /// </summary>
        private readonly uint zeroHash;

        #region Properties

        public string PackListPathLocal
        {
            get;
            private set;
        }

        public string SchemaPathLocal
        {
            get;
            private set;
        }

        public string InputPath
        {
            get;
            private set;
        }

        public string OutputPath
        {
            get;
            private set;
        }

        public bool BigEndian
        {
            get;
            private set;
        }

        /// <summary>
        /// Maps the hash of a "pack\bank" path to that path; rebuilt on each call to LoadWaveBanks.
        /// </summary>
        public IDictionary<UInt32, string> Banks
        {
            get;
            private set;
        }

        public MetadataFile MetadataFile
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds only objects whose TypeName is Slot, keyed by the hash of their Name so that the
        /// hashes stored in the list can be resolved.
        /// </summary>
        public IDictionary<UInt32, MetadataObject> WaveSlotObjects
        {
            get;
            private set;
        }

        /// <summary>
        /// The WAVESLOTSLIST object; its Data holds the header and slot hashes that GenerateResult
        /// decodes.
        /// </summary>
        public MetadataObject WaveSlotsObject
        {
            get;
            private set;
        }
        #endregion //Properties

        #region Constructor
        /// <summary>
        /// All three empty checks run before any existence check, and no property is set if one of
        /// them throws; a null or empty outputPath means Run returns the document without saving
        /// it.
        /// </summary>
        public WaveSlotDataGenerator(string schemaPathLocal, string packListPathLocal, bool bigEndian, string inputPath, string outputPath = null)
        {
            if (String.IsNullOrEmpty(inputPath))
                throw new Exception("inputPath is not set");

            if (String.IsNullOrEmpty(schemaPathLocal))
                throw new Exception("schemaPathLocal is not set");

            if (String.IsNullOrEmpty(packListPathLocal))
                throw new Exception("packListPathLocal is not set");

            if (!File.Exists(inputPath))
                throw new Exception("Failed to find file: " + inputPath);

            if (!File.Exists(schemaPathLocal))
                throw new Exception("Failed to find file: " + schemaPathLocal);

            if (!File.Exists(packListPathLocal))
                throw new Exception("Failed to find file: " + packListPathLocal);

            InputPath = inputPath;
            SchemaPathLocal = schemaPathLocal;
            PackListPathLocal = packListPathLocal;
            OutputPath = outputPath;
            BigEndian = bigEndian;

            // Loaded here rather than in Run, so a bad metadata file fails at construction.
            MetadataFile = new MetadataFile(InputPath, BigEndian, SchemaPathLocal);

            Hash t = new Hash { Value = "0" };
            zeroHash = t.Key;
        }
        #endregion //Constructor

        #region Public Functions

        /// <summary>
        /// Load failures return null, but a failure while generating throws with the accumulated
        /// error text.
        /// </summary>
        public XDocument Run()
        {
            // Load wave bank data
            if (!LoadWaveBanks(PackListPathLocal))
            {
                string str = "Failed to load wave bank data";
                error.AppendLine(str);
                Console.WriteLine(str);

                return null;
            }

            // The list object is found by its literal name rather than by hash.
            if (!MetadataFile.ObjectLookup.TryGetValue("WAVESLOTSLIST", out MetadataObject waveSlots))
            {
                string str = "Failed to find WaveSlots object in metadata file";
                error.AppendLine(str);
                Console.WriteLine(str);

                return null;
            }
            WaveSlotsObject = waveSlots;

            // Load wave slot objects
            if (!LoadWaveSlotObjects())
            {
                string str = "Failed to load wave slot objects";
                error.AppendLine(str);
                Console.WriteLine(str);

                return null;
            }

            // Generate final XML result
            XDocument doc = GenerateResult();
            if (doc == null)
                throw new Exception("Couldn't generate result: " + error);

            // Saved only after the whole document has been built.
            if (!string.IsNullOrEmpty(OutputPath))
            {
                doc.Save(OutputPath);
            }

            return doc;
        }
        #endregion //Pubic Functions

        #region Private Functions
        /// <summary>
        /// Stops with false at the first missing pack file or missing name attribute, leaving any
        /// banks already added in Banks.
        /// </summary>
        private bool LoadWaveBanks(string packListPath)
        {
            Banks = new Dictionary<UInt32, string>();

            if (!File.Exists(packListPath))
            {
                string str = "Failed to find pack list file: " + packListPath;
                error.AppendLine(str);
                Console.WriteLine(str);

                return false;
            }

            string packListDir = new FileInfo(packListPath).Directory.FullName;

            XDocument packListDoc = XDocument.Load(packListPath);
            foreach (XElement packFile in packListDoc.Descendants("PackFile"))
            {
                // PackFile entries are paths relative to the pack list's own directory.
                string packFilePath = Path.Combine(packListDir, packFile.Value);
                
                if (!File.Exists(packFilePath))
                {
                    string str = "Failed to find pack file: " + packFilePath;
                    error.AppendLine(str);
                    Console.WriteLine(str);

                    return false;
                }

                XDocument packFileDoc = XDocument.Load(packFilePath);
                foreach (XElement pack in packFileDoc.Descendants("Pack"))
                {
                    XAttribute packName = pack.Attribute("name");
                    if (packName == null)
                    {
                        string str = "Failed to find pack name attribute";
                        error.AppendLine(str);
                        Console.WriteLine(str);

                        return false;
                    }
                    string packPath = packName.Value;

                    foreach (XElement bank in pack.Descendants("Bank"))
                    {
                        XAttribute bankName = bank.Attribute("name");
                        if (bankName == null)
                        {
                            string str = "Failed to find bank name attribute";
                            error.AppendLine(str);
                            Console.WriteLine(str);

                            return false;
                        }
                        string bankNameValue = bankName.Value;

                        // For example, pack "SFX" and bank "HITS" give "SFX\HITS"; the hash of
                        // this string must equal a slot's stored static bank hash for
                        // WriteObjectToFile to find it.
                        string bankPath = packPath + "\\" + bankNameValue;
                        Hash hash = new Hash { Value = bankPath };
                        // A later bank whose path hashes to the same key replaces the earlier
                        // entry.
                        Banks[hash.Key] = bankPath;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Always returns true; if two Slot objects' names hash alike, the later object replaces
        /// the earlier one.
        /// </summary>
        private bool LoadWaveSlotObjects()
        {
            WaveSlotObjects = new Dictionary<UInt32, MetadataObject>();

            foreach (MetadataObject obj in MetadataFile.Objects)
            {
                if (obj.TypeName == "Slot")
                {
                    Hash hash = new Hash { Value = obj.Name };
                    WaveSlotObjects[hash.Key] = obj;
                }
            }

            return true;
        }

        private XDocument GenerateResult()
        {
            XDocument doc = new XDocument();
            XElement rootElem = new XElement("WaveSlots");
            doc.Add(rootElem);

            // The data is a 12-byte header of three unsigned ints, followed by one 4-byte slot
            // name hash per slot.
            MemoryStream stream = new MemoryStream(WaveSlotsObject.Data);
            BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, BigEndian);

            // SlotData header
            UInt32 numTempSlots = reader.ReadUInt();
            UInt32 numUsedTempSlots = reader.ReadUInt();
            UInt32 defragCompleted = reader.ReadUInt();

            // PeekChar returns -1 once the stream is exhausted, which ends the loop after the last
            // hash.
            while (reader.BinReader.PeekChar() != -1)
            {
                UInt32 hash = reader.ReadUInt();
                // A single unresolved hash discards the whole document, and Run then throws.
                if (!WaveSlotObjects.TryGetValue(hash, out MetadataObject obj))
                {
                    string str = "Failed to find object with hash: " + hash;
                    error.AppendLine(str);
                    Console.WriteLine(str);
                    return null;
                }

                if (!WriteObjectToFile(obj, rootElem))
                {
                    string str = "Failed to write object to file: " + obj.Name;
                    error.AppendLine(str);
                    Console.WriteLine(str);
                    return null;
                }
            }

            return doc;
        }

        /// <summary>
        /// Reads a fixed 32-byte record: two uints, one load type byte, three padding bytes, then
        /// five uints (4+4+1+3+20), and appends its fields as a Slot element under rootElem.
        /// </summary>
        private bool WriteObjectToFile(MetadataObject obj, XElement rootElem)
        {
            MemoryStream stream = new MemoryStream(obj.Data);
            BinaryReader reader = new BinaryReader(stream, BigEndian);

            // The hash and id are read only to move the reader forward to the load type.
            UInt32 hash = reader.ReadUInt();
            UInt32 waveSlotId = reader.ReadUInt();
            byte slotLoadType = reader.ReadByte();
            // Skips the three padding bytes so the following uint starts at offset 12.
            reader.ReadBytes(3, BigEndian);
            UInt32 maxHeaderSize = reader.ReadUInt();
            UInt32 headerSize = reader.ReadUInt();
            UInt32 staticBankHash = reader.ReadUInt();
            UInt32 maxMetadataSize = reader.ReadUInt();
            UInt32 maxDataSize = reader.ReadUInt();

            XElement slotElem = new XElement("Slot");
            rootElem.Add(slotElem);

            XElement nameElem = new XElement("Name");
            slotElem.Add(nameElem);
            nameElem.SetAttributeValue("content", "ascii");
            nameElem.Value = obj.Name;

            XElement typeElem = new XElement("LoadType");
            slotElem.Add(typeElem);
            typeElem.SetAttributeValue("content", "ascii");
            // A defined value such as 1 becomes "WAVE"; a byte outside the enum, such as 7, is
            // written as "7".
            typeElem.Value = (Enum.ToObject(typeof(SlotLoadType), slotLoadType)).ToString();

            XElement maxHeaderSizeElem = new XElement("MaxHeaderSize");
            slotElem.Add(maxHeaderSizeElem);
            maxHeaderSizeElem.SetAttributeValue("value", maxHeaderSize);

            XElement maxMetadataSizeElem = new XElement("MaxMetadataSize");
            slotElem.Add(maxMetadataSizeElem);
            maxMetadataSizeElem.SetAttributeValue("value", maxMetadataSize);

            XElement maxDataSizeElem = new XElement("MaxDataSize");
            slotElem.Add(maxDataSizeElem);
            maxDataSizeElem.SetAttributeValue("value", maxDataSize);

            XElement sizeElem = new XElement("Size");
            slotElem.Add(sizeElem);
            // The Size element takes the slot's current header size, not a data size.
            sizeElem.SetAttributeValue("value", headerSize);

            // Slots with no static bank get no StaticBank element at all.
            if (staticBankHash != 0 && staticBankHash != zeroHash)
            {
                try
                {
                    // Only bank hashes built from the pack files can be resolved; any other hash
                    // fails the slot.
                    if (!Banks.TryGetValue(staticBankHash, out string staticBankPath))
                    {
                        string str = "Failed to find static bank path for hash: " + staticBankHash;
                        error.AppendLine(str);
                        Console.WriteLine(str);
                        return false;
                    }
                    
                    XElement staticBankElem = new XElement("StaticBank");
                    slotElem.Add(staticBankElem);
                    staticBankElem.SetAttributeValue("content", "ascii");
                    staticBankElem.Value = staticBankPath;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion //Private Functions
    }
}

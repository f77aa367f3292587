/*
 * For one platform's build-info folder, keeps three metadata stores per pack and moves changes
 * between them and the asset manager. Each Record method sends a path to its pack's local store,
 * which gathers this session's changes. SerialisePendingWaveList merges those changes into the
 * pending store, checks out or adds the files it writes, and saves them. The Load methods rebuild
 * the built and pending stores from disk, and the Show methods draw them onto a tree view.
 * LockPendingWaveList and UndoLockPendingWaveList take and release checkouts, which are tracked in
 * m_lockedFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Actions;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;
using Wavelib;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// One platform's wave lists under its build info folder: per pack the built waves
    /// (BuiltWaves/PACK_PACK_FILE.XML, listed in BuiltWaves_PACK_LIST.xml), the pending waves
    /// (PendingWaves/PACK.XML) and the changes recorded here since the last serialise.
    /// </summary>
    public class PendingWaveList : IPendingWaveList
    {
        private const string PENDING_WAVES_FOLDER = "PendingWaves";
        private const string BUILT_WAVES_FOLDER = "BuiltWaves";
        private const string PACK_LIST_FILE = "BuiltWaves_PACK_LIST.xml";
        /// <summary>
        /// A pack file name is the upper-cased pack name plus this suffix, so pack Music gives
        /// MUSIC_PACK_FILE.XML. LoadBuiltWaveList strips the suffix again to get the name.
        /// </summary>
        private const string PACK_FILE_SUFFIX = "_PACK_FILE.XML";

        private readonly string m_buildInfo;
        private readonly IWaveBrowser m_waveBrowser;
        /// <summary>
        /// Pack names are matched ignoring case, so Music and MUSIC share one entry, as they share
        /// one upper-cased file.
        /// </summary>
        private readonly Dictionary<string, PackMetadata> m_packs = new Dictionary<string, PackMetadata>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the files checked out by LockPendingWaveList, so UndoLockPendingWaveList reverts
        /// only those. A full serialise clears it.
        /// </summary>
        private readonly List<string> m_lockedFiles = new List<string>();

        public PendingWaveList(string buildInfo, IWaveBrowser waveBrowser)
        {
            m_buildInfo = buildInfo;
            m_waveBrowser = waveBrowser;
        }

        private string PendingFolder
        {
            // The build-info path is resolved on every access, so a path starting with // is
            // mapped to its local path each time.
            get { return Path.Combine(LocalPath(m_buildInfo), PENDING_WAVES_FOLDER); }
        }

        private string BuiltFolder
        {
            get { return Path.Combine(LocalPath(m_buildInfo), BUILT_WAVES_FOLDER); }
        }

        /// <summary>
        /// The pack's stores; an unknown pack starts with empty ones.
        /// </summary>
        public PackMetadata GetPackMetadata(string packName)
        {
            PackMetadata pack;
            // A pack not yet known gets all three stores on first request, and they are kept, so
            // later calls return the same object. The built and pending stores are given that
            // pack's file paths.
            if (!m_packs.TryGetValue(packName, out pack))
            {
                pack = new PackMetadata
                {
                    localMetadataStore = new MetadataStore(m_waveBrowser),
                    buildMetadataStore = new BuiltWavesMetadataStore(m_waveBrowser, BuiltFile(packName)),
                    pendingMetadataStore = new PendingWavesMetadataStore(m_waveBrowser, PendingFile(packName))
                };
                m_packs.Add(packName, pack);
            }
            return pack;
        }

        public void LoadPack(string packName, IWaveBrowser browser)
        {
            // LoadPack only makes sure the pack's stores exist.
            GetPackMetadata(packName);
        }

        public bool GetLatestBuiltWaveListFromAssetManager()
        {
            // Both GetLatest calls report any exception from the asset manager and return false.
            return GetLatest(BuiltFolder);
        }

        public bool GetLatestPendingWaveListFromAssetManager()
        {
            return GetLatest(PendingFolder);
        }

        /// <summary>
        /// Loads the built waves of the packs in the pack list.
        /// </summary>
        public void LoadBuiltWaveList()
        {
            string packList = Path.Combine(BuiltFolder, PACK_LIST_FILE);
            // Without a pack list the method returns, and the existing built stores stay as they
            // are.
            if (!File.Exists(packList))
            {
                return;
            }
            foreach (XElement packFile in XDocument.Load(packList).Root.Elements("PackFile"))
            {
                // Each PackFile value is a file name, so the suffix is cut off its end:
                // MUSIC_PACK_FILE.XML gives MUSIC. A value shorter than the suffix makes Substring
                // throw.
                string packName = packFile.Value.Substring(0, packFile.Value.Length - PACK_FILE_SUFFIX.Length);
                // The built store is replaced by a new one for that pack's file, even for a pack
                // already known. The local and pending stores are kept.
                GetPackMetadata(packName).buildMetadataStore = new BuiltWavesMetadataStore(m_waveBrowser, BuiltFile(packName));
            }
        }

        /// <summary>
        /// Reloads the pending waves of the known packs and of every pack with a pending file.
        /// </summary>
        public void LoadPendingWaveList()
        {
            // A missing folder gives no files rather than an exception.
            IEnumerable<string> files = Directory.Exists(PendingFolder) ? Directory.GetFiles(PendingFolder, "*.XML") : new string[0];
            // Union with a case-insensitive comparer merges a known pack and its file name, such
            // as Music and MUSIC, into one entry. ToList copies the names first, because
            // GetPackMetadata can add to m_packs during the loop.
            foreach (string packName in m_packs.Keys.Union(files.Select(Path.GetFileNameWithoutExtension), StringComparer.OrdinalIgnoreCase).ToList())
            {
                GetPackMetadata(packName).pendingMetadataStore = new PendingWavesMetadataStore(m_waveBrowser, PendingFile(packName));
            }
        }

        /// <summary>
        /// Checks out the pending files of the packs that have them, in the wave changelist.
        /// </summary>
        public bool LockPendingWaveList()
        {
            IAssetManager assetManager = RaveInstance.AssetManager;
            // Only pack files that already exist as assets and are not yet checked out are taken,
            // so a pack with no pending file yet is skipped.
            foreach (string file in m_packs.Keys.Select(PendingFile).Where(file => assetManager.ExistsAsAsset(file) && !assetManager.IsCheckedOut(file)))
            {
                // The first failed checkout returns false at once. Earlier checkouts stay in
                // m_lockedFiles for UndoLockPendingWaveList to revert.
                if (WaveChangeList.CheckoutAsset(file, false) == null)
                {
                    return false;
                }
                m_lockedFiles.Add(file);
            }
            return true;
        }

        public void UndoLockPendingWaveList()
        {
            foreach (string file in m_lockedFiles)
            {
                // A file the wave changelist no longer holds gives a null asset and is skipped.
                IAsset asset = WaveChangeList.GetAsset(file);
                if (asset != null)
                {
                    asset.Revert(true);
                }
            }
            // After the loop nothing is tracked as locked.
            m_lockedFiles.Clear();
        }

        public bool IsPendingWaveListCheckedOut()
        {
            // Returns true as soon as any known pack's pending file is checked out.
            return m_packs.Keys.Select(PendingFile).Any(file => RaveInstance.AssetManager.IsCheckedOut(file));
        }

        /// <summary>
        /// Merges the recorded changes of each pack into its pending waves and saves them; a new
        /// pending file is marked for add.
        /// </summary>
        public bool SerialisePendingWaveList()
        {
            IAssetManager assetManager = RaveInstance.AssetManager;
            // Only packs whose local store root has child elements are processed. Packs with no
            // recorded changes keep their files untouched.
            foreach (KeyValuePair<string, PackMetadata> pack in m_packs.Where(p => p.Value.localMetadataStore.Document.Root.HasElements))
            {
                string file = PendingFile(pack.Key);
                PendingWavesMetadataStore pending = pack.Value.pendingMetadataStore;
                // Combine merges the local changes into the pending store in memory, before any
                // file or asset work, and also takes the built store.
                pending.Combine(pack.Value.localMetadataStore, pack.Value.buildMetadataStore);
                try
                {
                    // A pending file that is not yet an asset is written now, in a newly made
                    // folder if needed, and marked for add. An existing one is checked out first
                    // if needed.
                    if (!assetManager.ExistsAsAsset(file))
                    {
                        Directory.CreateDirectory(PendingFolder);
                        pending.Document.Save(file);
                        WaveChangeList.MarkAssetForAdd(file);
                    }
                    else if (!assetManager.IsCheckedOut(file) && WaveChangeList.CheckoutAsset(file, false) == null)
                    {
                        // Returning here leaves the rest of the packs unserialised and leaves
                        // m_lockedFiles as it was.
                        return false;
                    }
                    // An added pack gets its entry in the pack list, a removed one loses it.
                    string operation = (string)pack.Value.localMetadataStore.Document.Root.Elements(Globals.PackElementName).Attributes(Globals.ElementOperationAttributeName).FirstOrDefault();
                    string packList = Path.Combine(BuiltFolder, PACK_LIST_FILE);
                    // The operation comes from the operation attribute of the first pack element.
                    // When there is none it is null, and the pack list is not touched.
                    if (operation == Globals.AddOperation || operation == Globals.RemoveOperation)
                    {
                        // The pack list must be checked out before it is rewritten, and a failed
                        // checkout ends the whole serialise with false.
                        if (!assetManager.IsCheckedOut(packList) && WaveChangeList.CheckoutAsset(packList, false) == null)
                        {
                            return false;
                        }
                        XDocument list = XDocument.Load(packList);
                        string packFile = Path.GetFileName(BuiltFile(pack.Key));
                        // Any existing entry for the pack is removed first, so an add never lists
                        // the pack twice and a remove drops every copy. The entry is the built
                        // file name, for example MUSIC_PACK_FILE.XML.
                        list.Root.Elements("PackFile").Where(entry => entry.Value == packFile).Remove();
                        if (operation == Globals.AddOperation)
                        {
                            list.Root.Add(new XElement("PackFile", packFile));
                        }
                        list.Save(packList);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during file or asset work is reported and ends the whole
                    // serialise with false.
                    ErrorManager.HandleError(ex, false);
                    return false;
                }
                // SaveXml writes the merged pending store, and a failure stops the loop with
                // false.
                if (!pending.SaveXml())
                {
                    return false;
                }
            }
            // Only a run over every pack clears m_lockedFiles, so UndoLockPendingWaveList no
            // longer reverts those checkouts.
            m_lockedFiles.Clear();
            return true;
        }

        public void ClearLocalStore()
        {
            foreach (PackMetadata pack in m_packs.Values)
            {
                // Each local store is swapped for a new, empty one, so the next Record calls start
                // from nothing.
                pack.localMetadataStore = new MetadataStore(m_waveBrowser);
            }
        }

        public void ShowPendingChanges(TreeView treeView, IActionLog log, string platform)
        {
            foreach (PackMetadata pack in m_packs.Values)
            {
                // The pending store of every known pack is applied to the same tree view for the
                // given platform.
                pack.pendingMetadataStore.ApplyToVisualTree(treeView, log, platform);
            }
        }

        public void ShowBuiltWaves(TreeView treeView, IActionLog log, string platform)
        {
            foreach (PackMetadata pack in m_packs.Values)
            {
                pack.buildMetadataStore.CreateVisualTree(treeView, log, platform);
            }
        }

        public void ShowBuiltWavesOfPack(string packName, TreeView treeView, IActionLog log, string platform)
        {
            GetPackMetadata(packName).buildMetadataStore.CreateVisualTree(treeView, log, platform);
        }

        /// <summary>
        /// Each Record method gives Record a callback that names the MetadataStore method to call.
        /// Record supplies the normalised path and the pack's pending and built stores.
        /// </summary>
        public void RecordAddPack(string path)
        {
            Record(path, (store, p, external) => store.RecordAddedPack(p, external));
        }

        public void RecordAddBankFolder(string path)
        {
            Record(path, (store, p, external) => store.RecordAddedBankFolder(p, external));
        }

        public void RecordAddBank(string path)
        {
            Record(path, (store, p, external) => store.RecordAddedBank(p, external));
        }

        public void RecordAddWaveFolder(string path)
        {
            Record(path, (store, p, external) => store.RecordAddedWaveFolder(p, external));
        }

        /// <summary>
        /// Records the added wave with its source size (bytes of 16-bit mono data) and sample
        /// rate, read from the wave file, which the builder needs.
        /// </summary>
        public void RecordAddWave(string path)
        {
            Record(path, (store, p, external) =>
            {
                store.RecordAddedWave(p, external);
                // Paths are relative to the platform wave root, so the file read is that root
                // followed by the path.
                var wave = new bwWaveFile(Configuration.PlatformWavePath + p, false);
                // The element just recorded is looked up by its path so that it can carry the two
                // attributes.
                XElement element = store.FindNodeFromPath(p);
                // NumSamples times two gives bytes at two per 16-bit sample, so 44100 samples give
                // a sourceSize of 88200.
                element.SetAttributeValue("sourceSize", wave.Data.NumSamples * 2);
                element.SetAttributeValue("sourceSampleRate", wave.Format.SampleRate);
            });
        }

        public void RecordAddTag(string path, string value)
        {
            // The callback captures the value and passes it along with the path.
            Record(path, (store, p, external) => store.RecordAddedTag(p, value, external));
        }

        public void RecordAddPreset(string path, string value)
        {
            Record(path, (store, p, external) => store.RecordAddedPreset(p, value, external));
        }

        public void RecordModifyWave(string path)
        {
            Record(path, (store, p, external) => store.RecordModifiedWave(p, external));
        }

        public void RecordModifyTag(string path, string value)
        {
            Record(path, (store, p, external) => store.RecordModifiedTag(p, value, external));
        }

        public void RecordDeletePack(string path)
        {
            Record(path, (store, p, external) => store.RecordRemovedPack(p, external));
        }

        public void RecordDeleteBankFolder(string path)
        {
            Record(path, (store, p, external) => store.RecordRemovedBankFolder(p, external));
        }

        public void RecordDeleteBank(string path)
        {
            Record(path, (store, p, external) => store.RecordRemovedBank(p, external));
        }

        public void RecordDeleteWave(string path)
        {
            Record(path, (store, p, external) => store.RecordRemovedWave(p, external));
        }

        public void RecordDeleteTag(string path)
        {
            Record(path, (store, p, external) => store.RecordRemovedTag(p, external));
        }

        /// <summary>
        /// Records into the local store of the path's pack (its first name), taking the elements
        /// above from the pending or built waves. Paths may come with either separator.
        /// </summary>
        private void Record(string path, Action<MetadataStore, string, MetadataStore[]> record)
        {
            // For example, /Music/Bank/Wave.wav becomes Music\Bank\Wave.wav with pack Music.
            // Trimming the outer separators makes the first part the pack name.
            path = path.Replace('/', '\\').Trim('\\');
            PackMetadata pack = GetPackMetadata(path.Split('\\')[0]);
            // The array handed to the callback holds the pending store first and the built store
            // second.
            record(pack.localMetadataStore, path, new MetadataStore[] { pack.pendingMetadataStore, pack.buildMetadataStore });
        }

        private string PendingFile(string packName)
        {
            // The name is upper-cased, so the file name does not depend on how the pack name was
            // typed: Music gives MUSIC.XML.
            return Path.Combine(PendingFolder, packName.ToUpper() + ".XML");
        }

        private string BuiltFile(string packName)
        {
            return Path.Combine(BuiltFolder, packName.ToUpper() + PACK_FILE_SUFFIX);
        }

        private static IChangeList WaveChangeList
        {
            get
            {
                // The changelist is created on first use and stored on RaveAssetManager, so every
                // PendingWaveList instance shares one wave changelist.
                if (RaveInstance.RaveAssetManager.WaveChangeList == null)
                {
                    RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Wave Changelist");
                }
                return RaveInstance.RaveAssetManager.WaveChangeList;
            }
        }

        private static bool GetLatest(string folder)
        {
            try
            {
                // Path.Combine turns the folder into folder\..., and that path is handed to the
                // asset manager to get the latest of the whole folder.
                return RaveInstance.AssetManager.GetLatest(Path.Combine(folder, "..."));
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
                return false;
            }
        }

        private static string LocalPath(string path)
        {
            // Paths starting with // are mapped to a local path through the asset manager, and any
            // other path is used as it stands.
            return path.StartsWith("//") ? RaveInstance.AssetManager.GetLocalPath(path) : path;
        }
    }
}

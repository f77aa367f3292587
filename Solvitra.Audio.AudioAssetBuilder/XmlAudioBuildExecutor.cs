/*
 * Runs one audio pack build for a platform. It first syncs and checks out the pack's pending-waves
 * and built-waves XML records and applies the pending changes to the built record. It then builds
 * the modified banks through the supplied pipeline processor and writes them to the build output's
 * SFX folder under the pack name. Pack add and remove operations also check out the shared pack
 * list and add or delete the pack's built-waves file, and deleted banks are marked for delete as
 * .awc files. All version-control work goes through one change list, which is reverted if bank
 * processing or writing throws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NLogger = NLog.Logger;

using rage;
using rage.ToolLib;
using rage.ToolLib.Logging;
using rage.ToolLib.Encryption;
using Solvitra.Audio.Pipeline;
using Solvitra.AssetManager.Interfaces;
using Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor;
using static Solvitra.Audio.Pipeline.BankBuilder;

namespace Solvitra.Audio.AudioAssetBuilder
{
    /// <summary>
    /// Holds no build state between calls; each ExecuteAudioBuild call recomputes every path from
    /// the project settings and the asset manager it was given.
    /// </summary>
    public class XmlAudioBuildExecutor : IAudioBuildExecutor
    {
        private NLogger logger = NLog.LogManager.GetCurrentClassLogger();

        private audProjectSettings projectSettings;
        private IAssetManager assetManager;

        /// <summary>
        /// The settings object is kept by reference, and ExecuteAudioBuild changes its current
        /// platform, so any other holder of the same settings sees that switch.
        /// </summary>
        public XmlAudioBuildExecutor(audProjectSettings projectSettings, IAssetManager assetManager)
        {
            this.projectSettings = projectSettings;
            this.assetManager = assetManager;
        }

        /// <summary>
        /// The platform is set first because every path below (BuildInfo, wave input, build output,
        /// encryption key) is read from the current platform. Failures before the bank build throw
        /// without reverting the change list.
        /// </summary>
        public override void ExecuteAudioBuild(string packName, string platform, IChangeList changeList, string syncToChangelist, IPipelineProcessor pipelineProcessor)
        {
            //Set platform
            projectSettings.SetCurrentPlatformByTag(platform);
            //Get latest files
            logger.Info("Getting latest BuiltWaves...");
            // GetLatest is given the depot-style BuildInfo path; only afterwards is it mapped to a
            // local path for file access.
            string builtWavesDir = Path.Combine(projectSettings.GetCurrentPlatform().BuildInfo, @"BuiltWaves\");
            assetManager.GetLatest(builtWavesDir, false);
            builtWavesDir = assetManager.GetLocalPath(builtWavesDir);
            // The built waves file name is the upper-cased pack name, while the pending waves file
            // (pendingWavesFilePath) keeps the pack name's case.
            string builtWavesFilePath = Path.Combine(builtWavesDir, String.Format("{0}_PACK_FILE.XML", packName.ToUpper()));
            
            logger.Info("Getting latest PendingWaves...");
            string pendingWavesDir = Path.Combine(projectSettings.GetCurrentPlatform().BuildInfo, @"PendingWaves\");
            assetManager.GetLatest(pendingWavesDir, false);
            pendingWavesDir = assetManager.GetLocalPath(pendingWavesDir);
            string pendingWavesFilePath = Path.Combine(pendingWavesDir, String.Format("{0}.XML", packName));

            // The pending record is read from the local file before it is checked out, so it
            // reflects the copy just synced.
            XmlPendingWavesFileInfo pendingWavesFileInfo = new XmlPendingWavesFileInfo(pendingWavesFilePath);

            IAsset pendingWavesAsset = changeList.CheckoutAsset(pendingWavesFilePath, true);
            if (pendingWavesAsset == null)
                throw new Exception("Failed to checkout pending waves file: " + pendingWavesFilePath);
            
            // With nothing pending, only a warning is logged; the pending file stays checked out
            // in the change list and no banks are touched.
            if (pendingWavesFileInfo.isEmpty())
            {
                logger.Warn("No pending waves to build.");
            }
            else
            {
                // The comparison is case-sensitive, so a pack requested as "Ambience" whose
                // pending file names "AMBIENCE" throws here.
                if (packName != pendingWavesFileInfo.getPackName())
                    throw new Exception("Pending wave doc invalid: " + pendingWavesFilePath + Environment.NewLine
                        + packName + " name expected but " + pendingWavesFileInfo.getPackName() + " found.");
                string builtWavesPackListPath = Path.Combine(builtWavesDir, "BuiltWaves_PACK_LIST.xml");
                XmlBuiltWavesFileInfo builtWavesFileInfo = null;
                // The pack operation selects one of three cases: add creates a fresh built record,
                // remove reads the old record and then marks its file for delete, and any other
                // value treats the pack as existing.
                if (pendingWavesFileInfo.GetPackOperation() == XmlPendingWavesFileInfo.Operation.add)
                    addPackFile(builtWavesFilePath, builtWavesPackListPath, changeList);
                else if (pendingWavesFileInfo.GetPackOperation() == XmlPendingWavesFileInfo.Operation.remove)
                {
                    // The record is read before its file is marked for delete, so its banks are removed.
                    builtWavesFileInfo = new XmlBuiltWavesFileInfo(builtWavesFilePath);
                    removePackFile(builtWavesFilePath, builtWavesPackListPath, changeList);
                }
                else {
                    // The exception is raised both when the built-waves file is not an asset and
                    // when it is already checked out.
                    if (assetManager.ExistsAsAsset(builtWavesFilePath,false) && ! assetManager.IsCheckedOut(builtWavesFilePath, false))
                        changeList.CheckoutAsset(builtWavesFilePath, true);
                    else
                        throw new Exception("Existing pack: " + packName + " does not have a corresponding built waves file: " + builtWavesFilePath);
                }
                

                // In the add and existing-pack cases the record is read here, after any new empty
                // BuiltWaves root has been written.
                if (builtWavesFileInfo == null)
                    builtWavesFileInfo = new XmlBuiltWavesFileInfo(builtWavesFilePath);

                // Each message returned by the update carries its own log level, so the update's
                // warnings and errors keep their severity in this logger.
                List<XmlBuiltWavesInfo.LogMessage> messages = builtWavesFileInfo.updateBuiltWaves(pendingWavesFileInfo.getPackElement());
                foreach (XmlBuiltWavesInfo.LogMessage message in messages)
                {
                    logger.Log(message.Level, message.Message);
                }
                // Saved now so the updated record is on disk before banks are built; it is saved
                // again after the bank nodes receive their new file paths.
                builtWavesFileInfo.save();

                // Save PendingWaves
                if (pendingWavesFileInfo.isEmpty())
                {
                    // The checkout is reverted before the delete mark, so the file is only marked
                    // for delete once it holds no edit in the change list.
                    pendingWavesAsset.Revert(true);
                    changeList.MarkAssetForDelete(pendingWavesFilePath);
                }
                else
                {   //If only some of the PendingWaves could be processed, save the file
                    pendingWavesFileInfo.Save();
                    logger.Warn("Not all pending elements could be processed");
                }

                //Remove banks in the DeletedBanks
                RemoveBanks(builtWavesFileInfo.getDeletedBanks().Keys.ToArray(), changeList);

                // Only banks the update reported as modified are built; deleted banks were already
                // handled above.
                List<BankBuildConfiguration> bankBuildList = GetBuildConfiguration( builtWavesFileInfo.getModifiedBanks().Values);

                // Get the latest files required for this build.
                if ( syncToChangelist == null )
                    syncToChangelist = "";
                // A null changelist becomes an empty string before this loop. If the first sync of
                // a bank's wave inputs throws, it is retried once with the second argument set to
                // true. A failure on that retry leaves the method before the revert handler is
                // reached.
                foreach (BankBuildConfiguration bankConfig in bankBuildList)
                {
                    try
                    {
                        assetManager.GetLatest(Path.Combine(projectSettings.GetWaveInputPath(), bankConfig.BankPath, "..."), false, syncToChangelist);
                    }
                    catch (Exception)
                    {
                        assetManager.GetLatest(Path.Combine(projectSettings.GetWaveInputPath(), bankConfig.BankPath, "..."), true, syncToChangelist);
                    }
                }
                // Process packages.
                List<Package> packageList;

                try
                {
                    // From here on, any exception reverts the whole change list, including the
                    // pending and built-waves checkouts, and is rethrown.
                    packageList = pipelineProcessor.Process(bankBuildList);

                    string newBankDir = Path.Combine(assetManager.GetLocalPath(projectSettings.GetBuildOutputPath()), @"SFX", packName);
                    if (!Directory.Exists(newBankDir))
                        Directory.CreateDirectory(newBankDir);

                    foreach (Package package in packageList)
                    {
                        // The last file of each package is taken as its bank. It is loaded and
                        // written under the pack's SFX folder, and FileMode.Create overwrites any
                        // earlier bank of the same name.
                        PackageFile bankFile = package.Files.Last();
                        bankFile.LoadObject();
                        string bankFilePath = Path.Combine(newBankDir, bankFile.FileName);
                        // An existing asset is checked out before it is overwritten; a file that
                        // is not yet an asset is marked for add after writing.
                        if ( assetManager.ExistsAsAsset(bankFilePath,false) && ! assetManager.IsCheckedOut(bankFilePath,false))
                                changeList.CheckoutAsset(bankFilePath, true);
                        using (FileStream bankFileStream = new FileStream(bankFilePath, FileMode.Create, FileAccess.Write))
                            bankFile.SaveObject(bankFileStream, false);
                        if (!assetManager.ExistsAsAsset(bankFilePath, false))
                            changeList.MarkAssetForAdd(bankFilePath);

                        //Update the BuiltWaves with the new information and file path
                        XmlBuiltBankNodeInfo modifiedBankNode = builtWavesFileInfo.getModifiedBanks()
                            .Where(modifiedBank => modifiedBank.Value.BankName == bankFile.ObjectName)
                            .Select(modifiedBank => modifiedBank.Value)
                            .Single();
                        // This updates the built-waves node for the bank with the package and the
                        // new bank path, which the second save at the end of the loop persists.
                        modifiedBankNode.updateBuiltBankNodeInfo(package, bankFilePath);

                        // Encrypt file
                        PackingTypes packingType = Enum<PackingTypes>.Parse(package.Properties["PackingType"], true);
                        // Only bank-loaded packing is encrypted, and only when the platform key gives an
                        // encrypter that reports IsEncrypting. Encryption runs after the plain
                        // bank has been written and recorded, and rewrites the file in place.
                        if (packingType == PackingTypes.BankLoaded)
                        {
                            IEncrypter encrypter = EncrypterFactory.Create(projectSettings.GetCurrentPlatform().EncryptionKey);
                            if (encrypter.IsEncrypting)
                                EncryptFile(bankFilePath, encrypter);
                        }
                    }
                    builtWavesFileInfo.save();

                }
                catch (Exception e)
                {
                    changeList.Revert(true, false);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Checks out the shared pack list, throwing if that fails. It then writes the pack's
        /// built-waves file as a bare BuiltWaves root, overwriting any existing copy after clearing
        /// its read-only flag, and marks it for add.
        /// </summary>
        private void addPackFile(string builtWavesFilePath, string builtWavesPackListPath, IChangeList changeList)
        {
            //If the pack list is not checked out already then verify it checked out
            if ( ! assetManager.IsCheckedOut(builtWavesPackListPath,false) )
            {
                if (changeList.CheckoutAsset(builtWavesPackListPath, true) == null)
                    throw new Exception("Failed to checkout built waves pack list: " + builtWavesPackListPath);
            }


            //Create the empty file
            if ( File.Exists(builtWavesFilePath) ) {
                //If the file exists already, make it writable.
                FileInfo fileInfo = new FileInfo(builtWavesFilePath);
                if (fileInfo.IsReadOnly) {
                    fileInfo.IsReadOnly = false;
                }
            }
            XDocument builtWavesDoc = new XDocument(new XElement("BuiltWaves"));
            builtWavesDoc.Save(builtWavesFilePath);
            changeList.MarkAssetForAdd(builtWavesFilePath);
        }

        /// <summary>
        /// Mirrors addPackFile for removal: the pack list must be checked out, and the pack's
        /// built-waves file is only marked for delete, not removed from disk here.
        /// </summary>
        private void removePackFile(string builtWavesFilePath, string builtWavesPackListPath, IChangeList changeList)
        {
            //If the pack list is not checked out already then verify it checked out
            if (!assetManager.IsCheckedOut(builtWavesPackListPath,false))
            {
                if (changeList.CheckoutAsset(builtWavesPackListPath, true) == null)
                    throw new Exception("Failed to checkout built waves pack list: " + builtWavesPackListPath);
            }

            changeList.MarkAssetForDelete(builtWavesFilePath);
        }

        /// <summary>
        /// Each relative path is placed under the local SFX output folder with ".awc" appended, so
        /// "Weather/Rain" becomes &lt;output&gt;/SFX/Weather/Rain.awc; an empty array does nothing.
        /// </summary>
        private void RemoveBanks(string[] relativeBankPaths, IChangeList changeList)
        {
            foreach (string relativeBankPath in relativeBankPaths)
            {
                string bankDir = Path.Combine(assetManager.GetLocalPath(projectSettings.GetBuildOutputPath()), @"SFX", relativeBankPath);

                string bankFile = bankDir + ".awc";
                changeList.MarkAssetForDelete(bankFile);
            }
        }

        /// <summary>
        /// Syncs and reads the wave slot settings once, then passes that one instance to every bank
        /// node, so all configurations use the same slot data. The returned list keeps the order of
        /// the input nodes.
        /// </summary>
        private List<BankBuildConfiguration> GetBuildConfiguration(IEnumerable<XmlBuiltBankNodeInfo> modifiedBankNodes)
        {
            List<BankBuildConfiguration> bankList = new List<BankBuildConfiguration>();

            // Get wave slot settings file.
            assetManager.GetLatest(projectSettings.GetWaveSlotSettings(), false);
            XmlWaveSlotSettingsInfo waveSlotSettings = new XmlWaveSlotSettingsInfo(this.assetManager.GetLocalPath(projectSettings.GetWaveSlotSettings()));


            //Get the BankBuildConfiguration for each BuiltBank node
            foreach (XmlBuiltBankNodeInfo bankNode in modifiedBankNodes)
            {
                bankList.Add(bankNode.getBankBuildConfiguration(assetManager, projectSettings, waveSlotSettings));
            }

            return bankList;
        }

        /// <summary>
        /// Reads the whole file into memory, encrypts the buffer, then recreates the file with the
        /// result. The plain bytes are therefore replaced in place, and the encrypted length may
        /// differ from the original.
        /// </summary>
        private void EncryptFile(string filePath, IEncrypter encrypter)
        {
            byte[] bankFileBuffer; // Byte array for the file length
            using (FileStream unencryptedStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                bankFileBuffer = new byte[unencryptedStream.Length];
                unencryptedStream.Read(bankFileBuffer, 0, (int)unencryptedStream.Length);
                unencryptedStream.Close();
            }
            bankFileBuffer = encrypter.Encrypt(bankFileBuffer, true);
            using (FileStream encryptedStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                encryptedStream.Write(bankFileBuffer, 0, bankFileBuffer.Length);
                encryptedStream.Close();
            }
        }
    }
}

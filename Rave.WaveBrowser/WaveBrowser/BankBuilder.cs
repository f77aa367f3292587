/*
 * Builds one bank into a single output file. WriteBank derives a build configuration from the
 * built-wave metadata merged with the bank's pending changes, then syncs the bank's source folder
 * through the asset manager. It runs the local pipeline and writes the last file of the resulting
 * package into the output folder. The constructor only stores the bank, folder and metadata that
 * WriteBank reads.
 */
using System.IO;
using System.Linq;
using Rave.WaveBrowser.Infrastructure.Nodes;
using System;
using Solvitra.AssetManager.Interfaces;
using Solvitra.Audio.AudioAssetBuilder;
using Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor;
using Solvitra.Audio.Pipeline;
using System.Xml.Linq;
using SWF = System.Windows.Forms;
using Rave.Instance;
using Rave.Utils;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// Class for converting a bank to .bnk.
    /// bankNode is the node to build a bank file from
    /// outputFolder is the folder to place the .bnk in
    /// </summary>
    public class BankBuilder
    {
        public string OutputFolder { get; private set; }
        public BankNode BankNode { get; private set; }
        public PackMetadata MetadataStore { get; private set; }

        /// <summary>
        /// Creates a .bnk file at a given output location
        /// </summary>
        public BankBuilder(BankNode bankNode, string outputFolder, PackMetadata packMetadata)
        {
            BankNode = bankNode;
            this.MetadataStore = packMetadata;
            OutputFolder = outputFolder;
        }
        
        /// <summary>
        /// The configuration is built first because its BankPath forms the sync path, the wave
        /// input path plus the bank path plus "...". If the normal sync throws, it is retried with
        /// force set to true; a failure there propagates to the caller.
        /// </summary>
        public void WriteBank(IAssetManager assetManager, rage.audProjectSettings projectSettings)
        {
            var pipeline = new LocalPipelineProcessor(new Solvitra.Audio.Pipeline.CacheClient());
            BankBuildConfiguration bankBuildConfiguration = GetBankBuildConfiguration(BankNode, MetadataStore);

            try
            {
                assetManager.GetLatest(Path.Combine(projectSettings.GetWaveInputPath(), bankBuildConfiguration.BankPath, "..."), false); //Get latest of the bank we want to build.
            }
            catch (Exception)
            {
                //Get latest with force
                assetManager.GetLatest(Path.Combine(projectSettings.GetWaveInputPath(), bankBuildConfiguration.BankPath, "..."), true);
            }

            Package package = pipeline.Process(bankBuildConfiguration);

            string outputFolder = OutputFolder;
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            // Only the package's last file is written; Last throws InvalidOperationException if
            // the package has no files.
            PackageFile packageFile = package.Files.Last();
            packageFile.LoadObject();
            string targetPath = Path.Combine(outputFolder, packageFile.FileName);
            // FileMode.Create overwrites any existing file with the same name.
            using (FileStream fs = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
            {
                packageFile.SaveObject(fs, false);
            }
        }

        /// <summary>
        /// Pending metadata found at the bank's tree path is merged into the built-wave info before
        /// lookup, so the configuration includes uncommitted changes. With no pending node, the
        /// built data is used as is. The bank is then looked up by its node text.
        /// </summary>
        private BankBuildConfiguration GetBankBuildConfiguration(BankNode bankNode, PackMetadata metadataStores)
        {
            string prebuildString = bankNode.GetTreePath();

            XmlBuiltWavesInfo builtWavesInfo = new XmlBuiltWavesInfo(metadataStores.buildMetadataStore.Document);
            XElement pendingNode = metadataStores.pendingMetadataStore.FindNodeFromPath(prebuildString);

            if (pendingNode != null)
            {
                builtWavesInfo.updateBuiltWaves(pendingNode);
            }

            XmlBuiltBankNodeInfo xmlBankNodeInfo = builtWavesInfo.GetBuiltBankInfo(bankNode.Text);
            return xmlBankNodeInfo.getBankBuildConfiguration(Rave.Instance.RaveInstance.AssetManager, Configuration.ProjectSettings, new XmlWaveSlotSettingsInfo(Configuration.WaveSlotFile));
        }
    }
}

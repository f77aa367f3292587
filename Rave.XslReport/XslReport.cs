/*
 * Runs a configured report: XML settings give a name, platform, file paths and an output kind, and
 * showing the report syncs the needed files, builds wave slot data for that platform and passes it
 * through an XSL stylesheet into a temporary file opened in a report window. Init must run first,
 * because DisplayResults and GetAudioConfigPath read only the fields it fills. GetName and
 * ToString both return the configured name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Rave.Controls.Forms.Popups;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using static Rave.Utils.Configuration;
using Rave.Instance;
using WaveSlotDataLib;
using Solvitra.AssetManager.Interfaces;


namespace Rave.XslReport
{
    /// <summary>
    /// Generator of reports from the source waves and built waves data
    /// </summary>
    public class XslReport : IRAVEReportPlugin
    {
        #region fields

        private string m_name;
        private string m_platform;
        private string m_builtWavesPackFilePath;
        private string m_schemaPath;
        private string m_audioConfigPath;
        /// <summary>
        /// Optional output kind that picks the temp file extension; every other field is required
        /// by Init.
        /// </summary>
        private string m_output;
        private string m_xslPath;
        #endregion
        #region IRavePlugin interface implementation
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            // construct the output path
            string OutPutPath = Path.GetTempPath();
            // Null becomes empty so an unset Output falls to the default. Matching is
            // case-insensitive, so "html" gives "output.html" in the temp folder. The file name is
            // fixed, so each run overwrites the last file of that kind.
            switch ((m_output ?? string.Empty).ToUpper())
            {
                case "HTML":
                    OutPutPath += "output.html";
                    break;

                case "XML":
                    OutPutPath += "output.xml";
                    break;

                default:
                    OutPutPath += "output.txt";
                    break;
            }

            var xslTrans = new XslCompiledTransform();

            // we want to be working on a project platform not the configured platform
            ProjectSettings.SetCurrentPlatformByTag(m_platform); 
            // Read after switching the current platform, so the byte order is that of m_platform;
            // it is handed to the generator.
            bool bBigEndian = ProjectSettings.IsBigEndian();
           
            IAssetManager assetManager = RaveInstance.AssetManager;

            // The schema, pack list and stylesheet are fetched before Load and the generator read
            // them from disk.
            assetManager.GetLatest(m_schemaPath,false);
            assetManager.GetLatest(m_builtWavesPackFilePath,false);
            assetManager.GetLatest(m_xslPath,false);
            xslTrans.Load(m_xslPath);

            // Builds the input XML from the schema, the built waves pack list and the audio config
            // file with the highest platform number.
            var slotGen = new WaveSlotDataGenerator(m_schemaPath, m_builtWavesPackFilePath, bBigEndian, GetAudioConfigPath(), null);

            XDocument inputDoc = slotGen.Run();

            using (var writer = new StreamWriter(OutPutPath))
            {
                // The generator's XDocument is streamed through a reader, with no XSLT arguments,
                // straight into the output file.
                xslTrans.Transform(inputDoc.CreateReader(), null, writer);

                var report = new frmReport(m_name + " Report");
                report.SetURL(OutPutPath);
                report.Show();
            }
        }

        private string GetAudioConfigPath()
        {
            IAssetManager assetManager = RaveInstance.AssetManager;
            // The configured asset path is mapped to a local file whose folder and name serve as
            // the search base.
            string localPath = assetManager.GetLocalPath(m_audioConfigPath);
            string folder = Path.GetDirectoryName(localPath);
            string PathPattern = Path.GetFileName(localPath);

            // The combined path with "..." appended is requested from the asset manager, covering
            // the numbered variants searched below.
            assetManager.GetLatest(Path.Combine(folder, PathPattern) + "...",false);

            int LargestPlatformNumber = 0;
            int PlatformNumber;
            string audioPath = localPath; // this is the fallback if there is no platform wildcard match
      

            // Each file whose name starts with the base name is checked. The text after the first
            // four extension characters must parse as an integer: ".dat12" gives 12, and ".dat"
            // gives nothing and is skipped. The largest number wins, and on a tie the first file
            // found is kept. A value of zero or below never replaces the unnumbered base path.
            foreach (string pathFile in Directory.GetFiles(folder, PathPattern + "*", SearchOption.TopDirectoryOnly))
            {
                string extension = Path.GetExtension(pathFile);
                string num = extension.Length > 4 ? extension.Substring(4) : string.Empty;

                if (!int.TryParse(num, out PlatformNumber))
                    continue;

                if (PlatformNumber > LargestPlatformNumber)
                {
                    LargestPlatformNumber = PlatformNumber;
                    audioPath = pathFile;
                }
                    
            }
            // Only happens when the mapped local path itself is empty.
            if (string.IsNullOrEmpty(audioPath))
            {
                throw new Exception("Failed to find audio config file");
            }
            return audioPath;
        }
       
        /// <summary>
        /// The name for the plugin
        /// </summary>
        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Initialisation method for the plugin
        /// </summary>
        public bool Init( XmlNode settings )
        {
            // Unknown elements are ignored, and a repeated element overwrites the earlier value.
            foreach (XmlNode node in settings.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Name":
                        m_name = node.InnerText;
                        break;
                    case "Platform":
                        m_platform = node.InnerText;
                        break;
                    case "Schema":
                        m_schemaPath = node.InnerText;
                        break;
                    case "BuiltWavesPackListFile":
                        m_builtWavesPackFilePath = node.InnerText;
                        break;
                    case "AudioConfigPath":
                        m_audioConfigPath = node.InnerText;
                        break;
                    case "XslPath":
                        m_xslPath = node.InnerText;
                        break;
                    case "Output":
                        m_output = node.InnerText;
                        break;
            
                }
            }
            
            // Output is left out, so a plugin without it is still valid and writes a text file.
            return (!string.IsNullOrEmpty(m_name) && 
                    !string.IsNullOrEmpty(m_platform) &&
                    !string.IsNullOrEmpty(m_builtWavesPackFilePath) &&
                    !string.IsNullOrEmpty(m_schemaPath) &&
                    !string.IsNullOrEmpty(m_audioConfigPath) &&
                    !string.IsNullOrEmpty(m_xslPath));
        }

        /// <summary>
        /// This is how the plugin will be presented in the menu
        /// </summary>
        public override string ToString()
        {
            // The menu shows the configured name.
            return GetName();
        }
        #endregion        
    }
}

/*
 * Reports cutscene wave files whose names break the channel naming convention, and shows them as
 * an HTML page in a dialog. Init reads the plugin settings, requires the built-waves depot path
 * and obtains the Perforce asset manager, so it must run before DisplayResults. The public
 * DisplayResults maps that depot path to a local file, loads it as XML and collects every Wave
 * element that fails the checks. It then writes those elements to a temp HTML file and opens it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;
using Rave.Controls.Forms.Popups;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Infrastructure.Enums;

namespace Solvitra.Rave.Reports.CutsceneWaves
{
    public class CutsceneWaves : IRAVEReportPlugin
    {
        private string name;
        private string cutsceneBuiltWavesDepotPath;
        private IAssetManager assetManager;
        /// <summary>
        /// Filled by the public DisplayResults and read by the private one; a fresh list is created
        /// on each run.
        /// </summary>
        private IList<XElement> invalidWaveElems;

        /// <summary>
        /// Matched against the uppercased name after ".WAV" is removed, e.g. "DOOR_LEFT.WAV" gives
        /// "DOOR_LEFT", which passes on "_LEFT", while "DOOR.WAV" fails.
        /// </summary>
        private static readonly string[] ValidSuffixes = new[]
            {
                "_LEFT", "_RIGHT", "_CENTRE", "_CENTER",
                ".L", ".R", ".C", ".LF", ".RF", ".LS", ".RS", ".MONO"
            };

        #region IRAVEPlugin Members
        public string GetName()
        {
            return name;
        }

        public bool Init(XmlNode settings)
        {
            // Unknown setting nodes are ignored, and a repeated node overwrites the earlier value.
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;

                    case "CutsceneBuiltWavesDepotPath":
                        cutsceneBuiltWavesDepotPath = node.InnerText;
                        break;
                }
            }

            // Only the depot path is required; with no Name setting, name stays null and the
            // report file becomes "_report.html".
            if (String.IsNullOrEmpty(cutsceneBuiltWavesDepotPath))
            {
                throw new Exception("Cutscene built waves depot path required");
            }

            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            if (null == assetManager)
            {
                throw new Exception("Failed to get instance of Perforce asset manager");
            }

            return true;
        }
        #endregion IRAVEPlugin Members

        #region IRAVEReportPlugin Members
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            // The depot file has to exist at the mapped local path, or the load below throws.
            string localCutsceneBuiltWavesPath = assetManager.GetLocalPath(cutsceneBuiltWavesDepotPath);
            XDocument cutsceneBuiltWavesDoc = XDocument.Load(localCutsceneBuiltWavesPath);
            invalidWaveElems = new List<XElement>();

            IEnumerable<XElement> waveElems = cutsceneBuiltWavesDoc.Descendants("Wave");
            foreach (XElement waveElem in waveElems)
            {
                // Every Wave element needs a name attribute; uppercasing makes both the extension
                // and suffix checks case-insensitive, so "door_left.wav" passes.
                String waveName = waveElem.Attribute("name").Value.ToUpper();
                if (!waveName.EndsWith(".WAV"))
                {
                    invalidWaveElems.Add(waveElem);
                    continue;
                }

                String waveNameWithoutExt = waveName.Substring(0, waveName.Length - ".WAV".Length);
                // Valid if the stem ends with any one listed suffix.
                if (!ValidSuffixes.Any(waveNameWithoutExt.EndsWith))
                {
                    invalidWaveElems.Add(waveElem);
                }
            }

            DisplayResults();
        }

        private void DisplayResults()
        {
            // FileMode.Create truncates, so each run overwrites the previous report for this
            // plugin name.
            String reportPath = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream reportFileStream = new FileStream(reportPath, FileMode.Create);
            StreamWriter reportWriter = new StreamWriter(reportFileStream);
            reportWriter.WriteLine("<html><head><title>Invalid Cutscene Waves</title></head><body>");

            reportWriter.WriteLine("<h2>Invalid Cutscene Waves</h2>");
            if (!invalidWaveElems.Any())
            {
                reportWriter.WriteLine("<p>None</p>");
            }
            else
            {
                reportWriter.WriteLine("<ul>");
                foreach (XElement waveElem in invalidWaveElems)
                {
                    String path = String.Empty;
                    XElement analyzeElem = waveElem;
                    // Builds the path by prepending the name of each ancestor up to the root, so
                    // each ancestor also needs a name attribute, e.g. "Cutscenes", "CS1", "X.WAV"
                    // gives "Cutscenes\CS1\X.WAV".
                    while (null != analyzeElem)
                    {
                        String archiveName = analyzeElem.Attribute("name").Value;
                        path = archiveName + (!String.IsNullOrEmpty(path) ? "\\" : String.Empty) + path;
                        analyzeElem = analyzeElem.Parent;
                    }

                    reportWriter.WriteLine("<li>" + path + "</li>");
                }
                reportWriter.WriteLine("</ul>");
            }

            reportWriter.WriteLine("</body></html>");
            // Closing the writer flushes the HTML to disk before the dialog loads the file.
            reportWriter.Close();
            reportFileStream.Close();

            frmReport reportDialog = new frmReport(name + " Report");
            reportDialog.SetURL(reportPath);
            // Show is non-blocking, so this method returns while the report stays open.
            reportDialog.Show();
        }

        #endregion IRAVEReportPlugin Members
    }
}

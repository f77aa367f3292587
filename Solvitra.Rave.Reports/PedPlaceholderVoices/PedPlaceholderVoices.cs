/*
 * Builds an HTML report that sorts the peds in a ped game-data XML file into three lists by voice
 * group, then shows the report in a window. Init must run first: it reads the report name and the
 * depot path of the game-data file from the settings, and it obtains the asset manager.
 * DisplayResults then calls LoadPedGameData, which rebuilds the three lists on every call, and
 * afterwards writes and opens the HTML file. The three lists are shared fields, filled by the load
 * step and sorted in place by the write step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Controls.Forms.Popups;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using System.Xml.Linq;

namespace Solvitra.Rave.Reports.PedPlaceholderVoices
{
    public class PedPlaceholderVoices : IRAVEReportPlugin
    {
        /// <summary>
        /// Matching compares these names for exact equality with the upper-cased PedVoiceGroup
        /// text, so they must stay upper case. For example, "male_gang_pvg" in the data becomes
        /// "MALE_GANG_PVG" and matches here.
        /// </summary>
        private static readonly string[] PlaceholderVoices = new string[] { "COP_PVG", "FEMALE_PVG", "MALE_BRAVE_PVG", "MALE_COWARDLY_PVG", "MALE_GANG_PVG" };
        private static readonly string[] SilentVoices = new string[] { "SILENT_PVG" };
        private static readonly string[] OtherSilentVoices = new string[] { "SILENT_CUTSCENE_PVG", "SILENT_MP_PVG" };

        private string name;
        private IAssetManager assetManager;
        private string pedGameDataDepotPath;
        /// <summary>
        /// Each list is created as a List&lt;string&gt; in LoadPedGameData, and DisplayResults
        /// relies on that when it casts the list in order to sort it.
        /// </summary>
        private IList<string> pedsWithPlaceholderVoices;
        private IList<string> silentPeds;
        private IList<string> otherSilentPeds;

        #region IRAVEPlugin methods

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Child elements with other names are ignored, and a repeated element overwrites the
        /// earlier value. Throws if the name or the path is missing or empty.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            foreach (XmlNode child in settings.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Name":
                        name = child.InnerText;
                        break;
                    case "PedGameDataDepotPath":
                        pedGameDataDepotPath = child.InnerText;
                        break;
                }
            }

            // The asset manager is created before validation, so it exists even when the settings
            // check then throws.
            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);

            if (String.IsNullOrEmpty(name))
            {
                throw new Exception("Report name required");
            }

            if (String.IsNullOrEmpty(pedGameDataDepotPath))
            {
                throw new Exception("Ped game data depot path required");
            }

            return true;
        }

        #endregion

        #region IRAVEReportPlugin methods

        /// <summary>
        /// Reloads the game data on each call, so every report reflects the local file as it is
        /// when the report is requested.
        /// </summary>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            LoadPedGameData();
            DisplayResults();
        }

        #endregion

        private void LoadPedGameData()
        {
            pedsWithPlaceholderVoices = new List<string>();
            silentPeds = new List<string>();
            otherSilentPeds = new List<string>();

            // Maps the depot path to a local path. An empty result stops the report before any
            // file is read.
            string localFilePath = assetManager.GetLocalPath(pedGameDataDepotPath);
            if (String.IsNullOrEmpty(localFilePath))
            {
                throw new Exception("Failed to get local path for game file: " + pedGameDataDepotPath);
            }
            XDocument document = XDocument.Load(localFilePath);
            // Expects a root element CPedModelInfo__InitDataList that holds an InitDatas element
            // with Item children.
            XElement cPedModelInfo__InitDataListElement = document.Element("CPedModelInfo__InitDataList");
            XElement initDatasElement = cPedModelInfo__InitDataListElement.Element("InitDatas");
            IEnumerable<XElement> itemElements = initDatasElement.Elements("Item");

            // Load all models with item of interest
            foreach (XElement itemElement in itemElements)
            {
                // Items without a PedVoiceGroup are skipped before Name is read, so such items
                // need no Name element.
                var pvgElement = itemElement.Element("PedVoiceGroup");
                if (null == pvgElement)
                {
                    continue;
                }

                string pvgName = pvgElement.Value.ToUpper();

                XElement nameElement = itemElement.Element("Name");
                if (null == nameElement)
                {
                    // An item that has a voice group but no Name aborts the whole load, and no
                    // report is written.
                    throw new Exception("Ped name element not found in game data");
                }
                string pedName = nameElement.Value;

                // The groups are tested in order: placeholder, then silent, then other silent.
                // Items that match none of them appear nowhere in the report, and a name that
                // occurs twice in the data is listed twice.
                if (PlaceholderVoices.Any(voice => voice.Equals(pvgName)))
                {
                    pedsWithPlaceholderVoices.Add(pedName);
                }
                else if (SilentVoices.Any(voice => voice.Equals(pvgName)))
                {
                    silentPeds.Add(pedName);
                }
                else if (OtherSilentVoices.Any(voice => voice.Equals(pvgName)))
                {
                    otherSilentPeds.Add(pedName);
                }
            }
        }

        private void DisplayResults()
        {
            // The file goes to the temp directory and is named after the report. FileMode.Create
            // overwrites an earlier report with the same name.
            string outFilePath = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream fileStream = new FileStream(outFilePath, FileMode.Create);
            StreamWriter writer = new StreamWriter(fileStream);

            writer.WriteLine("<html><head><title>Ped Placeholder Voice Report</title></head><body>");

            writer.WriteLine("<h3>Peds with Placeholder Voices</h3>");
            writer.Write("<p><b>Peds matching PVGs: ");
            writer.WriteLine(String.Join(", ", PlaceholderVoices));
            writer.WriteLine("</b></p>");
            ((List<string>)pedsWithPlaceholderVoices).Sort();
            // An empty group prints "None" in place of the count and the list.
            if(!pedsWithPlaceholderVoices.Any())
            { 
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + pedsWithPlaceholderVoices.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (var item in pedsWithPlaceholderVoices)
                {
                    string pedName = item;
                    writer.WriteLine("<li>" + pedName + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Same section layout as above, for the silent group.
            writer.WriteLine("<h3>Peds with Silent Voices</h3>");
            writer.Write("<p><b>Peds matching PVGs: ");
            writer.WriteLine(String.Join(", ", SilentVoices));
            writer.WriteLine("</b></p>");
            ((List<string>)silentPeds).Sort();
            if (!silentPeds.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + silentPeds.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (var item in silentPeds)
                {
                    string pedName = item;
                    writer.WriteLine("<li>" + pedName + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Same section layout again, for the other silent group.
            writer.WriteLine("<h3>Peds with Other Silent Voices</h3>");
            writer.Write("<p><b>Peds matching PVGs: ");
            writer.WriteLine(String.Join(", ", OtherSilentVoices));
            writer.WriteLine("</b></p>");
            ((List<string>)otherSilentPeds).Sort();
            if (!otherSilentPeds.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + otherSilentPeds.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (var item in otherSilentPeds)
                {
                    string pedName = item;
                    writer.WriteLine("<li>" + pedName + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            writer.WriteLine("</body></html>");

            // Closing the writer flushes its buffered text, so the file is complete before the
            // form loads it from outFilePath.
            writer.Close();
            fileStream.Close();

            // The window title is the report name followed by " Report". Show opens the window
            // without blocking the caller.
            frmReport reportForm = new frmReport(name + " Report");
            reportForm.SetURL(outFilePath);
            reportForm.Show();
        }
    }
}

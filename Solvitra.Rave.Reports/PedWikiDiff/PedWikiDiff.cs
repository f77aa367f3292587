/*
 * Compares ped names scraped from a web page against ped names read from a game data XML file, and
 * shows the differences as an HTML report. Init reads the settings and gets a Perforce asset
 * manager. DisplayResults then fills the wiki set, syncs and parses the game file into the game
 * set, and writes and opens the report. Both sets hold lowercased names, so the comparison ignores
 * case. Init must run first, because it creates the sets and the asset manager that the loaders
 * use.
 */
using HtmlAgilityPack;
using Rave.Controls.Forms.Popups;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Solvitra.Rave.Reports.PedWikiDiff
{
    public class PedWikiDiff : IRAVEReportPlugin
    {
        private string name;
        private string pedWikiUri;
        private string pedGameDataDepotPath;

        /// <summary>
        /// Both sets are created in Init and never cleared, so a second DisplayResults call adds to
        /// the names from the first; duplicate names collapse into one entry.
        /// </summary>
        private HashSet<string> pedsInWiki;
        private HashSet<string> pedsInGame;
        
        // This is a list of catagories of peds that might show up in the Game data
        // These are the exceptions to the rule
        private readonly List<string> ignoreList = new List<string>() { "a_c", "cs", "ig", "z_z" };

        private IAssetManager assetManager;

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Only child elements named Name, PedWikiUri and PedGameDataDepotPath are read, and a
        /// repeated element overwrites the earlier value. Name and the depot path are required, but
        /// PedWikiUri is not checked here. The method either returns true or throws.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            pedsInWiki = new HashSet<string>();
            pedsInGame = new HashSet<string>();

            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;

                    case "PedWikiUri":
                        pedWikiUri = node.InnerText;
                        break;

                    case "PedGameDataDepotPath":
                        pedGameDataDepotPath = node.InnerText;
                        break;
                }
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new Exception("Report name required");
            }

            if (String.IsNullOrEmpty(pedGameDataDepotPath))
            {
                throw new Exception("Ped game data path required");
            }

            assetManager = AssetManagerFactory.GetInstance(Solvitra.AssetManager.Infrastructure.Enums.AssetManagerType.Perforce);
            if (null == assetManager)
            {
                throw new Exception("Failed to get instance of Perforce asset manager");
            }

            return true;
        }

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            // Both loaders fill the sets before the private DisplayResults overload reads them to
            // build the report.
            LoadPedWikiData();
            LoadPedGameData();

            DisplayResults();
        }

        private void LoadPedWikiData()
        {
            HtmlWeb web = new HtmlWeb();
            HtmlDocument wikiDocument = web.Load(pedWikiUri);
            // The query matches p elements whose class attribute is exactly "name". SelectNodes
            // returns null when nothing matches, which leaves the wiki set empty. InnerText is
            // added without trimming, only lowercased.
            HtmlNodeCollection pedNames = wikiDocument.DocumentNode.SelectNodes("//p[@class=\"name\"]");
            if (pedNames == null)
            {
                return;
            }
            foreach (HtmlNode pedName in pedNames)
            {
                string name = pedName.InnerText;
                if (!String.IsNullOrEmpty(name))
                {
                    pedsInWiki.Add(name.ToLower());
                }
            }
        }

        private void LoadPedGameData()
        {
            // The depot file is synced before it is read. A failed sync, or an empty local path,
            // throws instead of producing a report.
            if (!assetManager.GetLatestForceErrors(pedGameDataDepotPath))
            {
                throw new Exception("Failed to get latest ped game data: " + pedGameDataDepotPath);
            }

            string localPath = assetManager.GetLocalPath(pedGameDataDepotPath);
            if (String.IsNullOrEmpty(localPath))
            {
                throw new Exception("Failed to get local path for game file: " + pedGameDataDepotPath);
            }

            XDocument pedData = XDocument.Load(localPath);
            // The file must have the root CPedModelInfo__InitDataList, then InitDatas, then Item
            // elements, each with Pedtype and Name children. If one of these is missing, Element
            // returns null and the next access throws.
            XElement cPedModelInfo__InitDataList = pedData.Element("CPedModelInfo__InitDataList");
            XElement initDatas = cPedModelInfo__InitDataList.Element("InitDatas");
            IEnumerable<XElement> items = initDatas.Elements("Item");
            foreach (XElement item in items)
            {
                XElement pedType = item.Element("Pedtype");
                if (pedType.Value.ToLower().Equals("animal"))
                {
                    // Skip all peds of type animal
                    continue;
                }

                XElement nameElem = item.Element("Name");
                // The prefix test runs on the lowercased name. For example, "CS_Foo" becomes
                // "cs_foo", which starts with "cs", so it is skipped.
                string name = nameElem.Value.ToLower();

                // Skip all the peds in our ignore list
                if (ignoreList.Any(name.StartsWith))
                {
                    continue;
                }

                pedsInGame.Add(nameElem.Value.ToLower());
            }
        }

        private void DisplayResults()
        {
            // Sorting makes both report lists alphabetical, and the Where filters below keep that
            // order because they preserve the order of their source list.
            List<string> pedsInWikiList = pedsInWiki.ToList();
            pedsInWikiList.Sort();

            List<string> pedsInGameList = pedsInGame.ToList();
            pedsInGameList.Sort();

            // The file goes to the temp directory and is named after the report. For example, a
            // name of "PedDiff" gives "PedDiff_report.html". FileMode.Create overwrites the file
            // from any earlier run.
            string filePath = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream fileStream = new FileStream(filePath, FileMode.Create);
            StreamWriter writer = new StreamWriter(fileStream);
            writer.WriteLine("<html><head><title>Ped in Wiki / Game Diff</title></head><body>");
            writer.WriteLine("<h2>Totals</h2>");
            writer.WriteLine("<ul>");
            writer.WriteLine("<li>Peds in Wiki: " + pedsInWikiList.Count + "</li>");
            writer.WriteLine("<li>Peds in Game: " + pedsInGameList.Count + "</li>");
            writer.WriteLine("</ul>");

            writer.WriteLine("<h2>Peds in Game but not in Wiki</h2>");            
            // Each game name is checked with List.Contains, a linear scan of the wiki list.
            List<string> pedsInGameNotInWiki = pedsInGameList.Where(pedName => !pedsInWikiList.Contains(pedName)).ToList();
            if (pedsInGameNotInWiki.Any())
            {
                writer.WriteLine("<p>Count: " + pedsInGameNotInWiki.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (string ped in pedsInGameNotInWiki)
                {                    
                    string pedName = ped;
                    writer.WriteLine("<li>" + pedName + "</li>");
                }
                writer.WriteLine("</ul>");
            }
            else
            {
                writer.WriteLine("<p>None</p>");
            }

            writer.WriteLine("<h2>Peds in Wiki but not in Game</h2>");
            // This mirrors the game-side difference with the two lists swapped.
            List<string> pedsInWikiNotInGame = pedsInWikiList.Where(pedName => !pedsInGameList.Contains(pedName)).ToList();
            if (pedsInWikiNotInGame.Any())
            {
                writer.WriteLine("<p>Count: " + pedsInWikiNotInGame.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (string ped in pedsInWikiNotInGame)
                {
                    string pedName = ped;
                    writer.WriteLine("<li>" + pedName + "</li>");
                }
                writer.WriteLine("</ul>");
            }
            else
            {
                writer.WriteLine("<p>None</p>");
            }

            writer.WriteLine("<h2>Ignore List</h2>");
            // This section restates the filters that LoadPedGameData applies. Wiki names are not
            // filtered by type or prefix.
            writer.WriteLine("<p>Ignoring all peds of type 'animal' and peds with name starting with:");
            writer.WriteLine("<ul>");
            foreach (string prefix in ignoreList)
            {
                writer.WriteLine("<li>" + prefix + "</li>");
            }
            writer.WriteLine("</ul></p>");

            writer.WriteLine("</body></html>");

            // The writer is closed before frmReport loads the file, so all buffered output is on
            // disk when the report opens.
            writer.Close();
            fileStream.Close();

            // The report form is given the path of the temp file just written.
            frmReport report = new frmReport(name + " Report");
            report.SetURL(filePath);
            report.Show();
        }
    }
}

/*
 * Cross-checks DialogStar dialogue scripts against built-wave metadata and shows the findings as
 * an HTML report in a popup. Init reads the depot paths from settings and obtains a Perforce asset
 * manager. The public DisplayResults maps those paths to local ones, syncs them, then builds a
 * character map and a wave index in LoadData. The private DisplayResults walks every .dstar file
 * against those two indexes. Init must therefore run first, and the private report step depends on
 * the fields that LoadData fills.
 */
namespace Solvitra.Rave.Reports.DialogueIssues
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using Solvitra.AssetManager.Interfaces;
    using Solvitra.AssetManager.Main;
    using Solvitra.AssetManager.Infrastructure.Enums;

    using global::Rave.Plugins.Infrastructure.Interfaces;
    using global::Rave.WaveBrowser.Infrastructure.Interfaces;
    using global::Rave.ObjectBrowser.Infrastructure.Interfaces;
    using global::Rave.Controls.Forms.Popups;

    ///<summary>
    ///Report plugin used to check various dialogue issues: incorrect voice tags
    ///on waves, lines in DialogStar without built waves, and speech waves in
    ///built waves that no DialogStar line uses.
    ///</summary>
    public class DialogueIssues :
        IRAVEReportPlugin
    {
        /// <summary>
        /// Set by Init; used later for both path mapping and syncing, so DisplayResults fails if
        /// Init has not succeeded.
        /// </summary>
        private IAssetManager assetManager;

        private string name;
        private string dstarConfigPath;
        private string dstarRootPath;
        private string builtWavesPath;

        /// <summary>
        /// Local counterparts of the depot paths, filled on each DisplayResults call before any
        /// file is read.
        /// </summary>
        private string dstarLocalConfigPath;
        private string dstarLocalRootPath;
        private string builtLocalWavesPath;

        /// <summary>
        /// Character guid to name, both upper-cased, built by LoadData from the config's Character
        /// elements.
        /// </summary>
        private Dictionary<string, string> characterNames;
        /// <summary>
        /// Wave index keyed by the upper-cased wave name without extension, e.g. "line_01.wav"
        /// becomes "LINE_01".
        /// </summary>
        private Dictionary<string, XElement> waveElems;

        #region IRAVEReportPlugin

        public string GetName()
        {
            return this.name;
        }

        /// <summary>
        /// Unknown child nodes are ignored, and a repeated node overwrites the earlier value. A
        /// missing setting throws rather than returning false.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                case "Name":
                    this.name = node.InnerText;
                    break;
                case "DstarConfigPath":
                    this.dstarConfigPath = node.InnerText;
                    break;
                case "DstarRootPath":
                    this.dstarRootPath = node.InnerText;
                    break;
                case "BuiltWavesPath":
                    this.builtWavesPath = node.InnerText;
                    break;
                }
            }

            if (String.IsNullOrEmpty(this.name))
                throw new Exception("Report name required");
            if (String.IsNullOrEmpty(this.dstarConfigPath))
                throw new Exception("DStar config path required");
            if (String.IsNullOrEmpty(this.dstarRootPath))
                throw new Exception("DStar root path required");
            if (String.IsNullOrEmpty(this.builtWavesPath))
                throw new Exception("Built waves path required");

            this.assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            if (null == this.assetManager)
                throw new Exception("Failed to get instance of Perforce asset manager");

            return true;
        }

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            // Mapping must happen before LoadData, which reads only the local copies.
            this.dstarLocalConfigPath = this.assetManager.GetLocalPath(this.dstarConfigPath);
            this.dstarLocalRootPath = this.assetManager.GetLocalPath(this.dstarRootPath);
            this.builtLocalWavesPath = this.assetManager.GetLocalPath(this.builtWavesPath);

            // Data is synced before loading. LoadData either returns true or throws, so its own
            // exceptions surface here rather than this message.
            if (!GetLatestData())
                throw new Exception("Failed to get latest data");
            if (!LoadData())
                throw new Exception("Failed to load required data");

            DisplayResults();
        }

        #endregion // IRAVEReportPlugin

        #region Private Methods

        private bool GetLatestData()
        {
            // The && short-circuits, so a failed sync of an earlier path skips the later ones.
            return (this.assetManager.GetLatest(this.dstarConfigPath, true) &&
                    this.assetManager.GetLatest(this.dstarRootPath, true) &&
                    this.assetManager.GetLatest(this.builtWavesPath, true));
        }

        private bool LoadData()
        {
            // Rebuilt on every run. A Character element without a guid or name attribute throws,
            // and a repeated guid keeps the last name.
            this.characterNames = new Dictionary<string, string>();
            XDocument dstarConfig = XDocument.Load(this.dstarLocalConfigPath);
            foreach (XElement characterElem in dstarConfig.Descendants("Character"))
            {
                string guid = characterElem.Attribute("guid").Value.ToUpper();
                string name = characterElem.Attribute("name").Value.ToUpper();
                this.characterNames[guid] = name;
            }

            // All SS_ files are gathered under one BuiltWaves root, so a single Descendants pass
            // indexes them and GetPath can walk up into each file's own hierarchy.
            XDocument allBuiltWaves = new XDocument();
            XElement builtWavesElem = new XElement("BuiltWaves");
            allBuiltWaves.Add(builtWavesElem);

            foreach (String filename in Directory.GetFiles(this.builtLocalWavesPath, "*.xml", SearchOption.AllDirectories))
            {
                String leaf = Path.GetFileName(filename);
                // The prefix test is case-insensitive: "ss_peds.xml" is loaded, while
                // "sfx_amb.xml" is skipped.
                if (null == leaf || !leaf.ToUpper().StartsWith("SS_"))
                    continue;
                XDocument builtWaveFile = XDocument.Load(filename);
                builtWavesElem.Add(builtWaveFile.Root);
            }

            this.waveElems = new Dictionary<string, XElement>();
            foreach (XElement waveElem in allBuiltWaves.Descendants("Wave"))
            {
                string fullName = waveElem.Attribute("name").Value.ToUpper();
                // Directory and extension are dropped, so "DIR\LINE_01.WAV" and "LINE_01.WAV"
                // collide. A collision, even across different files, throws and aborts the report.
                string waveName = Path.GetFileNameWithoutExtension(fullName);
                if (this.waveElems.ContainsKey(waveName))
                    throw new Exception("Duplicate wave name detected: " + waveName);
                this.waveElems[waveName] = waveElem;
            }

            return true;
        }

        private void DisplayResults()
        {
            // Written to the temp folder and overwritten on each run, since FileMode.Create
            // truncates it.
            string reportPath = Path.Combine(Path.GetTempPath(), this.name + "_report.html");

            FileStream fs = new FileStream(reportPath, FileMode.Create);
            StreamWriter writer = new StreamWriter(fs);
            writer.WriteLine("<html><head><title>Dialogue Issues</title></head><body>");

            List<string> voiceNameProblems = new List<string>();
            List<XElement> missingWaves = new List<XElement>();
            // Starts as every indexed wave except keys containing ".PROCESSED" (e.g. "X.PROCESSED"
            // from "x.processed.wav"). Waves are removed as lines match them, so whatever remains
            // is unused.
            Dictionary<string, XElement> unusedWaves =
                this.waveElems.
                Where(waveElem => !waveElem.Key.Contains(".PROCESSED")).
                ToDictionary(waveElem => waveElem.Key, waveElem => waveElem.Value);

            foreach (string filename in Directory.GetFiles(this.dstarLocalRootPath, "*.dstar", SearchOption.AllDirectories))
            {
                XDocument dstarFile = XDocument.Load(filename);
                foreach (XElement lineElem in dstarFile.Descendants("Line"))
                {
                    // A Conversation with no cutscene attribute also counts as a cutscene, so its
                    // lines are skipped too.
                    if (DialogueIssues.IsCutsceneConversation(lineElem))
                        continue;
                    string guid = lineElem.Attribute("guid").Value.ToUpper();
                    // Throws KeyNotFoundException if the line's guid is not in the config.
                    string expectedVoiceName = this.characterNames[guid];
                    string filenameValue = lineElem.Attribute("filename").Value.ToUpper();
                    // Non-random conversations expect a single take, so "hello" is looked up as
                    // "HELLO_01". Random ones (or those lacking the attribute) use the filename as
                    // is.
                    if (!DialogueIssues.IsConversationRandom(lineElem))
                        filenameValue += "_01";
                    if (!this.waveElems.ContainsKey(filenameValue))
                    {
                        // Lines whose filename starts with SFX_ are not reported as missing; like
                        // every unmatched line, they also skip the voice check.
                        if (!filenameValue.StartsWith("SFX_"))
                        {
                            missingWaves.Add(lineElem);
                        }
                        continue;
                    }
                    XElement waveElem = this.waveElems[filenameValue];
                    // Remove does nothing when the key was already removed by another line or
                    // excluded as processed.
                    unusedWaves.Remove(filenameValue);
                    // Throws if neither the wave's siblings nor its ancestors hold a VOICE tag.
                    XElement voiceTagElem = GetVoiceTagElem(waveElem);
                    string actualVoiceName = voiceTagElem.Attribute("value").Value.ToUpper();
                    // Both names are upper-cased, so the comparison ignores case.
                    if (actualVoiceName == expectedVoiceName)
                        continue;
                    string problem = String.Format("Wave voice name '{0}' doesn't match DStar character {1}: {2}",
                                                   actualVoiceName,
                                                   expectedVoiceName,
                                                   GetPath(waveElem));
                    voiceNameProblems.Add(problem);
                }
            }

            // Each section heading carries its count, and an empty section shows "None".
            writer.WriteLine("<h2>Wave Voice Name Inconsistencies ({0})</h2>", voiceNameProblems.Count);
            if (!voiceNameProblems.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<ul>");
                foreach (string vnProb in voiceNameProblems)
                    writer.WriteLine("<li>" + vnProb + "</li>");
                writer.WriteLine("</ul>");
            }

            writer.WriteLine("<h2>Lines in DialogStar but not in Built Waves ({0})</h2>", missingWaves.Count);
            if (!missingWaves.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<ul>");
                foreach (XElement mwElem in missingWaves)
                    writer.WriteLine("<li>" + GetLineInfo(mwElem) + "</li>");
                writer.WriteLine("</ul>");
            }

            writer.WriteLine("<h2>Speech Waves in Built Waves but not in DialogStar ({0})</h2>", unusedWaves.Count);
            if (!unusedWaves.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<ul>");
                foreach (XElement uwElem in unusedWaves.Values)
                    writer.WriteLine("<li>" + GetPath(uwElem) + "</li>");
                writer.WriteLine("</ul>");
            }

            writer.WriteLine("</body></html>");
            // Closed before the popup loads the file from reportPath.
            writer.Close();
            fs.Close();

            frmReport report = new frmReport(this.name + " Report");
            report.SetURL(reportPath);
            report.Show();
        }

        /// <summary>
        /// Uses the nearest Conversation ancestor and throws if there is none. A missing random
        /// attribute means random, and "true" matches in any case.
        /// </summary>
        private static bool IsConversationRandom(XElement lineElem)
        {
            XElement convElem = lineElem.Ancestors("Conversation").First();
            XAttribute ranAttr = convElem.Attribute("random");
            return ((null == ranAttr) || (ranAttr.Value.ToUpper() == "TRUE"));
        }

        /// <summary>
        /// Same lookup as IsConversationRandom, and a missing attribute likewise yields true.
        /// </summary>
        private static bool IsCutsceneConversation(XElement lineElem)
        {
            XElement convElem = lineElem.Ancestors("Conversation").First();
            XAttribute cutsceneAttr = convElem.Attribute("cutscene");
            return ((null == cutsceneAttr) || (cutsceneAttr.Value.ToUpper() == "TRUE"));
        }

        /// <summary>
        /// Builds pack\character\filename - "text". For example, root "P", guid of BOB, filename
        /// "hi" and dialogue "Hello" give P\BOB\hi - "Hello". The filename keeps its original case
        /// and has no "_01" suffix.
        /// </summary>
        private string GetLineInfo(XElement lineElem)
        {
            string text = lineElem.Attribute("dialogue").Value;
            string charGuid = lineElem.Attribute("guid").Value.ToUpper();
            string charName = this.characterNames[charGuid];
            string filenameValue = lineElem.Attribute("filename").Value;
            XElement convElem = lineElem.Ancestors("Conversation").First();
            string packPath = convElem.Attribute("root").Value;
            return String.Format("{0}\\{1}\\{2} - \"{3}\"",
                                 packPath,
                                 charName,
                                 filenameValue,
                                 text);
        }

        private static XElement GetVoiceTagElem(XElement waveElem)
        {
            // The VOICE tag is looked for first among the wave's siblings, the children of its
            // parent. Only if none is found are Tag ancestors searched, nearest first, and First
            // throws when that also fails.
            XElement soundRefElem = waveElem.Parent;
            return
                soundRefElem.Elements("Tag").
                FirstOrDefault(e => e.Attribute("name").Value.ToUpper() == "VOICE") ??
                waveElem.Ancestors("Tag").
                First(e => e.Attribute("name").Value.ToUpper() == "VOICE");
        }

        /// <summary>
        /// Recurses upward, stopping at a Pack element or at one with no parent, so the result
        /// starts at the pack. Pack "P" &gt; Bank "B" &gt; Wave "W.WAV" gives P\B\W.WAV. Every
        /// element on the way needs a name attribute.
        /// </summary>
        private static string GetPath(XElement elem)
        {
            string name = elem.Attribute("name").Value;
            if (null == elem.Parent || elem.Name == "Pack")
                return name;
            return Path.Combine(GetPath(elem.Parent), name);
        }

        #endregion // Private Methods
    }
}

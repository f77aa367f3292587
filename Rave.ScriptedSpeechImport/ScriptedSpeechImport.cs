/*
 * Imports dropped folders of scripted speech wave files into the wave browser tree, with each
 * folder taken as one voice. Init reads the plugin name and the built and pending pack file depot
 * paths from the XML settings. Each drop then runs InitData, ValidateDroppedFiles and ImportFolder
 * in that order, and they share state through the fields. InitData loads the waves already built
 * and the SS_ pack letter ranges, validation rejects bad or clashing names, and the import adds
 * banks, wave folders, voice tags and waves. Each action that succeeds is collected and then run
 * and logged as one Bulk action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Wavelib;

namespace Rave.ScriptedSpeechImport
{
    /// <summary>
    /// Wave import plugin for scripted speech.
    /// Imports all wave files in the folders dropped onto the editor tree view.
    /// </summary>
    /// 
    /// <remarks>
    /// HOW THIS PLUGIN WORKS
    /// - Each dropped folder is named after a voice; its wave files are grouped into banks
    ///   by the part of the file name before the first underscore
    ///     e.g For a folder called MIST containing the following files:
    ///         MC_HEAVY_IMPACT_01.WAV
    ///         MH_CLEARCRASH_01.WAV
    ///         MH_CLEARCRASH_02.WAV
    ///     you should expect banks called:
    ///         MC
    ///         MH
    /// - Each bank goes into the SCRIPTED_SPEECH bank folder of the SS_ pack whose letter range
    ///   covers the first letter of the bank name
    /// - Within the bank a wave folder named after the dropped folder is created and tagged with the voice
    ///     e.g Using the example above you would expect
    ///         MC\MIST\MC_HEAVY_IMPACT_01.WAV
    ///         MH\MIST\MH_CLEARCRASH_01.WAV
    ///         MH\MIST\MH_CLEARCRASH_02.WAV
    /// </remarks>
    // ReSharper disable once UnusedMember.Global
    public class ScriptedSpeechImport : IRAVEWaveImportPlugin
    {
        /// <summary>
        /// Comes from the Perforce asset manager factory in Init and maps depot paths to local
        /// paths; Init returns false if the factory returns null.
        /// </summary>
        private IAssetManager assetManager;
        private IActionLog actionLog;
        /// <summary>
        /// Holds every IUserAction that ran successfully during one drop; it is recreated on each
        /// drop and wrapped in a single Bulk action at the end.
        /// </summary>
        private ArrayList actions;
        private string name;
        /// <summary>
        /// Depot paths from the settings that may contain a "{platform}" placeholder; InitData
        /// resolves them once for each platform of the selected node.
        /// </summary>
        private IList<string> builtWavesDepotPaths;
        private IList<string> pendingWavesDepotPaths;
        /// <summary>
        /// Keyed by platform; built files must exist, while pending files are kept only when
        /// present on disk.
        /// </summary>
        private IDictionary<string, IList<string>> builtWavesLocalPaths;
        private IDictionary<string, IList<string>> pendingWavesLocalPaths;
        private List<string> platforms;
        private IWaveBrowser waveBrowser;
        /// <summary>
        /// Keyed by platform, holding every wave under SCRIPTED_SPEECH in the built pack files with
        /// its uppercased name and voice tag, for the duplicate check during validation.
        /// </summary>
        private IDictionary<string, ISet<SpeechWave>> existingWaves;

        /// <summary>
        /// Maps each SS_ pack's SCRIPTED_SPEECH bank folder node to the single letters that bank
        /// names in that pack may start with.
        /// </summary>
        private IDictionary<BankFolderNode, IList<string>> bankFolderNodes;


        // What name does this plugin identify itself as?
        public string GetName()
        {
            return name;
        }


        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Initialise the plugin with any parameters from the XML configuration file
        /// </summary>
        /// <param name="settings">The parameters supplied from the XML configuration file</param>
        public bool Init(XmlNode settings)
        {
            // Both lists are recreated so that a repeated Init does not add to paths from an
            // earlier call.
            builtWavesDepotPaths = new List<string>();
            pendingWavesDepotPaths = new List<string>();
            foreach (XmlNode node in settings.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;
                    case "BuiltPackFiles":
                        foreach (XmlNode builtPackFile in node.ChildNodes)
                        {
                            builtWavesDepotPaths.Add(builtPackFile.InnerText);
                        }
                        break;
                    case "PendingPackFiles":
                        foreach (XmlNode pendingPackFile in node.ChildNodes)
                        {
                            pendingWavesDepotPaths.Add(pendingPackFile.InnerText);
                        }
                        break;
                }
            }

            // The plugin is unusable without a name and at least one built and one pending pack
            // path, so any gap fails initialisation.
            if (string.IsNullOrEmpty(name) || !builtWavesDepotPaths.Any() || !pendingWavesDepotPaths.Any())
            {
                return false;
            }

            // Retrieve the game's asset manager
            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            if (null == assetManager)
            {
                return false;
            }

            // Everything is all Jake
            return true;
        }

        public void HandleDroppedFiles(IWaveBrowser waveBrowser, EditorTreeNode selectedNode, IActionLog actionLog, string[] files)
        {
            this.waveBrowser = waveBrowser;
            this.actionLog = actionLog;
            actions = new ArrayList();
            // The platforms come from the node the files were dropped on and decide which built
            // pack files are scanned and which platforms the new tags cover.
            platforms = selectedNode.GetPlatforms();

            // InitData must run before validation, because ValidateDroppedFiles reads
            // existingWaves and ImportFolder reads bankFolderNodes.
            if (!InitData())
            {
                return;
            }

            if (!ValidateDroppedFiles(files))
            {
                return;
            }

            // The finally block resets AllowAutoLock even if the import throws, so auto locking
            // stays on only while this import runs.
            try
            {
                // Allow auto locking of nodes
                EditorTreeNode.AllowAutoLock = true;

                ImportFolder(files);

                // Every action has already run on its own; the Bulk action bundles them and is
                // added to the log only when its own Action() returns true.
                if (actions.Count > 0)
                {
                    ActionParams param = new ActionParams(null, null, null, null, null, actionLog, null, null, null, actions, null);
                    IUserAction act = this.waveBrowser.CreateAction(Rave.WaveBrowser.Infrastructure.Enums.ActionType.Bulk, param);
                    if (act.Action())
                    {
                        this.actionLog.AddAction(act);
                    }
                }
            }
            finally
            {
                EditorTreeNode.AllowAutoLock = false;
            }
        }

        /// <summary>
        /// Linear search of the direct children for the first BankNode whose object name matches
        /// exactly, case included; it returns null when none matches, including when a child of
        /// that name is some other node type.
        /// </summary>
        private static BankNode GetChildNode(EditorTreeNode parentNode, String name)
        {
            for (int loop = 0; loop < parentNode.Nodes.Count; loop++)
            {
                BankNode child = parentNode.Nodes[loop] as BankNode;
                if (null != child && child.GetObjectName() == name)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the shared state for one drop and returns false after reporting the first
        /// problem, such as a missing built pack file, unreadable pack XML or a badly named SS_
        /// pack.
        /// </summary>
        private bool InitData()
        {
            //
            // Resolve all pack file depot paths to local paths to prepare for scanning
            //
            builtWavesLocalPaths = new Dictionary<string, IList<string>>();
            pendingWavesLocalPaths = new Dictionary<string, IList<string>>();
            existingWaves = new Dictionary<string, ISet<SpeechWave>>();

            foreach (string platform in platforms)
            {
                foreach (string builtPackFile in builtWavesDepotPaths)
                {
                    // Replaces the literal text "{platform}" without regard to case, so a path
                    // such as x/{PLATFORM}/packs.xml resolves to one file for each platform.
                    string resolvedPackfile = Regex.Replace(builtPackFile, "{platform}", platform,
                        RegexOptions.IgnoreCase);
                    string localPath = assetManager.GetLocalPath(resolvedPackfile);
                    // A missing built file stops the whole import, unlike pending files below,
                    // which are skipped without a message.
                    if (!File.Exists(localPath))
                    {
                        ErrorManager.HandleError("Failed to find built waves file: " + localPath);
                        return false;
                    }

                    if (!builtWavesLocalPaths.ContainsKey(platform))
                    {
                        builtWavesLocalPaths[platform] = new List<string>();
                    }
                    builtWavesLocalPaths[platform].Add(localPath);
                }

                foreach (string pendingPackFile in pendingWavesDepotPaths)
                {
                    string resolvedPackfile = Regex.Replace(pendingPackFile, "{platform}", platform,
                        RegexOptions.IgnoreCase);
                    string localPath = assetManager.GetLocalPath(resolvedPackfile);
                    if (File.Exists(localPath))
                    {
                        if (!pendingWavesLocalPaths.ContainsKey(platform))
                        {
                            pendingWavesLocalPaths[platform] = new List<string>();
                        }
                        pendingWavesLocalPaths[platform].Add(localPath);
                    }
                }
            }

            try
            {
                //
                // Scan and build a dictionary of wave folders with lists of wave names
                //
                foreach (string platform in platforms)
                {
                    // Only built pack files are scanned; the pending local paths collected above
                    // are not read here.
                    existingWaves[platform] = new HashSet<SpeechWave>();
                    IList<string> waveFolderSets = builtWavesLocalPaths[platform];
                    foreach (string waveFolderSet in waveFolderSets)
                    {
                        XDocument doc = XDocument.Load(waveFolderSet);
                        // Any load failure, missing SCRIPTED_SPEECH folder, missing name attribute
                        // or wave with no voice tag throws, and the catch below turns it into a
                        // reported failure.
                        XElement scriptedSpeechFolder = doc.Root.Elements("BankFolder")
                            .FirstOrDefault(n => n.Attribute("name").Value.ToUpper() == "SCRIPTED_SPEECH");
                        IEnumerable<XElement> waveNodes = scriptedSpeechFolder.Descendants("Wave");

                        foreach (XElement node in waveNodes)
                        {
                            XAttribute waveName = node.Attribute("name");
                            if (waveName != null && !string.IsNullOrEmpty(waveName.Value))
                            {
                                string waveNameUpper = waveName.Value.ToUpper();
                                // Takes the value of the first Tag named voice found under any
                                // WaveFolder that contains the wave, so a wave nested in several
                                // wave folders gets the first matching tag in document order.
                                var voiceTag = node.Ancestors("WaveFolder")
                                    .Descendants("Tag")
                                    .Where(e => e.Attribute("name").Value == "voice")
                                    .Select(e => e.Attribute("value").Value)
                                    .First();
                                // Both parts are uppercased so they can be compared with the
                                // uppercased names and folder names used in validation.
                                existingWaves[platform].Add(new SpeechWave() { WaveName = waveNameUpper, VoiceName = voiceTag.ToUpper() });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleException("Scripted Speech Import - Failed to load wave data: ", e);
                return false;
            }

            // Get list of bank folder nodes we will validate imported waves against later
            bankFolderNodes = new Dictionary<BankFolderNode, IList<string>>();
            // Only packs whose uppercased name starts with SS_ are used; every other pack is
            // skipped.
            foreach (PackNode packNode in waveBrowser.GetEditorTreeView().GetPackNodes())
            {
                string packName = packNode.PackName.ToUpper();
                var bankNames = new List<string>();
                if (!packName.StartsWith("SS_"))
                {
                    continue;
                }

                // The part after "SS_" must be exactly two characters, for example SS_AC gives 'A'
                // and 'C'; SS_A or SS_ABC fails the whole import.
                char[] nameParts = packName.Substring(3).ToCharArray();
                if (nameParts.Length != 2)
                {
                    ErrorManager.HandleError("Pack name not in expected format: " + packName);
                    return false;
                }

                // First, we need to work out all the letters the bank names may start with
                // from the range given by the two characters at the end of the pack name
                // e.g SS_AC -- A, B, C
                bankNames.Add(nameParts[0].ToString(CultureInfo.InvariantCulture));
                // For SS_AC the list starts with A, then current A adds B and current B adds C,
                // and the loop stops when current reaches C, giving A, B, C; for SS_MM the loop
                // does not run and only M is kept.
                for (char current = nameParts[0]; current != nameParts[1]; current++)
                {
                    bankNames.Add(((char)(current + 1)).ToString(CultureInfo.InvariantCulture));
                }

                // Only a direct child bank folder whose text is SCRIPTED_SPEECH, ignoring case, is
                // accepted; an SS_ pack without one fails the import.
                BankFolderNode bankFolderNode = null;
                foreach (var node in packNode.Nodes)
                {
                    var candidate = node as BankFolderNode;
                    if ((null != candidate) && (candidate.Text.ToUpper() == "SCRIPTED_SPEECH"))
                    {
                        bankFolderNode = candidate;
                        break;
                    }
                }

                if (null == bankFolderNode)
                {
                    ErrorManager.HandleError("Failed to find SCRIPTED_SPEECH bank folder node in pack: " +
                        packNode.PackName);
                    return false;
                }

                bankFolderNodes[bankFolderNode] = bankNames;
            }

            return true;
        }

        /// <summary>
        /// Checks every wave in every dropped folder and collects all errors before reporting them
        /// together, so nothing is imported unless every folder passes; a dropped path that looks
        /// like a file stops it straight away.
        /// </summary>
        private bool ValidateDroppedFiles(IEnumerable<string> files)
        {
            waveBrowser.GetEditorTreeView().SetText("Validating files...");

            StringBuilder errorMessage = new StringBuilder();

            foreach (string file in files)
            {
                // The uppercased last segment of the dropped path is the voice name and is
                // compared with the voice tags of existing waves.
                string folderName = Path.GetFileName(file).ToUpper();

                // Should not be a file
                if (folderName.Contains("."))
                {
                    // A dot anywhere in the last segment counts as a file, so a folder such as
                    // MIST.V2 is also refused and stops validation at once.
                    ErrorManager.HandleInfo(folderName + " is not a folder so will not be imported");
                    return false;
                }

                Dictionary<string, ArrayList> waves = new Dictionary<string, ArrayList>();
                DirectoryInfo dir = new DirectoryInfo(file);
                ArrayList waveNames = new ArrayList();
                FlattenFolder(dir, waves, waveNames);

                // Created once for each dropped folder, so duplicates are found across its
                // subfolders but not between two dropped folders.
                var newWaveNames = new HashSet<string>();
                foreach (var bank in waves)
                {
                    foreach (string wave in bank.Value)
                    {
                        // FlattenFolder has already uppercased the file name, so this is the
                        // uppercased short name, for example MH_CLEARCRASH_01.WAV.
                        string waveUpper = Path.GetFileName(wave);
                        string waveNameOnly = waveUpper.Substring(waveUpper.LastIndexOf("\\") + 1);

                        // The match needs an underscore, two digits, a dot and WAV somewhere in
                        // the name: MH_CLEARCRASH_01.WAV passes, while MH_CLEARCRASH_1.WAV and
                        // MH_CLEARCRASH.WAV are reported.
                        if (waveUpper.ToUpper().EndsWith("WAV") && Regex.Match(waveNameOnly.ToUpper(), @"_\d{2}\.(WAV)").Length == 0)
                        {
                            errorMessage.AppendLine(waveUpper + " is invalid: Filename must end with '_XX.wav' where X represents a digit." + Environment.NewLine);
                        }

                        // Check for duplicate wave names in new content
                        if (newWaveNames.Contains(waveUpper))
                        {
                            errorMessage.AppendLine("Duplicate wave name in input list: " + waveUpper);
                        }

                        // Check for duplicate wave names in existing content
                        var matchingPacks = new List<string>();
                        // A wave that already exists under the same voice is allowed, because the
                        // import then replaces it; the same name under another voice is reported
                        // with every platform where it clashes.
                        foreach (var platformWaves in existingWaves)
                        {
                            var matchingWaves = platformWaves.Value.Where(
                                w => w.WaveName.Equals(waveUpper) && !w.VoiceName.Equals(folderName));
                            if (matchingWaves.Count() > 0)
                            {
                                matchingPacks.Add(platformWaves.Key);
                            }
                        }

                        if (matchingPacks.Any())
                        {
                            errorMessage.AppendLine("Duplicate wave name in existing waves: "
                                + waveUpper + " (" + string.Join(", ", matchingPacks) + ")");
                        }

                        newWaveNames.Add(waveUpper);
                    }
                }
            }

            if (errorMessage.Length > 0)
            {
                string message = errorMessage.ToString();

                // Output full error report to file
                if (message.Length > 450)
                {
                    string logpath = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "Temp");
                    if (!Directory.Exists(logpath))
                    {
                        Directory.CreateDirectory(logpath);
                    }
                    string logfile = Path.Combine(logpath, "scripted_speech_failures.txt");
                    var sw = new StreamWriter(logfile);
                    sw.Write(message);
                    sw.Close();
                    message = String.Format("{0}...{1}Full report saved to {2}", message.Substring(0, 450),
                        Environment.NewLine + Environment.NewLine, logfile);
                }

                ErrorManager.HandleInfo("Failed to import due to following error(s)" + Environment.NewLine + Environment.NewLine + message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each dropped folder, sorts its waves into banks and files each bank under the first
        /// SS_ pack whose letters cover the start of the bank name, creating the bank and a tagged
        /// wave folder named after the dropped folder as needed.
        /// </summary>
        private void ImportFolder(IEnumerable<string> files)
        {
            StringBuilder errorMessage = new StringBuilder();
            foreach (string file in files)
            {
                string folderName = Path.GetFileName(file).ToUpper();

                // Create a Dictionary of bank names e.g. 'MS' -> ArrayList(all their wave files)
                Dictionary<string, ArrayList> waves = new Dictionary<string, ArrayList>();
                DirectoryInfo dir = new DirectoryInfo(file);
                ArrayList waveNames = new ArrayList();
                waveBrowser.GetEditorTreeView().SetText("Retrieving wave files...");
                FlattenFolder(dir, waves, waveNames);

                // Import the files as needed
                foreach (var bank in waves)
                {
                    bool foundBank = false;
                    foreach (var node in bankFolderNodes)
                    {
                        var bankFolderNode = node.Key;
                        var bankNames = node.Value;

                        // Correct bank folder node?
                        if (!bankNames.Any(bankName => bank.Key.ToUpper().StartsWith(bankName)))
                        {
                            continue;
                        }
                        foundBank = true;

                        // Create bank if necessary
                        bool foundBankNode = false;
                        // An existing bank is matched by exact object name, so the bank key from
                        // the uppercased file name must equal the bank's name.
                        foreach (object bankChild in bankFolderNode.Nodes)
                        {
                            BankNode bankNode = bankChild as BankNode;
                            if (null == bankNode || bankNode.GetObjectName() != bank.Key)
                            {
                                continue;
                            }
                            foundBankNode = true;

                            // Now create wave folder if required
                            bool foundWaveFolder = false;
                            // An existing wave folder is reused as it is and gets no new voice
                            // tag; only a folder created here is tagged.
                            foreach (TreeNode child in bankNode.Nodes)
                            {
                                WaveFolderNode folderNode = child as WaveFolderNode;
                                if (null != folderNode && folderNode.GetObjectName() == folderName)
                                {
                                    foundWaveFolder = true;

                                    // Now, import the waves!
                                    ImportWaves(bank.Value, folderNode);
                                    break;
                                }
                            }

                            if (!foundWaveFolder)
                            {
                                var waveFolderNode = CreateFolder(folderName, bankNode);
                                if (null != waveFolderNode)
                                {
                                    CreateTagNode(waveFolderNode);
                                    // Now, import the waves!
                                    ImportWaves(bank.Value, waveFolderNode);
                                }
                                else
                                {
                                    ErrorManager.HandleError("Could not create wave folder " + folderName);
                                }
                            }
                            // Only the first bank of that name is used, so the loop stops once one
                            // has been handled.
                            break;
                        }

                        // The bank is created under the SCRIPTED_SPEECH folder for the bank
                        // folder's platforms, and its action is stored only when it succeeds.
                        if (!foundBankNode)
                        {
                            waveBrowser.GetEditorTreeView().SetText("Creating Bank " + bank.Key);

                            IUserAction act = waveBrowser.CreateAction(Rave.WaveBrowser.Infrastructure.Enums.ActionType.AddBank,
                                new ActionParams(waveBrowser, bankFolderNode, null, null, waveBrowser.GetEditorTreeView().GetTreeView(),
                                    actionLog, bank.Key, new List<string>(bankFolderNode.GetPlatforms()), null, null, null));
                            if (act.Action())
                            {
                                actions.Add(act);
                            }
                            else
                            {
                                // Bail out! no point carrying on creating folders and waves
                                return;
                            }

                            // The new bank is looked up by name in the tree after the action has
                            // run; if it is not found, the error is reported and its waves are not
                            // imported.
                            var bankNode = GetChildNode(bankFolderNode, bank.Key);
                            if (null != bankNode)
                            {
                                var waveFolderNode = CreateFolder(folderName, bankNode);
                                if (null != waveFolderNode)
                                {
                                    CreateTagNode(waveFolderNode);
                                    // Now, import the waves!
                                    ImportWaves(bank.Value, waveFolderNode);
                                }
                                else
                                {
                                    ErrorManager.HandleError("Could not create wave folder " + folderName);
                                }
                            }
                            else
                            {
                                ErrorManager.HandleError("Could not create bank " + bank.Key);
                            }

                        }
                        break;
                    }

                    // No SS_ pack covers this bank's first letter; the message names the dropped
                    // folder path, once for each such bank, and is shown with the others after all
                    // folders are done.
                    if (!foundBank)
                    {
                        errorMessage.AppendLine("Failed to find pack for file: " + file);
                    }
                }
            }

            if (errorMessage.Length > 0)
            {
                ErrorManager.HandleInfo("Failed to import the following wave(s):" + Environment.NewLine + Environment.NewLine + errorMessage);
            }
        }

        /// <summary>
        /// Runs an AddWaveFolder action for the parent's platforms, keeps it when it succeeds, then
        /// looks the folder up among the parent's children by name; a null return tells the caller
        /// the folder is not there.
        /// </summary>
        private WaveFolderNode CreateFolder(string folderName, BankNode parent)
        {
            IUserAction act = waveBrowser.CreateAction(Rave.WaveBrowser.Infrastructure.Enums.ActionType.AddWaveFolder,
                new ActionParams(waveBrowser,
                    parent, null, null, null, actionLog,
                    folderName, new List<string>(parent.GetPlatforms()), null, null, null));
            if (act.Action())
            {
                actions.Add(act);
            }

            return (WaveFolderNode)GetChildNode(parent, folderName);
        }

        
        /// <summary>
        /// Walks the directory tree depth first, with each folder's files before its subfolders,
        /// and groups every .WAV file by the text before its first underscore, so
        /// MIST\MH_CLEARCRASH_01.WAV and MIST\SUB\MH_CLEARCRASH_02.WAV both go into bank MH.
        /// </summary>
        private void FlattenFolder(DirectoryInfo dir, IDictionary<string, ArrayList> waves, IList waveNames)
        {
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // Only the file name is uppercased, not the directory, so the extension test is
                // effectively not case sensitive and names downstream are uppercase.
                string filename = Path.Combine(file.DirectoryName, file.Name.ToUpper());
                if (filename.EndsWith(".WAV"))
                {
                    // Determine the shortened name and the column name
                    string shortName = Path.GetFileName(filename);
                    // A name without an underscore is grouped under its whole name, and validation
                    // reports it as invalid. MH_CLEARCRASH_01.WAV goes into bank MH.
                    int underscoreIndex = shortName.IndexOf('_');
                    string firstFolder = underscoreIndex < 0 ? shortName : shortName.Substring(0, underscoreIndex);

                    // Both branches record the short name; a new bank key starts its list with
                    // this file's full path.
                    if (waves.ContainsKey(firstFolder))
                    {
                        waveNames.Add(shortName);
                        waves[firstFolder].Add(filename);
                    }
                    else
                    {
                        waveNames.Add(shortName);
                        ArrayList name = new ArrayList { filename };
                        waves.Add(firstFolder, name);
                    }
                }
            }
            DirectoryInfo[] directories = dir.GetDirectories();
            foreach (DirectoryInfo directory in directories)
            {
                FlattenFolder(directory, waves, waveNames);
            }
        }

        // Import wave files
        private void ImportWaves(IEnumerable newWaves, WaveFolderNode waveFolder)
        {
            // Each wave is handled on its own: an exception skips only that file and is written to
            // debug output, so a bad file does not stop the rest of the folder.
            foreach (string wave in newWaves)
            {
                try
                {
                    // The object is not kept; it is built only so that a file that cannot be
                    // opened as a wave throws here and is skipped.
                    new bwWaveFile(wave, false);

                    // Ignore File which do not have a valid wave header
                    string waveShortName = Path.GetFileName(wave.ToUpper()).Replace(" ", "_");
                    waveBrowser.GetEditorTreeView().SetText("Importing wave " + waveShortName);

                    WaveNode foundWaveNode = null;

                    // Spaces become underscores before comparing, so "MH CLEAR_01.WAV" matches an
                    // existing node named MH_CLEAR_01.WAV; if several nodes match, the last one
                    // wins.
                    foreach (WaveNode waveNode in waveFolder.GetChildWaveNodes())
                    {
                        if (waveNode.GetObjectName().ToUpper() == waveShortName)
                        {
                            foundWaveNode = waveNode;
                        }
                    }

                    IUserAction action;
                    // A new name is added for the folder's platforms, while an existing name is
                    // replaced through ChangeWave using that wave node's own platforms.
                    if (null == foundWaveNode)
                    {
                        action = waveBrowser.CreateAction(Rave.WaveBrowser.Infrastructure.Enums.ActionType.AddWave,
                            new ActionParams(waveBrowser,
                                waveFolder, null, wave, null, actionLog,
                                null, new List<string>(waveFolder.GetPlatforms()), null, null, null));
                        if (action.Action())
                        {
                            actions.Add(action);
                        }
                    }
                    else
                    {
                        action = waveBrowser.CreateAction(Rave.WaveBrowser.Infrastructure.Enums.ActionType.ChangeWave,
                            new ActionParams(waveBrowser,
                                waveFolder, foundWaveNode, wave, null, actionLog,
                                null, new List<string>(foundWaveNode.GetPlatforms()), null, null, null));
                        if (action.Action())
                        {
                            actions.Add(action);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Debug.WriteLine(exception.ToString());
                }
            }
        }

        
        /// <summary>
        /// Adds a "voice" tag whose value on every platform is the folder's own name, which is the
        /// value InitData reads back for the duplicate check on later imports.
        /// </summary>
        private void CreateTagNode(EditorTreeNode parent)
        {
            Dictionary<string, string> tagValues = platforms.ToDictionary(platform => platform, platform => parent.GetObjectName());
            IUserAction act = waveBrowser.CreateAction(Rave.WaveBrowser.Infrastructure.Enums.ActionType.AddTag,
                new ActionParams(waveBrowser, parent, null, null, null, null, "voice", platforms, tagValues, null, null));
            if (act.Action())
            {
                actions.Add(act);
            }
        }
    }
}

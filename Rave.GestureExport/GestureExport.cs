using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using rage;
using Rave.Instance;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.WaveBrowser;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using rageUsefulCSharpToolClasses;
using Solvitra.AssetManager.Interfaces;


namespace Rave.GestureExport
{
    //Batch Gesture file generator
    //This class supports taking a batch of userselected wave assets and generating corresponding GestureInfo files for each wave asset
    public class GestureExport : IRAVEWaveBrowserPlugin
    {
        private const string GestureChangeListDescription = "[Rave] Batch Gesture File Change";

        private IActionLog actionLog;
        private IBusy busy;
        private string command;
        private string delimiter;
        private IList<GestureEntry> gestureEntries;
        private string name;
        private string parameters;
        private string root;
        private bool skip;
        private string tempPath;
        private IWaveBrowser waveBrowser;
        private bool writeToFile;

        //Name of plugin to be displayed in GUI
        public string GetName()
        {
            return name;
        }

        //Init method - loads in the settings for the plugin found in paths.xml
        public bool Init(XmlNode settings)
        {
            foreach (XmlNode node in settings.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;
                    case "Command":
                        command = node.InnerText;
                        break;
                    case "Parameters":
                        parameters = node.InnerText;
                        break;
                    case "Delimiter":
                        delimiter = node.InnerText;
                        // An empty delimiter would run the wave paths together, so a space is used
                        // instead.
                        if (delimiter == string.Empty)
                        {
                            delimiter = " ";
                        }
                        break;
                    case "WriteToFile":
                        // The match is exact and case-sensitive; any other text, including "true",
                        // turns the option off.
                        writeToFile = node.InnerText == "True";
                        break;
                    case "SkipCustomMetadata":
                        skip = node.InnerText == "True";
                        break;
                    default:
                        break;
                }
            }

            // The plugin reports failure when the configured name or command is empty.
            return name != string.Empty && command != string.Empty;
        }

        //Process method - function, that given a set of selected rave tree nodes, executes the external script tool.
        //The tree nodes correspond to either wave banks or individual wave assets. The wave assets will be retrieved
        //and then have their corresponding gesture files source controlled and then passed to the external tool
        public void Process(IWaveBrowser waveBrowser, IActionLog actionLog, ArrayList treeNodes, IBusy busyFrm)
        {
            busy = busyFrm;
            this.waveBrowser = waveBrowser;
            this.actionLog = actionLog;
            // The entry list is rebuilt on each run, so entries from an earlier run do not carry
            // over.
            gestureEntries = new List<GestureEntry>();
            root = Configuration.PlatformWavePath;
            //Setups our temp file structure.  We take the Wave name and check it out for modification, where we retrieve
            //the Gestures associated with the wav files from the external tool, we store the file locally, without
            //checking it out.  We then edit all the XML files at once.
            tempPath = Path.Combine(Path.GetTempPath(), "GestureData");

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            if (treeNodes.Count == 0)
            {
                ErrorManager.HandleInfo("No nodes selected");
            }

            if (!PreCheck(treeNodes))
            {
                return;
            }

            ProcessWaves(treeNodes);
        }

        //Cleanup method - gets called when Rave terminates
        public void Shutdown()
        {
        }

        //ToString override - needed for the GUI
        public override string ToString()
        {
            return name;
        }

        private static bool PreCheck(IEnumerable nodes)
        {
            // A wave change list left open is reused only if this plugin created it, matched by
            // description, so gesture changes never mix with other pending wave work.
            if (RaveInstance.RaveAssetManager.WaveChangeList != null && !RaveInstance.RaveAssetManager.WaveChangeList.Description.Equals(GestureChangeListDescription))
            {
                ErrorManager.HandleInfo("Please commit pending non-gesture related wave changes before using this plugin");
                return false;
            }

            var packs = new HashSet<string>();

            foreach (EditorTreeNode node in nodes)
            {
                string packName = EditorTreeNode.FindParentPackNode(node).GetObjectName();
                packs.Add(packName);
            }

            var settings = Configuration.ProjectSettings;

            var pendingLists = new HashSet<string>();

            foreach (var platformSetting in settings.GetPlatformSettings())
            {
                foreach (var pack in packs)
                {
                    // There is one pending wave list per pack per platform, such as
                    // BuildInfo\PendingWaves\PACK.XML. The HashSets remove packs and depot paths
                    // that appear more than once.
                    string packPendingList = pack + ".XML";
                    string pendingWavesFolder = Path.Combine(platformSetting.BuildInfo, "PendingWaves");
                    string pendingWavesFile = Path.Combine(pendingWavesFolder, packPendingList);
                    string depotPackPendingList = RaveInstance.AssetManager.GetDepotPath(pendingWavesFile);
                    pendingLists.Add(depotPackPendingList);
                }
            }

            foreach (string pendingList in pendingLists)
            {
                // If any pack's pending list is already in a pending change list, the whole run
                // stops before anything is fetched or checked out.
                if (RaveInstance.AssetManager.ExistsInPendingChangeList(pendingList))
                {
                    string packName = Path.GetFileNameWithoutExtension(pendingList);
                    ErrorManager.HandleInfo("Pending wave list for " + packName +
                                            " pack must be checked in/reverted before using this plugin");
                    return false;
                }
            }

            return true;
        }

        private static void SetFileNameValue(GestureEntry gestureEntry, string fileName)
        {
            // Expects a FileName element somewhere in the gesture XML. A file with no FileName
            // element throws, and a file with no root element is left untouched.
            XDocument xmlDoc = XDocument.Load(gestureEntry.TempGesturePath);

            if (null != xmlDoc.Root)
            {
                var fileNameElement =
                    xmlDoc.Descendants("FileName").FirstOrDefault();

                if (null == fileNameElement)
                {
                    throw new Exception("Failed to find FileName element in file: " + gestureEntry.TempGesturePath);
                }

                fileNameElement.SetValue(fileName);
                xmlDoc.Save(gestureEntry.TempGesturePath);
            }
        }

        //All the heavy lifting for the plugin... walks the set of selected nodes, determines those files which
        //are checked out, those files which are not checked out.  Then we'll get the latest copy of the
        //gesture files and wave files, launch the external tool, and then keep the pending changes if no errors
        //are found.  If any errors are found then we revert any changes that were made
        private void ProcessWaves(IEnumerable treeNodes)
        {
            var nodes = new List<WaveNode>();

            foreach (EditorTreeNode node in treeNodes)
            {
                waveBrowser.GetEditorTreeView().GetSelectedWaveNodes(node, skip, nodes, false);
            }

            foreach (WaveNode node in nodes)
            {
                // The extension check ignores case, so ".WAV" passes. One bad name throws before
                // anything is fetched or checked out.
                string extension = Path.GetExtension(node.GetObjectName());

                if (extension == null || extension.ToLower() != ".wav")
                {
                    throw new Exception("Invalid file name - expecting \".wav\" extension: " + node.GetObjectPath());
                }

                string path = Path.GetDirectoryName(node.GetObjectPath());
                string gestureName = Path.GetFileNameWithoutExtension(node.GetObjectPath()) + ".gesture";
                // The gesture file shares the wave's folder and base name, so "Pack\a.wav" maps to
                // "Pack\a.gesture".
                string gesturePath = Path.Combine(Configuration.PlatformWavePath, path, gestureName);

                string wavePath = Path.Combine(Configuration.PlatformWavePath, node.GetObjectPath());
                string tempWavePath = Path.Combine(tempPath, node.GetObjectPath());
                // The gesture temp file sits beside its temp wave, and the wave's depot-relative
                // folders are mirrored under the temp folder.
                string tempGesturePath = Path.Combine(Path.GetDirectoryName(tempWavePath), gestureName);

                var gestureEntry = new GestureEntry
                {
                    WaveNode = node,
                    WaveName = node.Text,
                    WavePath = wavePath,
                    GesturePath = gesturePath,
                    TempWavePath = tempWavePath,
                    TempGesturePath = tempGesturePath
                };

                gestureEntries.Add(gestureEntry);

                string tempWaveDir = Path.GetDirectoryName(tempWavePath);

                if (!Directory.Exists(tempWaveDir))
                {
                    Directory.CreateDirectory(tempWaveDir);
                }
            }

            // An empty selection closes the busy form before any source control work starts.
            if (gestureEntries == null || !gestureEntries.Any())
            {
                busy.Close();
                return;
            }

            // The order matters. Files are fetched before the temp copies are taken from them, and
            // the change list must exist before the checkouts that use it.
            if (!GetLatestData())
            {
                return;
            }

            if (!InitChangeList())
            {
                return;
            }

            if (!InitTempFiles())
            {
                return;
            }

            if (!CheckoutWaveFiles())
            {
                return;
            }

            if (!CheckoutGestureFiles())
            {
                return;
            }

            var waves = gestureEntries.Select(gestureEntry => gestureEntry.TempWavePath).ToList();
            // The tool receives one string with the wave paths joined by the delimiter, which
            // defaults to a space.
            string waveString = String.Join(delimiter, waves.ToArray());
            string textFilePath = Path.GetTempFileName();

            if (writeToFile)
            {
                using (var fs = new FileStream(textFilePath, FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(fs))
                {
                    try
                    {
                        writer.WriteLine(waveString);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.ToString());
                    }
                }

                // In file mode the tool gets one quoted path to the list file instead of the wave
                // paths themselves.
                waveString = "\"" + textFilePath + "\"";
            }

            // Parameters and the wave list are joined with no separator, so any space the tool
            // needs must be at the end of the configured Parameters.
            var commandExecute = new rageExecuteCommand(command, parameters + waveString, out rageStatus status);

            if (writeToFile && File.Exists(textFilePath))
            {
                File.Delete(textFilePath);
            }

            if (status.Success())
            {
                // Yes is the default answer; choosing it records the pending changes.
                if (ErrorManager.HandleQuestion("The Gesture Export plugin successfully completed. Would you like to keep your pending changes? These must be submitted manually in RAVE. Select 'No' to revert your changes.", MessageBoxButtons.YesNo, DialogResult.Yes) == DialogResult.Yes)
                {
                    AddPendingChanges();
                }
                else
                {
                    RevertChanges();
                }
            }
            else
            {
                // A failed tool run always reverts before the error is reported, so nothing stays
                // checked out.
                RevertChanges();
                string message = "The external script failed - please check the log file (" + commandExecute.GetLogFilename() +
                                 ") for details.";
                ErrorManager.HandleError(message);
            }
        }

        //It is not possible to checkout a file that you have not been modified, which means that we need to have our change list
        //contain the corresponding .wav and .gesture files even if we are not going to be modifying the actual files.
        private bool InitChangeList()
        {
            if (RaveInstance.RaveAssetManager.WaveChangeList == null)
            {
                try
                {
                    RaveInstance.RaveAssetManager.WaveChangeList =
                        RaveInstance.AssetManager.CreateChangeList(GestureChangeListDescription);
                }
                catch (Exception e)
                {
                    ErrorManager.HandleError(e);
                    return false;
                }
            }
            return true;
        }

        //Retrieves all gesture and wave files from tfs - can be very costly
        private bool GetLatestData()
        {
            foreach (GestureEntry gestureEntry in gestureEntries)
            {
                RaveInstance.AssetManager.GetLatest(gestureEntry.WavePath);

                // Gesture files that are not yet in the depot are skipped and are not fetched.
                if (RaveInstance.AssetManager.ExistsAsAsset(gestureEntry.GesturePath))
                {
                    RaveInstance.AssetManager.GetLatest(gestureEntry.GesturePath);
                }
            }
            return true;
        }

        //We have to make temp files of the gesture and wave files for local editing purposes - we are using a temp folder
        //for this.
        private bool InitTempFiles()
        {
            foreach (GestureEntry gestureEntry in gestureEntries)
            {
                if (!(string.IsNullOrEmpty(gestureEntry.GesturePath)) && File.Exists(gestureEntry.GesturePath))
                {
                    // A gesture that is already checked out, or whose wave is checked out, keeps
                    // its temp copy, so edits from an earlier run are not overwritten. In every
                    // other case the temp copy is refreshed from the local file.
                    if ((RaveInstance.AssetManager.IsCheckedOut(gestureEntry.GesturePath) ||
                         (RaveInstance.AssetManager.ExistsAsAsset(gestureEntry.GesturePath) &&
                          RaveInstance.AssetManager.IsCheckedOut(gestureEntry.WavePath))) &&
                        File.Exists(gestureEntry.TempGesturePath))
                    {
                    }
                    else
                    {
                        // File.Copy with overwrite fails on a read-only target, so the attribute
                        // is cleared first. Setting IsReadOnly in the initializer changes the file
                        // on disk.
                        if (File.Exists(gestureEntry.TempGesturePath))
                        {
                            var gestureInfo = new FileInfo(gestureEntry.TempGesturePath) {IsReadOnly = false};
                        }

                        File.Copy(gestureEntry.GesturePath, gestureEntry.TempGesturePath, true);
                        // The copy keeps the read-only flag of the source file, so it is cleared
                        // again before the tool writes to it.
                        var newGestureInfo = new FileInfo(gestureEntry.TempGesturePath) {IsReadOnly = false};
                    }
                }

                // The same rule applies to the wave: an existing temp copy is kept only while the
                // wave is checked out.
                if (RaveInstance.AssetManager.IsCheckedOut(gestureEntry.WavePath) && File.Exists(gestureEntry.TempWavePath))
                {
                }
                else
                {
                    if (File.Exists(gestureEntry.TempWavePath))
                    {
                        var waveInfo = new FileInfo(gestureEntry.TempWavePath) { IsReadOnly = false };
                    }

                    File.Copy(gestureEntry.WavePath, gestureEntry.TempWavePath, true);

                    // We need to clear the read only flag or we will get file access errors
                    var newWaveInfo = new FileInfo(gestureEntry.TempWavePath) {IsReadOnly = false};
                }
            }

            return true;
        }

        //We have to treat .wav and .gesture files differently - the .wav files we actually want to modify directly in P4
        //whereas the .gesture files we want to edit and wait to check in
        private bool CheckoutWaveFiles()
        {
            busy.SetProgress(0);
            busy.SetStatusText("Getting latest Wave Files");
            int count = 0;

            busy.Show();

            foreach (GestureEntry gestureEntry in gestureEntries)
            {
                // The float casts avoid integer division, which would always give 0. Because count
                // is read before it is incremented, 4 entries report 0, 25, 50 and 75, so 100 is
                // never shown inside the loop.
                busy.SetProgress((int)((float)count++ / (float)gestureEntries.Count * 100.0f));
                busy.SetStatusText("Getting latest " + gestureEntry.WavePath);

                try
                {
                    gestureEntry.WaveAsset = RaveInstance.AssetManager.GetCheckedOutAsset(gestureEntry.WavePath);

                    if (null != gestureEntry.WaveAsset)
                    {
                        // The assets are compared by reference. A wave checked out in any other
                        // change list stops the batch, and checkouts already made are left in
                        // place.
                        if (gestureEntry.WaveAsset.ChangeList != RaveInstance.RaveAssetManager.WaveChangeList)
                        {
                            busy.Close();
                            ErrorManager.HandleInfo("Asset is already checked out in another change list; unable to edit: " +
                                                    gestureEntry.WavePath);

                            return false;
                        }
                    }
                    else
                    {
                        gestureEntry.WaveAsset =
                            RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(gestureEntry.WavePath, true);
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.HandleError("Failed to get latest " + gestureEntry.WavePath + ": " + e.Message);
                    return false;
                }
                // Keeps the busy form responsive while each checkout blocks the UI thread.
                Application.DoEvents();
            }

            return true;
        }

        //Checks out all of our existing gesture files
        private bool CheckoutGestureFiles()
        {
            var gestureCheckoutErrors = new StringBuilder();

            busy.SetProgress(0);
            busy.SetStatusText("Checking out Gesture Files");
            int count = 0;

            busy.Show();

            foreach (GestureEntry gestureEntry in gestureEntries)
            {
                busy.SetProgress((int)((float)count++ / (float)gestureEntries.Count * 100.0f));
                busy.SetStatusText("Checking out " + gestureEntry.GesturePath);

                try
                {
                    // Only gestures already in the depot are checked out. Others get no
                    // GestureAsset, so RevertChanges skips them.
                    if (RaveInstance.AssetManager.ExistsAsAsset(gestureEntry.GesturePath))
                    {
                        gestureEntry.GestureAsset = RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(gestureEntry.GesturePath, true);
                        // While the tool runs, the FileName element points at the temp copy;
                        // AddPendingChanges sets it back to the depot path before the changes are
                        // kept.
                        SetFileNameValue(gestureEntry, gestureEntry.TempGesturePath);
                    }
                }
                catch (Exception e)
                {
                    // Gesture checkout errors are collected rather than stopping the loop, so the
                    // user sees all of them in one question.
                    gestureCheckoutErrors.AppendLine(e.Message);
                }

                Application.DoEvents();
            }

            busy.Hide();

            if (gestureCheckoutErrors.Length != 0)
            {
                // No is the default answer. Choosing it reverts every wave and gesture checked out
                // so far.
                if (ErrorManager.HandleQuestion("Rave Encountered the following errors during check out. Do you wish to continue\r\n" + gestureCheckoutErrors, MessageBoxButtons.YesNo, DialogResult.No) == DialogResult.No)
                {
                    RevertChanges();
                    return false;
                }
            }
            return true;
        }

        //P4 file repo is in the wave path, so we need to create an Pending Wave List Waves for all of these files...
        //also - store the temp gesture file back in its original path
        private void AddPendingChanges()
        {
            busy.SetUnknownDuration(true);
            busy.SetStatusText("Adding pending changes...");

            try
            {
                foreach (GestureEntry gestureEntry in gestureEntries)
                {
                    // Reverses the FileName change made at checkout, so the gesture file that is
                    // kept names its depot path rather than the temp folder.
                    SetFileNameValue(gestureEntry, gestureEntry.GesturePath);

                    // Get path relative to platform wave path so we can add to the pending wave list(s)
                    string pendingWavePath = gestureEntry.WavePath.ToUpper().Replace(root.ToUpper(), string.Empty);

                    foreach (var setting in Configuration.ActivePlatformSettings)
                    {
                        waveBrowser.GetPendingWaveLists().GetPendingWaveList(setting.PlatformTag).
                            RecordModifyWave(pendingWavePath);

                        Application.DoEvents();
                    }

                    string fileName = Path.GetFileNameWithoutExtension(gestureEntry.WavePath);

                    var actionParams = new ActionParams(waveBrowser, gestureEntry.BankNode, gestureEntry.WaveNode, gestureEntry.TempWavePath, null, actionLog,
                        fileName, gestureEntry.WaveNode.GetPlatforms(), null, null, new List<string>{ ".gesture" });

                    IUserAction action = waveBrowser.CreateAction(ActionType.ChangeWaveFile, actionParams);

                    // Only a successful action is added to the log.
                    if (action.Action())
                    {
                        waveBrowser.GetActionLog().AddAction(action);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError("Failed to add pending changes: " + e.Message);
                // A failure partway through reverts every entry, including entries whose pending
                // waves were already recorded.
                RevertChanges();
            }
        }

        //Reverts our changes - needs to be done if plugin fails, or afterwards if we are not keeping the pending changes
        private void RevertChanges()
        {
            busy.Show();
            busy.SetProgress(-1);
            busy.SetStatusText("Reverting Gesture Changes");
            Application.DoEvents();

            try
            {
                foreach (GestureEntry gestureEntry in gestureEntries)
                {
                    if (null != gestureEntry.GestureAsset)
                    {
                        gestureEntry.GestureAsset.Revert(true);
                    }

                    if (null != gestureEntry.WaveAsset)
                    {
                        gestureEntry.WaveAsset.Revert(true);
                    }
                }

                // The change list is deleted only once the reverts leave it empty. Clearing the
                // reference makes the next run create a fresh list and pass PreCheck.
                if (RaveInstance.RaveAssetManager.WaveChangeList != null &&
                    !RaveInstance.RaveAssetManager.WaveChangeList.Assets.Any())
                {
                    RaveInstance.RaveAssetManager.WaveChangeList.Delete();
                    RaveInstance.RaveAssetManager.WaveChangeList = null;
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e);
            }

            busy.Close();
        }
    }
}

/*
 * Imports dropped folders of speech wave files into the wave browser tree, mirroring the folder
 * structure as banks or wave folders and adding or replacing waves inside them. HandleDroppedFiles
 * checks the drop target and enables auto-locking, then ImportFolders validates wave names, finds
 * or creates a child node for each folder, imports that folder's waves and recurses into its
 * subfolders. Every action that succeeds is appended to one shared list, which is finally wrapped
 * in a single Bulk action for the action log. Init must run first to set the plugin name and
 * whether new banks get a voice tag.
 */
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Wavelib;
using Rave.Utils;

namespace Rave.SpeechImport
{
    public class SpeechImport : IRAVEWaveImportPlugin
    {
        /// <summary>
        /// Set only by Init, and passed down through ImportFolders so that each bank created by
        /// AddBank can be given a "voice" tag.
        /// </summary>
        private bool m_createVoiceTag;

        public string GetName()
        {
            return m_name;
        }
        private string m_name;

        /// <summary>
        /// Returns false when either the Name or the VoiceTag element is missing, leaving m_name
        /// unset; if an element appears twice, the last one wins. Only "true" or "yes", in any
        /// case, enable the tag, so a value such as "1" leaves it off.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            string createVoiceTag = null;
            string name = null;

            foreach (XmlNode node in settings.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;

                    case "VoiceTag":
                        createVoiceTag = node.InnerText;
                        break;
                }
            }

            if (name == null || createVoiceTag == null)
                return false;

            m_name = name;

            if (string.Compare(createVoiceTag, "true", true) == 0 || string.Compare(createVoiceTag, "yes", true) == 0)
                m_createVoiceTag = true;

            return true;
        }

        public void HandleDroppedFiles(IWaveBrowser waveBrowser, EditorTreeNode selectedNode, IActionLog actionLog, string[] files)
        {
            // Any target that does not cast to PackNode stops the drop with an info message before
            // anything is changed.
            PackNode packNode = selectedNode as PackNode;

            if (packNode == null)
            {
                ErrorManager.HandleInfo("Folders containing speech may only be dropped onto a Pack or BankFolder", false);
                return;
            }

            try
            {
                // The finally block turns auto-locking back off even if the import throws.
                EditorTreeNode.AllowAutoLock = true;
                ArrayList actions = new ArrayList();
                ImportFolders(waveBrowser, actionLog, selectedNode, files, actions, m_createVoiceTag);
                // When no action succeeded, no Bulk action is created or logged.
                if (actions.Count > 0)
                {
                    // The collected actions have already run one by one; the Bulk action groups
                    // them, and it is logged only if its own Action() returns true.
                    IUserAction action = waveBrowser.CreateAction(ActionType.Bulk, new ActionParams(null, null, null, null, null, actionLog, null, null, null, actions, null));

                    if (action.Action())
                    {
                        actionLog.AddAction(action);
                    }
                }
            }
            finally
            {
                EditorTreeNode.AllowAutoLock = false;
            }
        }

        public override string ToString()
        {
            return GetName();
        }

        /// <summary>
        /// Validation covers only the given paths and their direct files, and it repeats for each
        /// level of recursion. A failed AddBank or AddWaveFolder returns at once and skips the
        /// remaining entries, but actions already in the list are kept.
        /// </summary>
        public void ImportFolders(IWaveBrowser waveBrowser, IActionLog actionLog, EditorTreeNode parentNode, string[] files, ArrayList actions, bool voiceTag)
        {
            if (!ValidateFiles(files))
                return;

            foreach (string s in files)
            {
                string name = Path.GetFileName(s);

                if (name.Contains("."))
                {
                    ErrorManager.HandleInfo(name + " is not a folder so will not be imported", false);
                    continue;
                }

                // The lookup ignores case, so a folder "greetings" reuses an existing child named
                // "Greetings" instead of creating a new one.
                BankNode newParent = GetChildNode(parentNode, name);
                BankNode oldParent = parentNode as BankNode;

                if (newParent == null)
                {
                    // Directly under a non-bank node such as the pack, a folder becomes a new
                    // bank. Inside a bank, it becomes a wave folder.
                    if (oldParent == null)
                    {
                        //This means we need a new bank
                        IUserAction action = waveBrowser.CreateAction(ActionType.AddBank, new ActionParams(waveBrowser, parentNode, null, null, waveBrowser.GetEditorTreeView().GetTreeView(), actionLog, name, parentNode.GetPlatforms(), null, null, null));

                        if (action.Action())
                        {
                            actions.Add(action);
                        }
                        else
                        {
                            return;
                        }
                        // The node is looked up again because the action adds it to the tree
                        // without returning it.
                        newParent = GetChildNode(parentNode, name);
                        if (voiceTag)
                        {
                            CreateTagNode(waveBrowser, newParent, actions);
                        }
                    }
                    else
                    {
                        IUserAction action = waveBrowser.CreateAction(ActionType.AddWaveFolder, new ActionParams(waveBrowser, parentNode, null, null, null, actionLog, name, parentNode.GetPlatforms(), null, null, null));

                        if (action.Action())
                        {
                            actions.Add(action);
                        }
                        else
                        {
                            return;
                        }

                        newParent = GetChildNode(parentNode, name);
                    }
                }

                // Only direct files and subfolders are listed here. Waves are imported before
                // recursing, so a folder's own waves are added before its subfolders are
                // processed.
                DirectoryInfo dirInfo = new DirectoryInfo(s);
                FileInfo[] fileInfo = dirInfo.GetFiles();
                DirectoryInfo[] dirs = dirInfo.GetDirectories();

                string[] filePaths = new string[fileInfo.Length];
                string[] dirPaths = new string[dirs.Length];
                for (int n = 0; n < filePaths.Length; n++)
                {
                    filePaths[n] = fileInfo[n].FullName;
                }
                for (int n = 0; n < dirPaths.Length; n++)
                {
                    dirPaths[n] = dirs[n].FullName;
                }

                waveBrowser.GetEditorTreeView().SetText("Importing: " + name);
                ImportWaves(waveBrowser, actionLog, newParent, filePaths, actions);
                ImportFolders(waveBrowser, actionLog, newParent, dirPaths, actions, voiceTag);
            }
        }

        /// <summary>
        /// Scans only the immediate children, skips anything that is not a BankNode and returns the
        /// first match, or null when none is found.
        /// </summary>
        public static BankNode GetChildNode(EditorTreeNode parentNode, string name)
        {
            for (int n = 0; n < parentNode.Nodes.Count; n++)
            {
                BankNode bank = parentNode.Nodes[n] as BankNode;
                if (bank != null)
                {
                    if (string.Equals(bank.GetObjectName(), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return bank;
                    }
                }
            }

            return null;
        }

        bool ValidateFiles(string[] files)
        {
            string message = ValidateFilesHelper(files);

            if (!string.IsNullOrEmpty(message))
            {
                ErrorManager.HandleError("Unable to continue due to following error(s):" + Environment.NewLine + message, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one message line for each invalid wave name. For example, "HELLO_01.WAV" matches
        /// `_\d{2}\.(WAV)` but "HELLO_1.wav" does not. The regex is not anchored, so the pattern
        /// may appear anywhere in the name. Names without a dot count as folders and are expanded
        /// with Directory.GetFiles, which returns files only, so deeper folders are checked when
        /// ImportFolders recurses into them.
        /// </summary>
        string ValidateFilesHelper(string[] files)
        {
            string message = "";
            foreach (string s in files)
            {
                string name = Path.GetFileName(s);

                if( name.Contains("."))
                {
                    if (s.ToUpper().EndsWith("WAV"))
                    {
                        if (Regex.Match(name.ToUpper(), @"_\d{2}\.(WAV)").Length == 0)
                        {
                            message += Path.GetFullPath(s) + " is invalid: Filename must end with '_XX.wav' where X represents a digit." + Environment.NewLine;
                        }
                    }
                }
                else
                {
                    message += ValidateFilesHelper(Directory.GetFiles(s));
                }
            }
            return message;
        }

        /// <summary>
        /// Maps every platform of the bank to the bank's own name, so the "voice" tag holds the
        /// bank name on each platform. If the action fails, nothing is recorded.
        /// </summary>
        static void CreateTagNode(IWaveBrowser waveBrowser, BankNode parent, IList actions)
        {
            string parentName = parent.GetObjectName();
            Dictionary<string, string> voiceDictionary = parent.GetPlatforms().ToDictionary(platform => platform, platform => parentName);
            IUserAction action = waveBrowser.CreateAction(ActionType.AddTag, new ActionParams(waveBrowser, parent, null, null, null, null, "voice", parent.GetPlatforms(), voiceDictionary , null, null));

            if (action.Action())
            {
                actions.Add(action);
            }
        }

        /// <summary>
        /// Files not ending in ".WAV" (any case) are skipped. A failed add or change is skipped
        /// silently, and the loop moves on to the next file.
        /// </summary>
        static void ImportWaves(IWaveBrowser waveBrowser, IActionLog actionLog, BankNode bank, IEnumerable<string> files, IList actions)
        {
            foreach (string file in files)
            {
                if (!file.ToUpper().EndsWith(".WAV"))
                    continue;

                bwWaveFile testWave = new bwWaveFile(file, false);
                // The name is upper-cased and spaces become underscores before it is compared with
                // existing wave names. For example, "my line_01.wav" becomes "MY_LINE_01.WAV".
                var name = Path.GetFileName(file.ToUpper()).Replace(" ", "_");
                WaveNode found = null;

                for (int n = 0; n < bank.Nodes.Count; n++)
                {
                    // Only nodes whose type is exactly WaveNode are compared, and the loop keeps
                    // the last match.
                    if (bank.Nodes[n].GetType() == typeof(WaveNode))
                    {
                        if (((WaveNode)bank.Nodes[n]).GetObjectName().ToUpper() == name)
                        {
                            found = (WaveNode)bank.Nodes[n];
                        }
                    }
                }

                waveBrowser.GetEditorTreeView().SetText("Importing: " + bank.GetObjectName() + "/" + name);

                // A new name adds a wave. A name already in the bank triggers ChangeWave, passing
                // the existing node so its file is replaced.
                if (found == null)
                {
                    IUserAction action = waveBrowser.CreateAction(ActionType.AddWave, new ActionParams(waveBrowser, bank, null, file, null, actionLog, null, bank.GetPlatforms(), null, null, null));
                    if (action.Action())
                    {
                        actions.Add(action);
                    }
                }
                else
                {
                    IUserAction action = waveBrowser.CreateAction(ActionType.ChangeWave, new ActionParams(waveBrowser, bank, found, file, null, actionLog, null, bank.GetPlatforms(), null, null, null));
                    if (action.Action())
                    {
                        actions.Add(action);
                    }
                }
            }
        }
    }
}

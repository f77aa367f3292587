using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using rage;
using Rave.Controls.Forms.Docking;
using Rave.Instance;
using Rave.Types.Waves;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.UserActions;
using Rave.WaveBrowser.WaveBrowser.BankBuilding;
using Rave.WaveBrowser.WaveSlotEditor;
using WpfMenuItem = System.Windows.Controls.MenuItem;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// The wave browser pane: the wave tree, the log of the user's actions and the pending wave
    /// lists they are committed into.
    /// </summary>
    public class ctrlWaveBrowser : DockableWFControl, IWaveBrowser
    {
        private readonly ActionLog m_actionLog;
        private readonly ctrlWaveEditorTreeView m_treeView;
        private readonly ctrlWaveSlotEditor m_waveSlotEditor;
        private PendingWaveLists m_pendingWaveLists;

        public ctrlWaveBrowser()
        {
            m_actionLog = new ActionLog();
            m_treeView = new ctrlWaveEditorTreeView { Dock = DockStyle.Fill };
            m_waveSlotEditor = new ctrlWaveSlotEditor { Dock = DockStyle.Fill };
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add("Waves");
            tabs.TabPages.Add("Wave Slots");
            tabs.TabPages[0].Controls.Add(m_treeView);
            tabs.TabPages[1].Controls.Add(m_waveSlotEditor);
            Controls.Add(tabs);
        }

        /// <summary>
        /// The platform the tag editor selects for a new tag: a platform tag, or "All".
        /// </summary>
        public static string ActivePlatform = "All";

        /// <summary>
        /// Raised when a commit or lock changed the wave changelist.
        /// </summary>
        public event Action ChangelistModified;

        /// <summary>
        /// Raised with the platform whose runtime data the user asked to get.
        /// </summary>
        public event Action<string> GetLatest;

        /// <summary>
        /// Fills the wave-slot references: for each pack, bank folder or bank a slot loads, the
        /// slots that load it.
        /// </summary>
        public static void BuildSlotRefs()
        {
            WaveManager.WaveSlotRefs.Clear();
            if (!File.Exists(Configuration.WaveSlotFile))
            {
                return;
            }
            foreach (XElement slot in XDocument.Load(Configuration.WaveSlotFile).Root.Elements("Slot"))
            {
                foreach (XElement loadable in slot.Elements("Loadable"))
                {
                    string name = (string)loadable.Attribute("name");
                    if (!WaveManager.WaveSlotRefs.ContainsKey(name))
                    {
                        WaveManager.WaveSlotRefs.Add(name, new List<string>());
                    }
                    WaveManager.WaveSlotRefs[name].Add((string)slot.Attribute("name"));
                }
            }
        }

        public void CreatePendingWaveLists()
        {
            m_pendingWaveLists = new PendingWaveLists(this);
        }

        public bool Init()
        {
            m_treeView.Init(this, m_actionLog);
            m_waveSlotEditor.LoadSlots();
            return true;
        }

        /// <summary>
        /// Loads the wave lists (getting the latest first when asked) and shows them in the tree.
        /// The tree is rebuilt only while no uncommitted action refers to its nodes.
        /// </summary>
        public void LoadWaveLists(bool getLatest)
        {
            if (getLatest)
            {
                m_pendingWaveLists.LoadLatestWaveLists();
            }
            else
            {
                foreach (PlatformSetting setting in Configuration.ActivePlatformSettings)
                {
                    IPendingWaveList list = m_pendingWaveLists.GetPendingWaveList(setting.PlatformTag);
                    list.LoadBuiltWaveList();
                    list.LoadPendingWaveList();
                }
            }
            if (m_actionLog.GetCommitLogCount() == 0)
            {
                m_treeView.ShowWaveLists();
            }
        }

        /// <summary>
        /// Fills the main window's wave browser and build menus.
        /// </summary>
        public void InitMainMenu(WpfMenuItem waveBrowserMenu, WpfMenuItem buildMenu)
        {
            waveBrowserMenu.Items.Clear();
            AddMenuItem(waveBrowserMenu, "Commit Changes", () => CommitChanges(true));
            AddMenuItem(waveBrowserMenu, "Undo", m_actionLog.UndoLastAction);
            AddMenuItem(waveBrowserMenu, "Redo", m_actionLog.RedoNextAction);
            AddMenuItem(waveBrowserMenu, "View Pending Changes", () => ErrorManager.HandleInfo(m_actionLog.GetCommitSummary()));
            AddMenuItem(waveBrowserMenu, "Reload Wave Lists", () => LoadWaveLists(true));
            AddMenuItem(waveBrowserMenu, "Import Drop Folder", ImportDropFolder);
            var platformMenu = new WpfMenuItem { Header = "Active Platform" };
            foreach (string platform in new[] { "All" }.Concat(Configuration.ActivePlatformSettings.Select(setting => setting.PlatformTag)))
            {
                string tag = platform;
                AddMenuItem(platformMenu, tag, () => ActivePlatform = tag);
            }
            waveBrowserMenu.Items.Add(platformMenu);

            foreach (PlatformSetting setting in Configuration.ActivePlatformSettings)
            {
                string tag = setting.PlatformTag;
                AddMenuItem(buildMenu, "Get Latest Runtime Data (" + tag + ")", () =>
                {
                    if (GetLatest != null)
                    {
                        GetLatest(tag);
                    }
                });
            }
            AddMenuItem(buildMenu, "Clear Preview Folder", PreviewBuilding.DeletePreviewFolderContent);
        }

        /// <summary>
        /// Before the editor closes: uncommitted actions are committed or dropped (with the wave
        /// locks) as the user says. False when the user cancels.
        /// </summary>
        public bool OnClose()
        {
            if (m_actionLog.GetCommitLogCount() > 0)
            {
                DialogResult result = ErrorManager.HandleQuestion("Commit the wave browser's changes before closing?" + Environment.NewLine + Environment.NewLine +
                                                                  m_actionLog.GetCommitSummary(), MessageBoxButtons.YesNoCancel, DialogResult.Yes);
                if (result == DialogResult.Cancel || (result == DialogResult.Yes && !CommitChanges(false)))
                {
                    return false;
                }
            }
            RaveInstance.RaveAssetManager.UnlockAllAssets();
            return true;
        }

        public string FormatGameString(string name)
        {
            return name.ToUpper().Replace(' ', '_');
        }

        public IActionLog GetActionLog()
        {
            return m_actionLog;
        }

        public IWaveEditorTreeView GetEditorTreeView()
        {
            return m_treeView;
        }

        public IPendingWaveLists GetPendingWaveLists()
        {
            return m_pendingWaveLists;
        }

        public IUserAction CreateAction(ActionType type, IActionParams parameters)
        {
            switch (type)
            {
                case ActionType.AddBank:
                    return new AddBankAction(parameters);
                case ActionType.AddBankFolder:
                    return new AddBankFolderAction(parameters);
                case ActionType.AddPack:
                    return new AddPackAction(parameters);
                case ActionType.AddPreset:
                    return new AddPresetAction((ActionParams)parameters);
                case ActionType.AddTag:
                    return new AddTagAction(parameters);
                case ActionType.AddWave:
                    return new AddWaveAction(parameters);
                case ActionType.AddWaveFolder:
                    return new AddWaveFolderAction(parameters);
                case ActionType.Bulk:
                    return new BulkAction(parameters);
                case ActionType.ChangeWave:
                    return new ChangeWaveAction(parameters);
                case ActionType.ChangeWaveFile:
                    return new ChangeWaveFileAction(parameters);
                case ActionType.DeleteBank:
                    return new DeleteBankAction(parameters);
                case ActionType.DeleteBankFolder:
                    return new DeleteBankFolderAction(parameters);
                case ActionType.DeletePack:
                    return new DeletePackAction(parameters);
                case ActionType.DeleteTag:
                    return new DeleteTagAction(parameters);
                case ActionType.DeleteWave:
                    return new DeleteWaveAction(parameters);
                case ActionType.ModifyTag:
                    return new ModifyTagAction(parameters);
                case ActionType.MoveWave:
                    // The wave (Node) is added to the bank (ParentNode) from its file (SourcePath)
                    // and deleted from its own bank; references are rewritten, not checked.
                    return new MoveWaveAction(new AddWaveAction(parameters), new DeleteWaveAction(parameters, true));
                default:
                    return new DummyAction();
            }
        }

        /// <summary>
        /// Checks out the pending wave lists, commits the logged actions into them (after the
        /// user agrees to the summary, when asked) and saves them in the wave changelist.
        /// </summary>
        public bool CommitChanges(bool askUser)
        {
            if (m_actionLog.GetCommitLogCount() == 0)
            {
                return true;
            }
            if (askUser && ErrorManager.HandleQuestion("Commit these changes?" + Environment.NewLine + Environment.NewLine + m_actionLog.GetCommitSummary(),
                                                       MessageBoxButtons.YesNo, DialogResult.Yes) != DialogResult.Yes)
            {
                return false;
            }
            if (!m_pendingWaveLists.LockPendingWaveList())
            {
                ErrorManager.HandleError("Failed to check out the pending wave lists");
                return false;
            }

            bool committed = m_actionLog.Commit();
            if (committed)
            {
                committed = m_pendingWaveLists.SerialisePendingWaveList();
            }
            else
            {
                foreach (PlatformSetting setting in Configuration.ActivePlatformSettings)
                {
                    m_pendingWaveLists.GetPendingWaveList(setting.PlatformTag).UndoLockPendingWaveList();
                }
            }
            if (committed)
            {
                m_actionLog.Reset();
            }
            if (ChangelistModified != null)
            {
                ChangelistModified();
            }
            return committed;
        }

        /// <summary>
        /// Imports what lies in the drop folder (laid out as PACK\BANK\...) into the tree, as one
        /// action; the imported files leave the drop folder.
        /// </summary>
        public void ImportDropFolder()
        {
            string root = Configuration.WaveDropFolder;
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return;
            }
            root = root.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                                      .Select(file => root + file.Substring(root.Length).Replace('/', '\\')).ToArray();
            if (files.Length > 0)
            {
                RaveDriveHelper.HandleDriveFile(files, root, this, m_actionLog);
            }
        }

        private static void AddMenuItem(WpfMenuItem menu, string header, Action click)
        {
            var item = new WpfMenuItem { Header = header };
            item.Click += (sender, e) => click();
            menu.Items.Add(item);
        }
    }
}

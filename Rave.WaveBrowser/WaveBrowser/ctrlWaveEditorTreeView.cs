/*
 * Shows the wave packs as a tree above a waveform panel and a status label, and turns menu picks
 * and drag and drop into user actions from the wave browser. Init must run before any other call,
 * because the wave browser, the action log and the playback all come from it. Each action is
 * logged only when its Action() returns true. Nodes are found by their backslash-joined FullPath,
 * compared ignoring case. Selecting a wave reads its file for the waveform, and playing that same
 * wave starts a 50 ms timer that moves the waveform's cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using rage;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Waves;
using Rave.Utils;
using Rave.Utils.Popups;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Rave.WaveBrowser.WaveBrowser.BankBuilding;
using Rave.WaveBrowser.WaveBrowser.TagEditor;
using SharpDX.DirectSound;
using Wavelib;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// The wave browser's tree: the built waves of every pack with the pending changes over them.
    /// Its menu and drag and drop create the user actions; files dropped on it go to a wave
    /// import plug-in or are added as waves.
    /// </summary>
    public class ctrlWaveEditorTreeView : UserControl, IWaveEditorTreeView
    {
        private readonly TreeView m_treeView;
        private readonly Label m_status;
        private readonly Panel m_waveform;
        /// <summary>
        /// Runs only while a wave is playing that is also the one drawn in the panel. ShowWaveform
        /// and the Stop menu item stop it.
        /// </summary>
        private readonly Timer m_cursorTimer = new Timer { Interval = 50 };
        /// <summary>
        /// Null when the selected node is not a wave with an existing file, so paint and zoom check
        /// for null. The tick handler does not check, and relies on ShowWaveform stopping the timer
        /// before it clears this field.
        /// </summary>
        private WaveReader m_waveReader;
        private ctrlWaveBrowser m_waveBrowser;
        private IActionLog m_actionLog;
        /// <summary>
        /// Created in Init, so playing or stopping a wave needs Init to have run.
        /// </summary>
        private SoundPlayback m_playback;

        public ctrlWaveEditorTreeView()
        {
            // The backslash separator makes FullPath look like "pack\bank\folder", which is the
            // form FindNode compares against. HideSelection off keeps the selected node
            // highlighted when the tree loses focus. AllowDrop is needed for the DragOver and
            // DragDrop events to fire.
            m_treeView = new TreeView { Dock = DockStyle.Fill, AllowDrop = true, HideSelection = false, PathSeparator = "\\" };
            m_status = new Label { Dock = DockStyle.Bottom, Height = 18 };
            m_waveform = new Panel { Dock = DockStyle.Bottom, Height = 100 };
            // The fill control is added first, so WinForms docks it last and it takes the space
            // the two bottom-docked controls leave. The status label, added last, sits below the
            // waveform.
            Controls.Add(m_treeView);
            Controls.Add(m_waveform);
            Controls.Add(m_status);
            // Selecting a node that is not a wave passes null, which clears the waveform.
            m_treeView.AfterSelect += (sender, e) => ShowWaveform(e.Node as WaveNode);
            m_waveform.Paint += Waveform_Paint;
            // A positive wheel delta (rolling away from the user) zooms in, and a negative one
            // zooms out.
            m_waveform.MouseWheel += (sender, e) => Zoom(e.Delta > 0);
            m_cursorTimer.Tick += (sender, e) =>
            {
                // Copies the current playback position into the reader's cursor, then repaints the
                // panel.
                m_waveReader.UpdateCursor(m_playback.GetPlaybackPosition());
                m_waveform.Invalidate();
            };
            // Clicking with any button, right included, selects the node, so the menu built on
            // MouseUp from SelectedNode acts on the node under the mouse.
            m_treeView.NodeMouseClick += (sender, e) => m_treeView.SelectedNode = e.Node;
            m_treeView.MouseUp += TreeView_MouseUp;
            // Any node can be dragged, and the node itself is the drag data. DragOver and DragDrop
            // only act on it when it is a WaveNode.
            m_treeView.ItemDrag += (sender, e) => m_treeView.DoDragDrop(e.Item, DragDropEffects.Move | DragDropEffects.Copy);
            m_treeView.DragOver += TreeView_DragOver;
            m_treeView.DragDrop += TreeView_DragDrop;
        }

        /// <summary>
        /// Raised with each object that uses a wave the user looks up.
        /// </summary>
        public event Action<IObjectInstance> FindObject;

        /// <summary>
        /// Must run before ShowWaveLists, TryToLoadPack, the actions or playback. The playback
        /// object is given this control.
        /// </summary>
        public void Init(ctrlWaveBrowser waveBrowser, IActionLog actionLog)
        {
            m_waveBrowser = waveBrowser;
            m_actionLog = actionLog;
            m_playback = new SoundPlayback(this);
        }

        /// <summary>
        /// Rebuilds the tree from the wave lists: the built waves, then the pending changes.
        /// </summary>
        public void ShowWaveLists()
        {
            // Suspends painting while every node is cleared and rebuilt, then redraws once at
            // EndUpdate.
            m_treeView.BeginUpdate();
            m_treeView.Nodes.Clear();
            IPendingWaveLists lists = m_waveBrowser.GetPendingWaveLists();
            lists.ShowBuiltWaves(m_treeView, m_actionLog);
            lists.ShowPendingChanges(m_treeView, m_actionLog);
            m_treeView.EndUpdate();
        }

        public TreeView GetTreeView()
        {
            return m_treeView;
        }

        public TreeNodeCollection GetNodes()
        {
            return m_treeView.Nodes;
        }

        public List<PackNode> GetPackNodes()
        {
            // Searches every node FlattenCollection yields, not just the roots, and builds a new
            // list on each call.
            return RaveDriveHelper.FlattenCollection(m_treeView.Nodes).OfType<PackNode>().ToList();
        }

        public void SetText(string text)
        {
            m_status.Text = text;
            // Refresh repaints the label at once, so the text appears even while long work keeps
            // the UI thread busy.
            m_status.Refresh();
        }

        /// <summary>
        /// Shows the pack's built waves under its node if they are not shown yet. False when
        /// there is no such pack.
        /// </summary>
        public bool TryToLoadPack(string packName, bool expand)
        {
            // The name is matched ignoring case in the current culture, and the first match wins.
            PackNode pack = GetPackNodes().FirstOrDefault(p => p.GetObjectName().Equals(packName, StringComparison.CurrentCultureIgnoreCase));
            if (pack == null)
            {
                return false;
            }
            // The IsLoaded flag keeps a pack's built waves from being added under it a second
            // time.
            if (!pack.IsLoaded)
            {
                m_waveBrowser.GetPendingWaveLists().ShowBuiltWavesOfPack(pack.GetObjectName(), m_treeView, m_actionLog);
                pack.IsLoaded = true;
            }
            if (expand)
            {
                pack.Expand();
            }
            return true;
        }

        /// <summary>
        /// True when every entry is a folder or a file with a wave, midi, grn or text name.
        /// </summary>
        public bool ValidateFiles(string[] files)
        {
            // An empty array gives true, because All holds on no items. A folder passes without
            // its contents being checked. A file must both exist and have a name that passes the
            // check after FormatGameString.
            return files.All(file => Directory.Exists(file) || (File.Exists(file) && m_waveBrowser.FormatGameString(Path.GetFileName(file.Replace('\\', '/'))).StringIsValidWaveOrMidiOrGrnOrTxtName()));
        }

        public void SelectNode(string path, string waveName)
        {
            // When waveName is given, only the found node's direct wave children are searched. If
            // none matches, the found node itself is selected. If the path is not found, nothing
            // changes.
            TreeNode node = FindNode(path);
            if (node != null && waveName != null)
            {
                node = node.Nodes.OfType<WaveNode>().FirstOrDefault(wave => wave.GetWaveName() == m_waveBrowser.FormatGameString(waveName)) ?? node;
            }
            if (node != null)
            {
                m_treeView.SelectedNode = node;
                node.EnsureVisible();
            }
        }

        public void AuditionWave(string bankPath, string waveName)
        {
            TreeNode bank = FindNode(bankPath);
            // Unlike SelectNode, this searches every wave below the bank, so waves inside wave
            // folders are found too. A missing bank or wave does nothing.
            WaveNode wave = bank == null ? null : RaveDriveHelper.FlattenCollection(bank.Nodes).OfType<WaveNode>()
                .FirstOrDefault(node => node.GetWaveName() == m_waveBrowser.FormatGameString(waveName));
            if (wave != null)
            {
                Play(wave);
            }
        }

        /// <summary>
        /// Recursive. A wave node is added, and any other node passes its EditorTreeNode children
        /// down. With skipCustomMetadata set, a wave that has a TagNode child is left out. A wave
        /// already in the list is not added twice. clearList only takes effect on the outer call,
        /// because the recursive calls use the default false.
        /// </summary>
        public void GetSelectedWaveNodes(EditorTreeNode node, bool skipCustomMetadata, IList<WaveNode> waveNodes, bool clearList = false)
        {
            if (clearList)
            {
                waveNodes.Clear();
            }
            var waveNode = node as WaveNode;
            if (waveNode == null)
            {
                foreach (EditorTreeNode child in node.Nodes.OfType<EditorTreeNode>())
                {
                    GetSelectedWaveNodes(child, skipCustomMetadata, waveNodes);
                }
            }
            else if (!(skipCustomMetadata && waveNode.Nodes.OfType<TagNode>().Any()) && !waveNodes.Contains(waveNode))
            {
                waveNodes.Add(waveNode);
            }
        }

        /// <summary>
        /// Does nothing when no node has parentPath.
        /// </summary>
        public void AddWaveNode(string parentPath, EditorTreeNode waveNode)
        {
            TreeNode parent = FindNode(parentPath);
            if (parent != null)
            {
                parent.Nodes.Add(waveNode);
            }
        }

        public bool DeleteWaveNode(string parentPath, string waveName, bool skipReferenceCheck)
        {
            TreeNode parent = FindNode(parentPath);
            // Only direct children are searched, and waveName is compared with the object name
            // without its extension: "Foo" matches a node named "Foo.wav".
            WaveNode wave = parent == null ? null : parent.Nodes.OfType<WaveNode>()
                .FirstOrDefault(node => Path.GetFileNameWithoutExtension(node.GetObjectName()) == waveName);
            if (wave == null)
            {
                return false;
            }
            List<IObjectInstance> users;
            // The WaveRefs key is the bank path, a backslash and the wave name. The question
            // defaults to No, and any answer but Yes keeps the wave. Only the tree node is removed
            // here: no action is created or logged.
            if (!skipReferenceCheck && WaveManager.WaveRefs.TryGetValue(wave.GetBankPath() + "\\" + wave.GetWaveName(), out users) && users.Count > 0 &&
                ErrorManager.HandleQuestion(users.Count + " object(s) use " + wave.GetObjectPath() + ", such as " + users[0].Name + ". Delete it anyway?",
                                            MessageBoxButtons.YesNo, DialogResult.No) != DialogResult.Yes)
            {
                return false;
            }
            parent.Nodes.Remove(wave);
            return true;
        }

        /// <summary>
        /// Files dropped on a node: with a wave import plug-in, the plug-in takes them; without
        /// one, the waves are added to the bank (or folder) they were dropped on, as one action.
        /// Files from the drop folder go where they lie in it.
        /// </summary>
        public void HandleDroppedFiles(EditorTreeNode node, string[] files, IRAVEWaveImportPlugin plugin)
        {
            string dropFolder = Configuration.WaveDropFolder;
            if (plugin != null)
            {
                plugin.HandleDroppedFiles(m_waveBrowser, node, m_actionLog, files);
            }
            else if (!string.IsNullOrEmpty(dropFolder) && files.All(file => file.StartsWith(dropFolder, StringComparison.OrdinalIgnoreCase)))
            {
                m_waveBrowser.ImportDropFolder();
            }
            else if (node is BankNode || node is WaveFolderNode)
            {
                var actions = new ArrayList();
                // Paths that are not existing files, directories included, are skipped, so a
                // dropped folder adds nothing here.
                foreach (string file in files.Where(File.Exists))
                {
                    IUserAction action;
                    try
                    {
                        action = m_waveBrowser.CreateAction(ActionType.AddWave, Params(node, null, file, null, node.GetPlatforms(), null));
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.HandleError(ex.Message);
                        // A file whose action cannot be created is reported and skipped. A file
                        // whose Action() returns false is also left out, and the other files still
                        // go ahead.
                        continue;
                    }
                    if (action.Action())
                    {
                        actions.Add(action);
                    }
                }
                // The successful adds are logged together as one Bulk action.
                LogActions(actions);
            }
        }

        /// <summary>
        /// Moves the wave into the bank, rewriting the objects' references to it.
        /// </summary>
        public bool MoveWave(WaveNode wave, EditorTreeNode bank)
        {
            // The source is the wave's current file: PlatformWavePath combined with its object
            // path, using the system separator. The action is logged only if it succeeds.
            IUserAction action = m_waveBrowser.CreateAction(ActionType.MoveWave,
                Params(bank, wave, Path.Combine(Configuration.PlatformWavePath, wave.GetObjectPath().Replace('\\', Path.DirectorySeparatorChar)), null, wave.GetPlatforms(), null));
            if (!action.Action())
            {
                return false;
            }
            m_actionLog.AddAction(action);
            return true;
        }

        /// <summary>
        /// Builds the bank, with the logged changes that touch it, into the preview folder
        /// (emptied first).
        /// </summary>
        public void BuildPreviewBank(BankNode bank)
        {
            // The folder is emptied first, so only this bank's output ends up in it.
            PreviewBuilding.DeletePreviewFolderContent();
            PlatformSetting platform = Configuration.ProjectSettings.GetCurrentPlatform();
            // The actions are replayed onto a new list built for the current platform, not onto
            // the browser's own lists.
            var previewList = new PendingWaveList(platform.BuildInfo, m_waveBrowser);
            // The bank must sit under a pack; otherwise FindParentPackNode's result is null and
            // the next call throws.
            string packName = EditorTreeNode.FindParentPackNode(bank).GetObjectName();
            PackMetadata pack = previewList.GetPackMetadata(packName);
            // Only the logged actions SearchForActions returns for this bank are replayed, in the
            // order returned, with the current platform's tag.
            foreach (IUserAction action in m_actionLog.SearchForActions(bank))
            {
                action.Apply(previewList, platform.PlatformTag);
            }
            // Runs after the replay and before the builder is created, so the builder is given the
            // pack with both stores combined.
            pack.pendingMetadataStore.Combine(pack.localMetadataStore);
            new BankBuilder(bank, Configuration.PreviewFolder, pack).WriteBank(RaveInstance.AssetManager, Configuration.ProjectSettings);
        }

        /// <summary>
        /// Reads the wave for the waveform under the tree.
        /// </summary>
        private void ShowWaveform(WaveNode wave)
        {
            // The timer is stopped before the reader is cleared, because its tick handler uses the
            // reader without a null check.
            m_cursorTimer.Stop();
            m_waveReader = null;
            // The path is made by plain concatenation, the same way Play builds it, so the two
            // strings Play compares match for the same wave.
            string path = wave == null ? null : Configuration.PlatformWavePath + wave.GetObjectPath();
            // Only nodes of type Wave whose file exists are read. Any other node leaves the panel
            // blank.
            if (path != null && wave.Type == WaveNodeType.Wave && File.Exists(path))
            {
                m_waveReader = new WaveReader(path);
                m_waveReader.Read();
            }
            m_waveform.Invalidate();
        }

        private void Waveform_Paint(object sender, PaintEventArgs e)
        {
            // Only single-channel waves are drawn. Waves with more channels leave the panel empty.
            if (m_waveReader != null && m_waveReader.GetFmt().Channels == 1)
            {
                m_waveReader.DrawWave(e);
            }
        }

        private void Zoom(bool zoomIn)
        {
            // Zooming with no wave loaded does nothing.
            if (m_waveReader != null)
            {
                if (zoomIn)
                {
                    m_waveReader.ZoomIn();
                }
                else
                {
                    m_waveReader.ZoomOut();
                }
                m_waveform.Invalidate();
            }
        }

        private TreeNode FindNode(string path)
        {
            return RaveDriveHelper.FlattenCollection(m_treeView.Nodes)
                .FirstOrDefault(node => string.Equals(node.FullPath, path.TrimEnd('\\'), StringComparison.CurrentCultureIgnoreCase));
        }

        private void Play(WaveNode wave)
        {
            m_playback.Stop();
            // Any sound that is playing is stopped before the new one is created. PlayFlags.None
            // plays the sound once, without looping.
            m_playback.CreateSound(new bwWaveFile(Configuration.PlatformWavePath + wave.GetObjectPath(), false));
            m_playback.Play(0, PlayFlags.None);
            // The cursor timer starts only when the waveform shows this same file, compared as a
            // string.
            if (m_waveReader != null && m_waveReader.GetFilepath() == Configuration.PlatformWavePath + wave.GetObjectPath())
            {
                m_cursorTimer.Start();
            }
        }

        /// <summary>
        /// Adds the wave browser, the tree and the log to each action's parameters, and leaves the
        /// last two arguments null.
        /// </summary>
        private ActionParams Params(EditorTreeNode parent, EditorTreeNode node, string sourcePath, string name, List<string> platforms, Dictionary<string, string> value)
        {
            return new ActionParams(m_waveBrowser, parent, node, sourcePath, m_treeView, m_actionLog, name, platforms, value, null, null);
        }

        /// <summary>
        /// The tags of every active platform. New packs use this, since they have no parent node to
        /// take platforms from.
        /// </summary>
        private static List<string> AllPlatforms
        {
            get { return Configuration.ActivePlatformSettings.Select(setting => setting.PlatformTag).ToList(); }
        }

        private void DoAction(ActionType type, ActionParams parameters)
        {
            // The log changes only when Action() returns true. A failed action is dropped.
            IUserAction action = m_waveBrowser.CreateAction(type, parameters);
            if (action.Action())
            {
                m_actionLog.AddAction(action);
            }
        }

        private void LogActions(ArrayList actions)
        {
            // An empty list logs nothing. The Bulk action's parameters carry only the log and the
            // list.
            if (actions.Count > 0)
            {
                IUserAction bulk = m_waveBrowser.CreateAction(ActionType.Bulk, new ActionParams(null, null, null, null, null, m_actionLog, null, null, null, actions, null));
                if (bulk.Action())
                {
                    m_actionLog.AddAction(bulk);
                }
            }
        }

        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            EditorTreeNode target = m_treeView.GetNodeAt(m_treeView.PointToClient(new Point(e.X, e.Y))) as EditorTreeNode;
            // File drops show Copy over any point, even empty space. DragDrop then ignores drops
            // that land on no node.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                // A dragged wave is allowed only over a BankNode. Everything else gets None, so no
                // drop happens there.
                e.Effect = e.Data.GetDataPresent(typeof(WaveNode)) && target is BankNode ? DragDropEffects.Move : DragDropEffects.None;
            }
        }

        private void TreeView_DragDrop(object sender, DragEventArgs e)
        {
            Point point = m_treeView.PointToClient(new Point(e.X, e.Y));
            var target = m_treeView.GetNodeAt(point) as EditorTreeNode;
            if (target == null)
            {
                return;
            }
            if (e.Data.GetDataPresent(typeof(WaveNode)))
            {
                // The move's result is not used here, since MoveWave logs the action itself.
                MoveWave((WaveNode)e.Data.GetData(typeof(WaveNode)), target);
                return;
            }
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null)
            {
                return;
            }
            // With no plugin manager, the list is empty, and the drop goes straight to the plain
            // wave import.
            IList<IRAVEWaveImportPlugin> plugins = RaveInstance.PluginManager == null ? new List<IRAVEWaveImportPlugin>() : RaveInstance.PluginManager.WaveImportPlugins;
            if (plugins.Count == 0)
            {
                HandleDroppedFiles(target, files, null);
                return;
            }
            // The user picks the importer: the plain wave import or one of the plug-ins.
            var menu = new ContextMenuStrip();
            menu.Items.Add("Import Waves", null, (s, a) => HandleDroppedFiles(target, files, null));
            foreach (IRAVEWaveImportPlugin plugin in plugins)
            {
                // Each menu item keeps its own plug-in through this local copy.
                IRAVEWaveImportPlugin importer = plugin;
                menu.Items.Add(plugin.GetName(), null, (s, a) => HandleDroppedFiles(target, files, importer));
            }
            // The menu opens where the files were dropped. Nothing is imported unless an item is
            // clicked.
            menu.Show(m_treeView, point);
        }

        private void TreeView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A new menu is built on every right click from the selected node. With nothing
                // selected, the node is null and only Add Pack appears.
                CreateContextMenu(m_treeView.SelectedNode as EditorTreeNode).Show(m_treeView, e.Location);
            }
        }

        /// <summary>
        /// The menu of the node's type: what can be added under it, deleted, tagged, locked,
        /// and the wave browser plug-ins.
        /// </summary>
        private ContextMenuStrip CreateContextMenu(EditorTreeNode node)
        {
            var menu = new ContextMenuStrip();
            // Add Pack is always offered, even with no node, and new packs get every active
            // platform.
            menu.Items.Add("Add Pack...", null, (s, e) => AskName("Pack name", name => DoAction(ActionType.AddPack, Params(null, null, null, name, AllPlatforms, null))));
            if (node == null)
            {
                return menu;
            }
            List<string> platforms = node.GetPlatforms();
            // Packs and bank folders take banks and bank folders. Wave folders are left out
            // because they take waves instead.
            if (node is PackNode || (node is BankFolderNode && !(node is WaveFolderNode)))
            {
                menu.Items.Add("Add Bank...", null, (s, e) => AskName("Bank name", name => DoAction(ActionType.AddBank, Params(node, null, null, name, platforms, null))));
                menu.Items.Add("Add Bank Folder...", null, (s, e) => AskName("Bank folder name", name => DoAction(ActionType.AddBankFolder, Params(node, null, null, name, platforms, null))));
            }
            if (node is BankNode || node is WaveFolderNode)
            {
                menu.Items.Add("Add Waves...", null, (s, e) => AddWaves(node));
                menu.Items.Add("Add Wave Folder...", null, (s, e) => AskName("Wave folder name", name => DoAction(ActionType.AddWaveFolder, Params(node, null, null, name, platforms, null))));
            }
            // Excludes wave folders, so a preview can only be built from a real bank.
            if (node is BankNode && !(node is WaveFolderNode))
            {
                menu.Items.Add("Build Preview Bank", null, (s, e) => BuildPreviewBank((BankNode)node));
            }
            var wave = node as WaveNode;
            if (wave != null)
            {
                // These items use the same playback and timer as AuditionWave and selection.
                menu.Items.Add("Play", null, (s, e) => Play(wave));
                menu.Items.Add("Stop", null, (s, e) =>
                {
                    m_playback.Stop();
                    m_cursorTimer.Stop();
                });
                menu.Items.Add("Replace Wave...", null, (s, e) => ReplaceWave(wave));
                menu.Items.Add("Find Objects", null, (s, e) => FindObjects(wave));
            }
            var tag = node as TagNode;
            if (tag != null)
            {
                menu.Items.Add("Edit " + tag.GetTypeDescription() + "...", null, (s, e) => new frmTagEditor(tag, m_actionLog, m_waveBrowser).ShowDialog(this));
                // The tag's parent is passed as the parent node, and its own name as the name.
                menu.Items.Add("Delete " + tag.GetTypeDescription(), null, (s, e) => DoAction(ActionType.DeleteTag, Params((EditorTreeNode)tag.Parent, tag, null, tag.GetObjectName(), tag.GetPlatforms(), null)));
            }
            else
            {
                menu.Items.Add("Add Tag...", null, (s, e) => new frmTagEditor(node, m_actionLog, TagType.Unknown, m_waveBrowser).ShowDialog(this));
                menu.Items.Add("Add Voice Tag...", null, (s, e) => new frmTagEditor(node, m_actionLog, TagType.Voice, m_waveBrowser).ShowDialog(this));
                menu.Items.Add("Add Preset...", null, (s, e) => AskName("Preset", name =>
                    DoAction(ActionType.AddPreset, Params(node, null, null, name, platforms, platforms.ToDictionary(platform => platform, platform => name)))));
            }
            // Checked in this order: pack, bank (not a wave folder), wave, bank folder (not a wave
            // folder). Wave folders and tags get no entry here; tags have their own delete item
            // above.
            ActionType? delete = node is PackNode ? ActionType.DeletePack : node is BankNode && !(node is WaveFolderNode) ? ActionType.DeleteBank : node is WaveNode ? ActionType.DeleteWave
                : node is BankFolderNode && !(node is WaveFolderNode) ? ActionType.DeleteBankFolder : (ActionType?)null;
            if (delete.HasValue)
            {
                menu.Items.Add("Delete " + node.GetTypeDescription(), null, (s, e) => DoAction(delete.Value, Params((EditorTreeNode)node.Parent, node, null, null, platforms, null)));
            }
            // Only node types that report they can be locked get these items. Both items are
            // always shown, whatever the node's current state.
            if (node.IsNodeTypeLockable())
            {
                menu.Items.Add("Lock", null, (s, e) => node.LockForEditing());
                menu.Items.Add("Unlock", null, (s, e) => node.Unlock());
            }
            if (RaveInstance.PluginManager != null && RaveInstance.PluginManager.WaveBrowserPlugins.Count > 0)
            {
                var plugins = new ToolStripMenuItem("Plugins");
                foreach (IRAVEWaveBrowserPlugin plugin in RaveInstance.PluginManager.WaveBrowserPlugins)
                {
                    IRAVEWaveBrowserPlugin waveBrowserPlugin = plugin;
                    // Each plug-in item is bound to its own plug-in through the local copy.
                    plugins.DropDownItems.Add(plugin.GetName(), null, (s, e) => RunPlugin(waveBrowserPlugin, node));
                }
                menu.Items.Add(plugins);
            }
            return menu;
        }

        private void RunPlugin(IRAVEWaveBrowserPlugin plugin, EditorTreeNode node)
        {
            // A busy form is shown without blocking and handed to the plug-in, with the node
            // wrapped in a one-item list.
            var busy = new frmBusy(false);
            busy.SetStatusText(plugin.GetName());
            busy.Show(this);
            plugin.Process(m_waveBrowser, m_actionLog, new ArrayList { node }, busy);
        }

        private void AddWaves(EditorTreeNode node)
        {
            using (var dialog = new OpenFileDialog { Multiselect = true, Filter = "Waves (*.wav)|*.wav|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The files chosen go through the same path as dropped files with no plug-in,
                    // so the drop-folder rule applies to them too.
                    HandleDroppedFiles(node, dialog.FileNames, null);
                }
            }
        }

        private void ReplaceWave(WaveNode wave)
        {
            using (var dialog = new OpenFileDialog { Filter = "Waves (*.wav)|*.wav", FileName = wave.GetObjectName() })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The wave keeps its name and platforms, and only its source file changes, to
                    // the one picked.
                    DoAction(ActionType.ChangeWaveFile, Params((EditorTreeNode)wave.Parent, wave, dialog.FileName, wave.GetObjectName(), wave.GetPlatforms(), null));
                }
            }
        }

        private void FindObjects(WaveNode wave)
        {
            List<IObjectInstance> users;
            // Does nothing when nobody listens or no object uses the wave. Otherwise the event is
            // raised once for each object.
            if (FindObject != null && WaveManager.WaveRefs.TryGetValue(wave.GetBankPath() + "\\" + wave.GetWaveName(), out users))
            {
                foreach (IObjectInstance user in users)
                {
                    FindObject(user);
                }
            }
        }

        private void AskName(string prompt, Action<string> use)
        {
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(this, prompt);
            // A cancelled or blank answer does nothing. Otherwise the text is trimmed and passed
            // through FormatGameString before it is used.
            if (!input.HasBeenCancelled && input.data.Trim().Length > 0)
            {
                use(m_waveBrowser.FormatGameString(input.data.Trim()));
            }
        }
    }
}

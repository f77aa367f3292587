/*
 * A single shared pane builds its tree from RaveInstance.AssetManager, with one ChangelistNode per
 * changelist and one AssetNode child per file. Every menu action or drop calls the asset manager,
 * rebuilds the tree with RefreshView, and only then raises events so the bank views can update
 * their status. The context menu is rebuilt each time it opens, from the selected node. Errors
 * from version-control calls are passed to ErrorManager rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using rage.ToolLib;
using Rave.Controls.Forms.Docking;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.Utils;
using Solvitra.AssetManager.Interfaces;

namespace Rave.AssetBrowser
{
    /// <summary>
    /// The asset manager pane: the workspace's pending changelists and the files open in each.
    /// Changelists can be made, submitted, reverted (all files or the unchanged ones) and deleted
    /// when empty; files reverted, locked, and dragged from one changelist to another. Opening a
    /// file asks to show its bank.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlVisualAssetManager : DockableWFControl
    {
        /// <summary>
        /// This is created on first use of Instance; the constructor is private, so it is the only
        /// instance.
        /// </summary>
        private static ctrlVisualAssetManager ms_instance;
        private readonly TreeView m_treeView;
        private readonly ContextMenuStrip m_menu;

        private ctrlVisualAssetManager()
        {
            Text = "Asset Manager";
            m_treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false, AllowDrop = true, ShowNodeToolTips = true };
            m_treeView.NodeMouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    // A right click selects the clicked node, because OnMenuOpening builds the
                    // menu from SelectedNode and would otherwise use the previous selection.
                    m_treeView.SelectedNode = e.Node;
                }
            };
            m_treeView.NodeMouseDoubleClick += (sender, e) =>
            {
                var assetNode = e.Node as AssetNode;
                if (assetNode != null)
                {
                    BankSelected.Raise(assetNode.Path);
                }
            };
            m_treeView.ItemDrag += (sender, e) =>
            {
                // Only file nodes can be dragged; changelist nodes are not draggable.
                if (e.Item is AssetNode)
                {
                    DoDragDrop(e.Item, DragDropEffects.Move);
                }
            };
            // Only AssetNode data is accepted, so other dragged data shows the no-drop cursor.
            m_treeView.DragOver += (sender, e) => e.Effect = e.Data.GetDataPresent(typeof(AssetNode)) ? DragDropEffects.Move : DragDropEffects.None;
            m_treeView.DragDrop += OnDragDrop;
            m_menu = new ContextMenuStrip();
            m_menu.Opening += OnMenuOpening;
            m_treeView.ContextMenuStrip = m_menu;
            Controls.Add(m_treeView);
        }

        public static ctrlVisualAssetManager Instance
        {
            get { return ms_instance ?? (ms_instance = new ctrlVisualAssetManager()); }
        }

        /// <summary>
        /// Raised when files may have left the workspace's changelists (banks check their status).
        /// </summary>
        public event Action BanksStatusChanged;

        /// <summary>
        /// Raised with the local path (upper case) of a file to show.
        /// </summary>
        public event Action<string> BankSelected;

        /// <summary>
        /// Raised with the local paths (upper case) of the files still open after files were
        /// reverted.
        /// </summary>
        public event Action<List<string>> BankStatusChangedStringList;

        /// <summary>
        /// Raised with a changelist's number when its files changed.
        /// </summary>
        public event Action<string> ChangeListStatusChange;

        /// <summary>
        /// Raised with the pending changelist's number and the number it was submitted as.
        /// </summary>
        public event Action<string, string> ChangeListSubmitted;

        public void Init()
        {
            RefreshView();
        }

        /// <summary>
        /// Reads the changelists again, keeping the expanded ones expanded.
        /// </summary>
        public void RefreshView()
        {
            IAssetManager assetManager = RaveInstance.AssetManager;
            if (assetManager == null)
            {
                return;
            }
            // The numbers of expanded changelists are kept because Clear discards the nodes and
            // their state. A changelist that is gone drops out, and a new one starts collapsed.
            var expanded = new HashSet<string>(m_treeView.Nodes.OfType<ChangelistNode>().Where(n => n.IsExpanded).Select(n => n.Changelist.NumberAsString));
            // The asset manager refreshes before its ChangeLists are read, so the tree shows its
            // current state.
            assetManager.RefreshView();
            // Drawing is suspended while the tree is rebuilt and resumed by EndUpdate.
            m_treeView.BeginUpdate();
            m_treeView.Nodes.Clear();
            // "default" sorts as an empty string, so it comes first. The others sort as strings,
            // so "1200" comes before "900".
            foreach (IChangeList changeList in assetManager.ChangeLists.Values.OrderBy(c => c.NumberAsString == "default" ? string.Empty : c.NumberAsString))
            {
                var changeListNode = new ChangelistNode(changeList);
                foreach (IAsset asset in changeList.Assets)
                {
                    changeListNode.Nodes.Add(new AssetNode(asset));
                }
                m_treeView.Nodes.Add(changeListNode);
                if (expanded.Contains(changeList.NumberAsString))
                {
                    changeListNode.Expand();
                }
            }
            m_treeView.EndUpdate();
        }

        private void OnMenuOpening(object sender, CancelEventArgs e)
        {
            // The items are rebuilt on each opening, so they match the node selected at that
            // moment.
            m_menu.Items.Clear();
            var changeListNode = m_treeView.SelectedNode as ChangelistNode;
            var assetNode = m_treeView.SelectedNode as AssetNode;
            if (changeListNode != null)
            {
                IChangeList changeList = changeListNode.Changelist;
                // Submit is enabled only when the changelist has files. Delete is enabled only
                // when it has none and is not "default".
                m_menu.Items.Add("Submit...", null, (s, a) => Submit(changeList)).Enabled = changeList.Assets.Count > 0;
                m_menu.Items.Add("Revert", null, (s, a) => Revert(changeList, false));
                m_menu.Items.Add("Revert Unchanged", null, (s, a) => Revert(changeList, true));
                m_menu.Items.Add("Delete", null, (s, a) => DeleteChangeList(changeList)).Enabled = changeList.Assets.Count == 0 && changeList.NumberAsString != "default";
            }
            else if (assetNode != null)
            {
                m_menu.Items.Add("Revert", null, (s, a) => RevertAsset(assetNode.Asset));
                // Locking is followed by a redraw of that node's lock icon.
                m_menu.Items.Add("Lock", null, (s, a) => { assetNode.Asset.Lock(); assetNode.UpdateLockingIcon(); });
                m_menu.Items.Add("Status", null, (s, a) => ErrorManager.HandleInfo(assetNode.GetFileStatusDescription(), false));
            }
            // These two items are always present, even with nothing selected.
            m_menu.Items.Add("New Changelist...", null, (s, a) => NewChangeList());
            m_menu.Items.Add("Refresh", null, (s, a) => RefreshView());
        }

        private void NewChangeList()
        {
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, "Changelist description");
            if (!input.HasBeenCancelled)
            {
                RaveInstance.AssetManager.CreateChangeList(input.data);
                RefreshView();
            }
        }

        private void Submit(IChangeList changeList)
        {
            // The prompt starts with the changelist's current description.
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, "Submit changelist " + changeList.NumberAsString + ": description", changeList.Description);
            if (input.HasBeenCancelled)
            {
                return;
            }
            try
            {
                // The pending number is kept before submitting so that both numbers can be
                // reported.
                string pending = changeList.NumberAsString;
                if (!changeList.Submit(input.data))
                {
                    // A submit returning false stops here, with no refresh and no events.
                    ErrorManager.HandleInfo("Failed to submit changelist " + pending, false);
                    return;
                }
                // The submitted number is taken as the asset manager's latest changelist number.
                string submitted = RaveInstance.AssetManager.GetLatestChangeListNumber().ToString();
                // The view is refreshed before the events are raised, so handlers see the new
                // state.
                RefreshView();
                BanksStatusChanged.Raise();
                ChangeListSubmitted.Raise(pending, submitted);
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
            }
        }

        private void Revert(IChangeList changeList, bool unchangedOnly)
        {
            // A full revert asks first, with No as the default answer; "Revert Unchanged" goes
            // ahead without asking.
            if (!unchangedOnly && ErrorManager.HandleQuestion("Revert every file of changelist " + changeList.NumberAsString + "? Changes to them are lost.", MessageBoxButtons.YesNo, DialogResult.No) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                // A full revert passes (true, false) and "Revert Unchanged" passes (false, true).
                changeList.Revert(!unchangedOnly, unchangedOnly);
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
            }
            // This runs even when the revert threw, so the view shows whatever was reverted.
            AfterRevert(changeList.NumberAsString);
        }

        private void RevertAsset(IAsset asset)
        {
            // The number is read before reverting, while the file is still in that changelist.
            string changeList = asset.ChangeList.NumberAsString;
            try
            {
                asset.Revert(true);
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
            }
            AfterRevert(changeList);
        }

        private void AfterRevert(string changeList)
        {
            RefreshView();
            // Collects the upper-cased local paths of every file still in any changelist after the
            // refresh.
            var openFiles = RaveInstance.AssetManager.ChangeLists.Values.SelectMany(c => c.Assets).Select(a => a.LocalPath.ToUpper()).ToList();
            BankStatusChangedStringList.Raise(openFiles);
            ChangeListStatusChange.Raise(changeList);
        }

        private void DeleteChangeList(IChangeList changeList)
        {
            try
            {
                changeList.Delete();
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
            }
            // The view refreshes whether or not the delete failed.
            RefreshView();
        }

        /// <summary>
        /// A file dropped on a changelist moves into it.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            var assetNode = e.Data.GetData(typeof(AssetNode)) as AssetNode;
            // e.X and e.Y are screen coordinates and are converted to the tree's client
            // coordinates.
            TreeNode target = m_treeView.GetNodeAt(m_treeView.PointToClient(new System.Drawing.Point(e.X, e.Y)));
            // Dropping on a file node targets that file's changelist.
            var changeListNode = target as ChangelistNode ?? (target == null ? null : target.Parent as ChangelistNode);
            // A drop onto empty space, or onto the file's own changelist, is ignored.
            if (assetNode == null || changeListNode == null || changeListNode.Changelist.NumberAsString == assetNode.Asset.ChangeList.NumberAsString)
            {
                return;
            }
            string from = assetNode.Asset.ChangeList.NumberAsString;
            RaveInstance.AssetManager.MoveAsset(assetNode.Asset, changeListNode.Changelist);
            RefreshView();
            // Both changelists are reported, since each gained or lost a file.
            ChangeListStatusChange.Raise(from);
            ChangeListStatusChange.Raise(changeListNode.Changelist.NumberAsString);
        }
    }
}

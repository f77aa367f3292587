/*
 * Shows the wave-slot settings XML as a tree of slot nodes, each holding its loadable nodes
 * followed by its tag nodes, and lets a right-click menu add, edit or delete tags. LoadSlots
 * rebuilds the tree from the file. Every tag change goes through a modal editor and then
 * SaveSlots, which checks the file out into the shared wave changelist when needed and rewrites
 * the file from the tree. The tree is the only state, so Reload discards unsaved edits by reading
 * the file again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Nodes.WaveSlot;

namespace Rave.WaveBrowser.WaveSlotEditor
{
    /// <summary>
    /// The wave slots of the wave-slot settings: each slot with the packs, bank folders and banks
    /// it loads and its tags, which are added, edited and deleted with frmWaveSlotTagEditor and
    /// saved back (checked out in the wave changelist).
    /// </summary>
    public class ctrlWaveSlotEditor : UserControl
    {
        private readonly TreeView m_treeView;

        public ctrlWaveSlotEditor()
        {
            m_treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            Controls.Add(m_treeView);
            // A right-click does not select a node by itself, so the clicked node is selected
            // here, and the menu built on MouseUp then acts on the node under the pointer.
            m_treeView.NodeMouseClick += (sender, e) => m_treeView.SelectedNode = e.Node;
            m_treeView.MouseUp += TreeView_MouseUp;
        }

        public TreeView TreeView
        {
            get { return m_treeView; }
        }

        /// <summary>
        /// Shows the slots of the wave-slot settings file.
        /// </summary>
        public void LoadSlots()
        {
            // The tree is cleared before the file check, so a missing settings file leaves an
            // empty tree rather than stale slots.
            m_treeView.Nodes.Clear();
            if (!File.Exists(Configuration.WaveSlotFile))
            {
                return;
            }
            var settings = new XmlDocument();
            settings.Load(Configuration.WaveSlotFile);
            foreach (XmlElement slot in settings.DocumentElement.SelectNodes("Slot"))
            {
                // loadType is parsed ignoring case. A missing or unknown value makes Enum.Parse
                // throw, which ends the load and leaves only the slots added before it in the
                // tree.
                var slotNode = new WaveSlotNode(slot.GetAttribute("name"),
                                                (WaveSlotNode.SlotLoadType)Enum.Parse(typeof(WaveSlotNode.SlotLoadType), slot.GetAttribute("loadType"), true));
                if (slot.HasAttribute("size"))
                {
                    slotNode.SetSize(int.Parse(slot.GetAttribute("size")));
                }
                foreach (XmlElement loadable in slot.SelectNodes("Loadable"))
                {
                    slotNode.Nodes.Add(new LoadableNode(loadable.GetAttribute("name"),
                                                        (LoadableNode.LoadableType)Enum.Parse(typeof(LoadableNode.LoadableType), loadable.GetAttribute("type"), true)));
                }
                foreach (XmlElement tag in slot.SelectNodes("Tag"))
                {
                    slotNode.Nodes.Add(new WaveSlotTagNode(tag.GetAttribute("key"), tag.GetAttribute("value"), tag.GetAttribute("platform")));
                }
                m_treeView.Nodes.Add(slotNode);
            }
        }

        /// <summary>
        /// Writes the slots back into the wave-slot settings file, checked out first.
        /// </summary>
        public bool SaveSlots()
        {
            string path = Configuration.WaveSlotFile;
            // A checkout is needed only for a file under asset control that is not yet checked
            // out, and a local-only file is written directly. The wave changelist is created on
            // first use and then shared.
            if (RaveInstance.AssetManager.ExistsAsAsset(path) && !RaveInstance.AssetManager.IsCheckedOut(path))
            {
                if (RaveInstance.RaveAssetManager.WaveChangeList == null)
                {
                    RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Wave Changelist");
                }
                if (RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(path, false) == null)
                {
                    ErrorManager.HandleError("Failed to check out " + path);
                    // Nothing is written when the checkout fails, so the file on disk keeps its
                    // old contents.
                    return false;
                }
            }
            var settings = new XmlDocument();
            // The document is built fresh from the tree under a new WaveSlots root, with each slot
            // node serialising itself, and it overwrites the file.
            settings.AppendChild(settings.CreateElement("WaveSlots"));
            foreach (WaveSlotNode slot in m_treeView.Nodes.OfType<WaveSlotNode>())
            {
                slot.Serialise(settings.DocumentElement);
            }
            settings.Save(path);
            return true;
        }

        private void TreeView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right || m_treeView.SelectedNode == null)
            {
                return;
            }
            var menu = new ContextMenuStrip();
            var tag = m_treeView.SelectedNode as WaveSlotTagNode;
            // For a tag the slot is its parent, and for a slot node it is the node itself. For a
            // loadable it is null, so only Reload is offered.
            TreeNode slot = tag != null ? tag.Parent : m_treeView.SelectedNode as WaveSlotNode;
            if (slot != null)
            {
                menu.Items.Add("Add Tag...", null, (s, a) => EditTag(null, slot));
            }
            if (tag != null)
            {
                menu.Items.Add("Edit Tag...", null, (s, a) => EditTag(tag, slot));
                menu.Items.Add("Delete Tag", null, (s, a) =>
                {
                    // The tag is removed from the tree first, because the whole file is then saved
                    // from the tree.
                    slot.Nodes.Remove(tag);
                    SaveSlots();
                });
            }
            menu.Items.Add("Reload", null, (s, a) => LoadSlots());
            menu.Show(m_treeView, e.Location);
        }

        private void EditTag(WaveSlotTagNode tag, TreeNode slot)
        {
            // A null tag opens the editor to add a new tag. The file is saved only when the
            // dialog's Node is set, and otherwise nothing is written.
            using (var editor = new frmWaveSlotTagEditor(tag, slot))
            {
                editor.ShowDialog(this);
                if (editor.Node != null)
                {
                    SaveSlots();
                }
            }
        }
    }
}

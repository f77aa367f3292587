/*
 * Shows the object banks of one metadata type as a tree and carries out every user action on it.
 * Init stores the type, bank manager and type definitions, loads the icons once, builds the tree
 * through RefreshTree and subscribes to mute and solo changes. Tree events (selection,
 * double-click, keys, drag and drop) and the context menu, which is rebuilt each time it opens,
 * lead to handlers that follow the same pattern. Each handler first checks out the target bank,
 * then changes objects through the bank and TypeUtils, then rebuilds that bank's nodes with
 * RecreateSoundNodes and raises the changelist event. Rebuilding replaces a bank's SoundNode
 * objects, so handlers that check out through an object node get the new node back by ref and must
 * use it from then on. Expansion state is saved in an in-memory XML document so that a rebuilt
 * bank reopens as it was, and mute and solo colouring is recomputed over the whole tree after each
 * rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using rage.ToolLib;
using Rave.Controls.Forms;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.MuteSoloManager.Model;
using Rave.ObjectBrowser.Functionality;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.PropertiesEditor.Editors;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.WaveBrowser;
using BaseNode = Rave.ObjectBrowser.Infrastructure.Nodes.BaseNode;
using WaveContainerNode = Rave.WaveBrowser.Infrastructure.Nodes.WaveContainerNode;

namespace Rave.ObjectBrowser
{
    /// <summary>
    /// The object browser's tree, menus and events: the banks of one metadata type under their
    /// folders, each bank's objects (in their virtual folders) below it. The menu checks out, locks
    /// and reverts banks, creates banks, folders and objects, duplicates, renames, deletes and makes
    /// local objects, wraps an object in a context sound, collapses names, and runs the object
    /// browser plug-ins on the selection. Objects dragged onto a bank move there (are copied with
    /// Ctrl), onto an object go into its first free reference field; waves dropped on a bank get
    /// wrapper sounds.
    /// </summary>
    public partial class ctrlObjectBrowser
    {
        /// <summary>
        /// A multi-select tree: SelectedItems holds every selected node, while LastSelectedNode is
        /// the focused node that the menu, F2 and letter jumps act on.
        /// </summary>
        private ScrollableTreeView m_treeView;
        private readonly ContextMenuStrip m_menu;
        private readonly ImageList m_images;
        /// <summary>
        /// Filled once, by the first Init that finds an Icons directory, and handed to every new
        /// folder and virtual folder node.
        /// </summary>
        private readonly Hashtable m_objectTypeIconTable = new Hashtable();
        /// <summary>
        /// Holds one root "State" element; SaveTreeState clears and refills it and ExpandTree reads
        /// it back, so it only ever holds the last saved subtree.
        /// </summary>
        private readonly XmlDocument m_nodeState;
        /// <summary>
        /// Set by Init; RefreshTree and NewBank dereference it, so Init must run before either of
        /// them.
        /// </summary>
        private IXmlBankManager xmlBankManager;
        private ITypeDefinitions m_typeDefinitions;
        /// <summary>
        /// The metadata type name: it becomes the control's Text, the type of newly loaded banks,
        /// and is matched case-insensitively against Configuration.MuteSoloEnabledTypes.
        /// </summary>
        private string m_type;
        /// <summary>
        /// The current Collapse Names setting; the menu item shows it as a check mark and passes
        /// its inverse to CollapseNames.
        /// </summary>
        private bool m_collapse;

        // The piece in ctrlObjectBrowser.cs raises ChangelistModified and DeleteObject through
        // these.
        private Action m_changelistModified;
        private Action<IObjectInstance> m_deleteObject;

        /// <summary>
        /// Builds the image list before the tree that uses it, so icons loaded later by Init land
        /// in the same list; the context menu is attached once here and refilled in OnMenuOpening
        /// on every opening.
        /// </summary>
        public ctrlObjectBrowser()
        {
            m_images = new ImageList();
            // Sorted is off so the tree keeps the order in which RefreshTree adds banks, which is
            // by file path.
            m_treeView = new ScrollableTreeView { Dock = DockStyle.Fill, AllowDrop = true, ImageList = m_images, Sorted = false };
            m_treeView.AfterSelect += OnAfterSelect;
            m_treeView.NodeMouseDoubleClick += OnNodeDoubleClick;
            m_treeView.ItemDrag += OnItemDrag;
            m_treeView.DragOver += OnDragOver;
            m_treeView.DragDrop += OnDragDrop;
            m_treeView.KeyDown += OnKeyDown;
            m_treeView.KeyPress += OnKeyPress;
            m_menu = new ContextMenuStrip();
            m_menu.Opening += OnMenuOpening;
            m_treeView.ContextMenuStrip = m_menu;
            Controls.Add(m_treeView);

            m_nodeState = new XmlDocument();
            // SaveTreeState and ExpandTree work on DocumentElement, which would be null without
            // this root element.
            m_nodeState.AppendChild(m_nodeState.CreateElement("State"));
        }

        /// <summary>
        /// Raised after every checkout, revert, bank creation, object change or drop in this file
        /// that actually changed something.
        /// </summary>
        public event Action ChangelistModified
        {
            add { m_changelistModified += value; }
            remove { m_changelistModified -= value; }
        }

        /// <summary>
        /// Raised with each object deleted.
        /// </summary>
        public event Action<IObjectInstance> DeleteObject
        {
            add { m_deleteObject += value; }
            remove { m_deleteObject -= value; }
        }

        /// <summary>
        /// Raised from a double-click and from the Audition menu item, but only while CanAudition
        /// is true.
        /// </summary>
        public event Action<IObjectInstance> AuditionSound;
        public event Action<IObjectInstance> StopSoundAudition;

        /// <summary>
        /// Raised with the object selected in the tree.
        /// </summary>
        public event Action<IObjectInstance> OnSoundSelect;

        /// <summary>
        /// Controls both double-click audition and whether the Audition and Stop menu items appear.
        /// </summary>
        public bool CanAudition { get; set; }

        /// <summary>
        /// Whether several banks may be checked out at once.
        /// </summary>
        public bool AllowMultiCheckout { get; set; }

        public bool CanViewHierarchy { get; set; }

        /// <summary>
        /// The fields must be stored before RefreshTree runs, because it reads the bank manager.
        /// Icons are loaded only while the icon table is still empty.
        /// </summary>
        public void Init(string type, string dataPath, IXmlBankManager bankManager, ITypeDefinitions typeDefinitions)
        {
            m_type = type;
            xmlBankManager = bankManager;
            m_typeDefinitions = typeDefinitions;
            Text = type;

            // The icons come from an Icons folder next to the executable; without that folder the
            // nodes have no icons.
            string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons");
            if (Directory.Exists(iconPath) && m_objectTypeIconTable.Count == 0)
            {
                RaveUtils.LoadIcons(iconPath, m_objectTypeIconTable, m_images);
            }

            RefreshTree();

            // Any change to the muted or soloed sets recolours the tree.
            MuteSoloManager.MuteSoloManager.Instance.MutedObjectsChanged += OnMuteSoloChanged;
            MuteSoloManager.MuteSoloManager.Instance.SoloedObjectsChanged += OnMuteSoloChanged;
        }

        /// <summary>
        /// Builds the tree from the bank manager's banks, with the folders above the banks open
        /// and the checked-out banks shown.
        /// </summary>
        public void RefreshTree()
        {
            // Painting is suspended while the whole tree is cleared and rebuilt.
            m_treeView.BeginUpdate();
            m_treeView.Nodes.Clear();
            // Ordering by FilePath is what gives the unsorted tree its order; AddNodesForBank
            // places each bank's node in the tree.
            foreach (IObjectBank bank in xmlBankManager.ObjectBanks.OrderBy(b => b.FilePath))
            {
                AddNodesForBank(bank);
            }
            // Everything except the bank nodes is opened first, then only checked-out banks are
            // expanded, so banks that are not checked out stay collapsed.
            ExpandEverythingExceptBankNodes(m_treeView.Nodes);
            foreach (TreeNode node in m_treeView.Nodes)
            {
                ExpandCheckedOutStores(node);
            }
            m_treeView.EndUpdate();
            // The new nodes start with the default colour, so mute and solo colouring is applied
            // again; the handler ignores its argument, so null is passed.
            OnMuteSoloChanged(null);
        }

        public TreeView GetTreeView()
        {
            return m_treeView;
        }

        /// <summary>
        /// Shows and selects the bank's node.
        /// </summary>
        public void FindObjectBank(IObjectBank bank)
        {
            // FindObjectBankNode may find nothing; Select ignores null.
            Select(FindObjectBankNode(bank, m_treeView.Nodes));
        }

        /// <summary>
        /// Shows and selects the object's node.
        /// </summary>
        public void FindObject(IObjectInstance objectInstance)
        {
            // Looks the object up by episode, bank name and object name rather than by node, so it
            // still works after the bank's nodes have been rebuilt.
            Select(FindObjectNodeWithObjectName(objectInstance.Bank.Episode, objectInstance.Bank.Name, objectInstance.Name, m_treeView.Nodes));
        }

        /// <summary>
        /// Shows and selects the object of that name (of the episode, when one is given).
        /// </summary>
        public void FindObject(string name, string episode)
        {
            // A null or empty episode searches every episode by name; otherwise the search is
            // limited to that episode.
            Select(string.IsNullOrEmpty(episode)
                       ? FindObjectNodeWithObjectName(name, m_treeView.Nodes)
                       : FindObjectNodeWithObjectName(name, episode, m_treeView.Nodes));
        }

        /// <summary>
        /// Does nothing for a node that was not found. EnsureVisible opens the parents and scrolls
        /// to the node, LastSelectedNode makes it the selection, and Focus sends keystrokes to the
        /// tree.
        /// </summary>
        private void Select(TreeNode node)
        {
            if (node == null)
            {
                return;
            }
            node.EnsureVisible();
            m_treeView.LastSelectedNode = node;
            m_treeView.Focus();
        }

        #region Tree state and events

        /// <summary>
        /// Clears the previous state first, so it must be called right before the rebuild whose
        /// state it keeps.
        /// </summary>
        private void SaveTreeState(TreeNodeCollection nodes)
        {
            m_nodeState.DocumentElement.RemoveAll();
            SaveTreeState(m_nodeState.DocumentElement, nodes);
        }

        /// <summary>
        /// Replays the saved state onto the new nodes, with painting suspended.
        /// </summary>
        private void ExpandTree(TreeNodeCollection nodes)
        {
            m_treeView.BeginUpdate();
            ExpandTree(m_nodeState.DocumentElement, nodes);
            m_treeView.EndUpdate();
        }

        /// <summary>
        /// The bank's own expanded flag is kept separately because SaveTreeState records only its
        /// children. The order matters: save, rebuild, replay, re-expand, then recolour the new
        /// SoundNodes.
        /// </summary>
        private void SoundBankNode_OnBankStatusChanged(SoundBankNode node)
        {
            bool expanded = node.IsExpanded;
            SaveTreeState(node.Nodes);
            node.RecreateSoundNodes();
            ExpandTree(node.Nodes);
            if (expanded)
            {
                node.Expand();
            }
            OnMuteSoloChanged(null);
        }

        /// <summary>
        /// Only object nodes raise OnSoundSelect; selecting a bank or folder raises nothing.
        /// </summary>
        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            var soundNode = e.Node as SoundNode;
            if (soundNode != null)
            {
                OnSoundSelect.Raise(soundNode.ObjectInstance);
            }
        }

        private void OnNodeDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var soundNode = e.Node as SoundNode;
            if (soundNode != null && CanAudition)
            {
                AuditionSound.Raise(soundNode.ObjectInstance);
            }
        }

        /// <summary>
        /// Delete acts on a snapshot of the whole selection, while F2 renames only when the focused
        /// node is an object.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteItemsFromTree(new ArrayList(m_treeView.SelectedItems));
            }
            else if (e.KeyCode == Keys.F2 && m_treeView.LastSelectedNode is SoundNode)
            {
                Rename((SoundNode)m_treeView.LastSelectedNode);
            }
        }

        /// <summary>
        /// A letter jumps to the next node below the selected one starting with it.
        /// </summary>
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Only letters and digits are handled, and the search needs a focused node to start
            // from.
            if (!char.IsLetterOrDigit(e.KeyChar) || m_treeView.LastSelectedNode == null)
            {
                return;
            }
            // Handled is set only on a match, so otherwise the tree's own key handling still runs.
            TreeNode found = FindTreeNodeHelper(m_treeView.LastSelectedNode, e.KeyChar);
            if (found != null)
            {
                Select(found);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Muted objects are shown grey, soloed ones green.
        /// </summary>
        private void OnMuteSoloChanged(NotifyCollectionChangedEventArgs e)
        {
            // Collects the nodes for each muted and each soloed entry, then visits every object
            // node in the tree. Solo wins: a node that is both muted and soloed is shown green.
            // Color.Empty puts back the default colour of nodes that are in neither set.
            var muted = new List<SoundNode>();
            var soloed = new List<SoundNode>();
            foreach (MuteSoloObject muteSolo in MuteSoloManager.MuteSoloManager.Instance.MutedObjects)
            {
                FindObjectNodeWithMuteSolo(muteSolo, m_treeView.Nodes, muted);
            }
            foreach (MuteSoloObject muteSolo in MuteSoloManager.MuteSoloManager.Instance.SoloedObjects)
            {
                FindObjectNodeWithMuteSolo(muteSolo, m_treeView.Nodes, soloed);
            }
            foreach (SoundNode node in RaveDriveHelper.FlattenCollection(m_treeView.Nodes).OfType<SoundNode>())
            {
                node.ForeColor = soloed.Contains(node) ? Color.Green : (muted.Contains(node) ? Color.Gray : Color.Empty);
            }
        }

        #endregion

        #region Checking out

        /// <summary>
        /// Checks out the object's bank, asking first; the bank's reload replaces its objects, so
        /// the node is replaced by the new one of the same name.
        /// </summary>
        private bool TryToCheckOutBank(ref SoundNode objectNode)
        {
            // An already checked-out bank returns true at once and leaves the node as it is.
            IObjectBank bank = objectNode.ObjectInstance.Bank;
            if (bank.IsCheckedOut)
            {
                return true;
            }
            SoundBankNode bankNode = FindObjectBankNode(bank, m_treeView.Nodes);
            string name = objectNode.ObjectInstance.Name;
            if (!bank.TryToCheckout())
            {
                return false;
            }
            bankNode.RecreateSoundNodes();
            // FindSoundNode may return null if no object of that name is left after the reload, so
            // callers check the node for null even after a true result.
            objectNode = FindSoundNode(bankNode, name);
            // The changelist event is raised only when a checkout actually took place.
            m_changelistModified.Raise();
            return true;
        }

        /// <summary>
        /// Only the bank's children are recreated, so callers can keep using bankNode afterwards
        /// without looking it up again.
        /// </summary>
        private bool TryToCheckOutBank(SoundBankNode bankNode)
        {
            if (bankNode.ObjectBank.IsCheckedOut)
            {
                return true;
            }
            if (!bankNode.ObjectBank.TryToCheckout())
            {
                return false;
            }
            bankNode.RecreateSoundNodes();
            m_changelistModified.Raise();
            return true;
        }

        private void Revert(SoundBankNode bankNode)
        {
            // Only a dirty bank prompts, with No as the default button; any answer other than Yes
            // cancels. A clean bank reverts without asking.
            if (bankNode.ObjectBank.IsDirty &&
                ErrorManager.HandleQuestion("Revert " + bankNode.ObjectBank.Name + "? Unsaved changes are lost.", MessageBoxButtons.YesNo, DialogResult.No) != DialogResult.Yes)
            {
                return;
            }
            // The mute/solo manager is told, the nodes are rebuilt and the changelist event is
            // raised only when Revert returns true.
            if (bankNode.ObjectBank.Revert())
            {
                MuteSoloManager.MuteSoloManager.Instance.OnRevert(bankNode.ObjectBank);
                bankNode.RecreateSoundNodes();
                m_changelistModified.Raise();
            }
        }

        #endregion

        #region Menu

        /// <summary>
        /// The node-specific items depend on the kind of the focused node, while the bank and
        /// object lists come from the whole selection. For example, with two banks selected and
        /// AllowMultiCheckout off, no Check Out items appear.
        /// </summary>
        private void OnMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_menu.Items.Clear();
            List<BaseNode> selected = m_treeView.SelectedItems.OfType<BaseNode>().ToList();
            TreeNode node = m_treeView.LastSelectedNode;
            var bankNode = node as SoundBankNode;
            var folderNode = node as FolderNode;
            var virtualFolderNode = node as VirtualFolderNode;
            var soundNode = node as SoundNode;
            List<SoundBankNode> banks = selected.OfType<SoundBankNode>().ToList();
            List<SoundNode> sounds = selected.OfType<SoundNode>().ToList();

            if (banks.Count > 0 && (AllowMultiCheckout || banks.Count == 1))
            {
                // Enabled when any selected bank is not checked out; Local Check Out also requires
                // that the bank is not already a local checkout.
                m_menu.Items.Add("Check Out", null, (s, a) => CheckOut(false)).Enabled = banks.Any(b => !b.ObjectBank.IsCheckedOut);
                m_menu.Items.Add("Local Check Out", null, (s, a) => CheckOut(true)).Enabled = banks.Any(b => !b.ObjectBank.IsCheckedOut && !b.ObjectBank.IsLocalCheckout);
            }
            if (bankNode != null)
            {
                IObjectBank bank = bankNode.ObjectBank;
                m_menu.Items.Add("Revert", null, (s, a) => Revert(bankNode)).Enabled = bank.IsCheckedOut || bank.IsLocalCheckout;
                m_menu.Items.Add("Save", null, (s, a) => bank.Save()).Enabled = bank.IsDirty;
                // Disabled for checked-out banks. It syncs the file, reloads the bank, then
                // rebuilds its nodes so the tree matches the reloaded objects.
                m_menu.Items.Add("Get Latest", null, (s, a) => { bank.GetLatest(); bank.Reload(); bankNode.RecreateSoundNodes(); }).Enabled = !bank.IsCheckedOut;
                AddNewObjectMenu(bankNode, null);
                m_menu.Items.Add("New Virtual Folder...", null, (s, a) => NewVirtualFolder(bankNode));
            }
            if (folderNode != null)
            {
                m_menu.Items.Add("New Bank...", null, (s, a) => NewBank(folderNode));
                m_menu.Items.Add("New Folder...", null, (s, a) => NewFolder(folderNode));
            }
            if (virtualFolderNode != null)
            {
                // Treats the virtual folder's parent as its bank, as NewVirtualFolder places it,
                // so objects created here are given the folder's name.
                AddNewObjectMenu((SoundBankNode)virtualFolderNode.Parent, virtualFolderNode.ObjectName);
                m_menu.Items.Add("Rename...", null, (s, a) => RenameVirtualFolder(virtualFolderNode));
            }
            if (soundNode != null)
            {
                IObjectInstance objectInstance = soundNode.ObjectInstance;
                if (CanAudition)
                {
                    m_menu.Items.Add("Audition", null, (s, a) => AuditionSound.Raise(objectInstance));
                    m_menu.Items.Add("Stop", null, (s, a) => StopSoundAudition.Raise(objectInstance));
                }
                // Mute and Solo are offered only for the configured types, compared without case;
                // each item's text shows the action that reverses the current state.
                if (Configuration.MuteSoloEnabledTypes.Any(t => string.Compare(t, m_type, true) == 0))
                {
                    m_menu.Items.Add(objectInstance.IsMuted ? "Unmute" : "Mute", null, (s, a) => MuteSoloManager.MuteSoloManager.Instance.MuteToggle(objectInstance));
                    m_menu.Items.Add(objectInstance.IsSoloed ? "Unsolo" : "Solo", null, (s, a) => MuteSoloManager.MuteSoloManager.Instance.SoloToggle(objectInstance));
                }
                m_menu.Items.Add("Rename...", null, (s, a) => Rename(soundNode));
                m_menu.Items.Add("Duplicate...", null, (s, a) => Duplicate(soundNode));
                // Disabled when the object refers to nothing.
                m_menu.Items.Add("Make Local...", null, (s, a) => MakeLocal(soundNode)).Enabled = objectInstance.References.Count > 0;
                // Offered only when the type definitions include ContextSound.
                if (m_typeDefinitions.FindTypeDefinition("ContextSound") != null)
                {
                    m_menu.Items.Add("Wrap in Context Sound", null, (s, a) => WrapInContextSound(soundNode));
                }
                // The grid editor receives every selected object, not just the focused one.
                m_menu.Items.Add("Multi-object Editor", null, (s, a) => OpenGridEditor(sounds));
            }
            // Delete needs a selection that contains a bank or an object, or a focused folder or
            // virtual folder.
            if (selected.Count > 0 && (banks.Count > 0 || sounds.Count > 0 || virtualFolderNode != null || folderNode != null))
            {
                m_menu.Items.Add("Delete", null, (s, a) => DeleteItemsFromTree(new ArrayList(m_treeView.SelectedItems)));
            }

            // A separator is added only after other items; Collapse Names is always present.
            if (m_menu.Items.Count > 0)
            {
                m_menu.Items.Add(new ToolStripSeparator());
            }
            m_menu.Items.Add(new ToolStripMenuItem("Collapse Names", null, (s, a) => CollapseNames(!m_collapse)) { Checked = m_collapse });
            if (RaveInstance.PluginManager != null && selected.Count > 0)
            {
                foreach (IRAVEObjectBrowserPlugin plugin in RaveInstance.PluginManager.ObjectBrowserPlugins)
                {
                    // The copy gives each menu item's lambda its own plugin rather than the loop
                    // variable.
                    IRAVEObjectBrowserPlugin browserPlugin = plugin;
                    m_menu.Items.Add(browserPlugin.GetName(), null, (s, a) => browserPlugin.Process(new ArrayList(m_treeView.SelectedItems)));
                }
            }
        }

        private void AddNewObjectMenu(SoundBankNode bankNode, string virtualFolder)
        {
            var newMenu = new ToolStripMenuItem("New");
            // The type name is the last space-separated word of the clicked item's text; for
            // example, "A B" gives "B".
            RaveUtils.CreateObjectMenus(m_typeDefinitions, (s, a) => NewObject(bankNode, virtualFolder, ((ToolStripMenuItem)s).Text.Split(' ').Last()), newMenu);
            m_menu.Items.Add(newMenu);
        }

        /// <summary>
        /// Asks for a name until it is free (and its hash too) in the bank's episode.
        /// </summary>
        private string AskForName(string prompt, string name, string episode)
        {
            // Asks again, showing the previous entry, while the entry is empty, is not a valid
            // object name, or collides by name or hash. Returns null only on cancel.
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, prompt, name);
            while (!input.HasBeenCancelled && (string.IsNullOrEmpty(input.data) || !RaveUtils.StringIsValidObjectName(input.data) || ObjectInstance.CheckForNameAndHashCollision(input.data, episode)))
            {
                input = frmSimpleInput.GetInput(ParentForm, "That name is invalid, in use or its hash collides. " + prompt, input.data);
            }
            return input.HasBeenCancelled ? null : input.data;
        }

        private void NewObject(SoundBankNode bankNode, string virtualFolder, string typeName)
        {
            ITypeDefinition typeDefinition = m_typeDefinitions.FindTypeDefinition(typeName);
            string name = AskForName("Name of the new " + typeName, string.Empty, bankNode.ObjectBank.Episode);
            // The checkout is attempted only after a type was found and a name given, so
            // cancelling never checks out the bank.
            if (typeDefinition == null || name == null || !TryToCheckOutBank(bankNode))
            {
                return;
            }
            IObjectBank bank = bankNode.ObjectBank;
            // The lookup table is chosen by the bank's type and episode.
            IObjectInstance objectInstance = TypeUtils.GenerateNewObjectInstance(bank, name, virtualFolder, RaveInstance.ObjectLookupTables[new ObjectLookupId(bank.Type, bank.Episode)], typeDefinition);
            // The rebuild must come before FindObject, which needs the new node to exist.
            bankNode.RecreateSoundNodes();
            FindObject(objectInstance);
        }

        private void Duplicate(SoundNode soundNode)
        {
            IObjectInstance original = soundNode.ObjectInstance;
            // The suggested name is the original plus "_COPY"; for example, "FOO" becomes
            // "FOO_COPY".
            string name = AskForName("Name of the copy of " + original.Name, original.Name + "_COPY", original.Episode);
            // A null node after a successful checkout means the object was not found after the
            // reload, so nothing is copied.
            if (name == null || !TryToCheckOutBank(ref soundNode) || soundNode == null)
            {
                return;
            }
            // Copies from the refreshed node's instance, because the checkout may have replaced
            // the object.
            IObjectInstance copy = TypeUtils.CreateDuplicateSound(soundNode.ObjectInstance, soundNode.ObjectInstance.Bank, name);
            if (copy == null)
            {
                return;
            }
            copy.VirtualFolderName = soundNode.ObjectInstance.VirtualFolderName;
            TypeUtils.ReportNewObjectCreated(copy);
            // The copy's bank is rebuilt after its virtual folder is set, so the copy appears in
            // the same folder as the original.
            FindObjectBankNode(copy.Bank, m_treeView.Nodes).RecreateSoundNodes();
            FindObject(copy);
        }

        /// <summary>
        /// Renames an object, and the fields of the objects that refer to it (their banks must be
        /// checked out).
        /// </summary>
        private void Rename(SoundNode soundNode)
        {
            IObjectInstance objectInstance = soundNode.ObjectInstance;
            List<IObjectInstance> referencers = objectInstance.Referencers.OfType<IObjectInstance>().Where(o => !o.IsAutoGenerated).ToList();
            // Only a read-only referencer in another bank blocks the rename; referencers in the
            // object's own bank become writable with the checkout below.
            IObjectInstance readOnlyReferencer = referencers.FirstOrDefault(o => o.IsReadOnly && o.Bank != objectInstance.Bank);
            if (readOnlyReferencer != null)
            {
                ErrorManager.HandleInfo(readOnlyReferencer.Name + " refers to " + objectInstance.Name + ": check out its bank (" + readOnlyReferencer.Bank.Name + ") first", false);
                return;
            }
            string name = AskForName("New name of " + objectInstance.Name, objectInstance.Name, objectInstance.Episode);
            if (name == null || !TryToCheckOutBank(ref soundNode) || soundNode == null)
            {
                return;
            }
            // Reads the object again from the node that the checkout may have replaced.
            objectInstance = soundNode.ObjectInstance;
            string oldName = objectInstance.Name;
            // The mute/solo manager is renamed from the old name before the object changes, so its
            // entries follow the object.
            MuteSoloManager.MuteSoloManager.Instance.Rename(oldName, objectInstance.TypeName, name);
            objectInstance.Rename(name);
            foreach (IObjectInstance referencer in objectInstance.Referencers.OfType<IObjectInstance>().ToList())
            {
                // Rewrites only the reference nodes that point at this object and still hold the
                // old name; each referencer is marked dirty either way.
                foreach (ObjectRef reference in referencer.References.Where(rf => rf.ObjectInstance == objectInstance && rf.Node.InnerText == oldName))
                {
                    reference.Node.InnerText = name;
                }
                referencer.MarkAsDirty();
            }
            // The node's text is updated in place rather than rebuilding the bank, and DoCollapse
            // then applies the name collapsing to the new text.
            soundNode.ObjectName = name;
            soundNode.ResetText();
            DoCollapse(m_treeView.Nodes);
        }

        /// <summary>
        /// Gives the object copies of its own of the objects it refers to (of its kind, all the way
        /// down), named after it.
        /// </summary>
        private void MakeLocal(SoundNode soundNode)
        {
            IObjectInstance objectInstance = soundNode.ObjectInstance;
            // Both prompts default to the object's name; cancelling either one stops before any
            // checkout.
            frmSimpleInput.InputResult baseName = frmSimpleInput.GetInput(ParentForm, "Part of the referenced objects' names to replace", objectInstance.Name);
            if (baseName.HasBeenCancelled)
            {
                return;
            }
            frmSimpleInput.InputResult newBaseName = frmSimpleInput.GetInput(ParentForm, "Replace it with", objectInstance.Name);
            if (newBaseName.HasBeenCancelled || !TryToCheckOutBank(ref soundNode) || soundNode == null)
            {
                return;
            }
            MakeLocalOnTree(soundNode.ObjectInstance, baseName.data, newBaseName.data, new Hashtable());
            // The bank is rebuilt so the new local copies appear in the tree.
            FindObjectBankNode(soundNode.ObjectInstance.Bank, m_treeView.Nodes).RecreateSoundNodes();
            m_changelistModified.Raise();
        }

        private void WrapInContextSound(SoundNode soundNode)
        {
            // A null result means no context sound was made, so nothing is selected and no event
            // is raised.
            IObjectInstance context = new ContextSoundCreator().ReplaceWithContextSound(soundNode);
            if (context != null)
            {
                FindObject(context);
                m_changelistModified.Raise();
            }
        }

        private void OpenGridEditor(List<SoundNode> sounds)
        {
            List<IObjectInstance> objects = sounds.Select(s => s.ObjectInstance).ToList();
            // The grid shows the fields of the nearest type all the objects are of.
            ITypeDefinition baseType = m_typeDefinitions.FindTypeDefinition(objects[0].TypeName);
            // Climbs InheritsFrom until a type is found whose descendants include every object's
            // type. For example, with objects of types B and C that both inherit A, the search
            // starts at B, fails on C, and stops at A if A's descendants list both.
            while (baseType != null && !objects.All(o => baseType.GetDescendantTypes().Any(t => t.Name == o.TypeName)))
            {
                baseType = baseType.InheritsFrom == null ? null : m_typeDefinitions.FindTypeDefinition(baseType.InheritsFrom);
            }
            if (baseType == null)
            {
                ErrorManager.HandleInfo("The objects have no type in common", false);
                return;
            }
            var gridEditor = new frmGridEditor();
            gridEditor.Init(objects, baseType);
            gridEditor.Show(ParentForm);
        }

        private void NewVirtualFolder(SoundBankNode bankNode)
        {
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, "Virtual folder name");
            if (input.HasBeenCancelled || string.IsNullOrEmpty(input.data))
            {
                return;
            }
            // The name is uppercased; only a node is added here, and no object is changed until
            // one is created in the folder.
            var folder = new VirtualFolderNode(input.data.ToUpper(), bankNode.Episode, bankNode.Type, m_objectTypeIconTable);
            bankNode.Nodes.Add(folder);
            Select(folder);
        }

        private void RenameVirtualFolder(VirtualFolderNode folderNode)
        {
            var bankNode = (SoundBankNode)folderNode.Parent;
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, "Virtual folder name", folderNode.ObjectName);
            if (input.HasBeenCancelled || string.IsNullOrEmpty(input.data) || !TryToCheckOutBank(bankNode))
            {
                return;
            }
            // Every object in the bank that has the old folder name gets the new uppercased name
            // and is marked dirty; the rebuild then regroups them.
            foreach (IObjectInstance objectInstance in bankNode.ObjectBank.ObjectInstances.Where(o => o.VirtualFolderName == folderNode.ObjectName))
            {
                objectInstance.VirtualFolderName = input.data.ToUpper();
                objectInstance.MarkAsDirty();
            }
            bankNode.RecreateSoundNodes();
        }

        /// <summary>
        /// Makes an empty bank file in the folder, adds it to source control and checks it out.
        /// </summary>
        private void NewBank(FolderNode folderNode)
        {
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, "Bank name");
            if (input.HasBeenCancelled || string.IsNullOrEmpty(input.data))
            {
                return;
            }
            // The file is named after the uppercased input with ".XML" added; for example, "amb"
            // becomes "AMB.XML" in the folder's path.
            string path = Path.Combine(folderNode.GetFullPath(), input.data.ToUpper() + ".XML");
            if (File.Exists(path))
            {
                ErrorManager.HandleInfo("Bank " + path + " already exists", false);
                return;
            }
            // The new bank holds only an empty Objects element.
            using (var writer = new XmlTextWriter(path, Encoding.UTF8))
            {
                writer.WriteElementString("Objects", string.Empty);
            }
            // A failure to add the file to source control is reported, but the bank is still
            // loaded.
            try
            {
                var changeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Initial import of " + path);
                changeList.MarkAssetForAdd(path);
                changeList.Submit();
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
            }
            // The bank is loaded and then found by path; if it cannot be found, no node is added.
            xmlBankManager.LoadBank(new FileInfo(path), folderNode.Episode, m_type, BankTypes.ObjectBank);
            IObjectBank bank = xmlBankManager.FindObjectBank(path);
            if (bank == null)
            {
                return;
            }
            AddNodesForBank(bank);
            bank.Checkout(false);
            FindObjectBank(bank);
            m_changelistModified.Raise();
        }

        private void NewFolder(FolderNode folderNode)
        {
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, "Folder name");
            if (input.HasBeenCancelled || string.IsNullOrEmpty(input.data))
            {
                return;
            }
            string name = input.data.ToUpper();
            // The path ends with a separator; CreateDirectory does nothing if the directory
            // already exists.
            string path = Path.Combine(folderNode.GetFullPath(), name) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            var newFolder = new FolderNode(name, path, folderNode.Episode, folderNode.Type, m_objectTypeIconTable);
            folderNode.Nodes.Add(newFolder);
            Select(newFolder);
        }

        #endregion

        #region Drag and drop

        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only object nodes are dragged; banks and folders in the selection are ignored.
            SoundNode[] sounds = m_treeView.SelectedItems.OfType<SoundNode>().ToArray();
            if (sounds.Length > 0)
            {
                // Also wrapped in a DataContainer, for the WPF editors (the object set editor).
                var data = new DataObject(sounds);
                data.SetData(new DataContainer(sounds));
                m_treeView.DoDragDrop(data, DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Link);
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Bit 8 of KeyState is Ctrl: held means copy, otherwise move.
            bool copy = (e.KeyState & 8) == 8;
            e.Effect = copy ? DragDropEffects.Copy : DragDropEffects.Move;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // The drop point is in screen coordinates and must be converted to client coordinates
            // to find the target node.
            TreeNode target = m_treeView.GetNodeAt(m_treeView.PointToClient(new Point(e.X, e.Y)));
            var sounds = e.Data.GetData(typeof(SoundNode[])) as SoundNode[];
            var waves = e.Data.GetData(typeof(WaveNode[])) as WaveNode[];
            // A dropped wave container replaces any wave array with the container's child waves.
            WaveContainerNode waveContainer = FindWaveContainerNode(e.Data);
            if (waveContainer != null)
            {
                waves = waveContainer.GetChildWaveNodes().Cast<WaveNode>().ToArray();
            }

            var targetSound = target as SoundNode;
            // Objects dropped on an object always go to DropOnObject, whether or not Ctrl is held.
            if (sounds != null && targetSound != null)
            {
                DropOnObject(targetSound, sounds);
                return;
            }
            // The target resolves to a virtual folder (itself, or the parent of an object inside
            // one) and then to a bank node (itself, or the folder's parent). A drop on a folder
            // node, or waves on an object outside any virtual folder, leaves bankNode null and is
            // ignored.
            var virtualFolder = target as VirtualFolderNode ?? (target != null ? target.Parent as VirtualFolderNode : null);
            var bankNode = target as SoundBankNode ?? (virtualFolder != null ? (SoundBankNode)virtualFolder.Parent : null);
            if (bankNode == null || (sounds == null && waves == null) || !TryToCheckOutBank(bankNode))
            {
                return;
            }
            // A null folder name places the objects outside any virtual folder.
            string folderName = virtualFolder == null ? null : virtualFolder.ObjectName;
            if (sounds != null)
            {
                bool copy = (e.KeyState & 8) == 8;
                foreach (SoundNode sound in sounds)
                {
                    IObjectInstance objectInstance = sound.ObjectInstance;
                    if (copy)
                    {
                        // The copy gets a name that is unique in the original's lookup table.
                        TypeUtils.CopyObjectToBank(objectInstance, bankNode.ObjectBank, TypeUtils.GetUniqueObjectName(objectInstance.Name, objectInstance.ObjectLookup), folderName);
                    }
                    else
                    {
                        // The source bank is captured before the move changes the object's bank,
                        // and it is rebuilt only when the move succeeded.
                        IObjectBank source = objectInstance.Bank;
                        if (TypeUtils.MoveObjectToBank(objectInstance, bankNode.ObjectBank, folderName))
                        {
                            FindObjectBankNode(source, m_treeView.Nodes).RecreateSoundNodes();
                        }
                    }
                }
            }
            else
            {
                foreach (WaveNode wave in waves)
                {
                    // One wrapper of the configured type is made per wave; waves for which no
                    // wrapper is made are skipped.
                    IObjectInstance wrapper = TypeUtils.CreateWrapperSound(bankNode.ObjectBank, Configuration.WaveWrapperSoundType, wave);
                    if (wrapper != null)
                    {
                        wrapper.VirtualFolderName = folderName;
                        TypeUtils.ReportNewObjectCreated(wrapper);
                    }
                }
            }
            // The target bank is rebuilt once, after all the drops.
            bankNode.RecreateSoundNodes();
            m_changelistModified.Raise();
        }

        /// <summary>
        /// Objects dropped on an object go into its first free reference field of their type.
        /// </summary>
        private void DropOnObject(SoundNode targetNode, SoundNode[] sounds)
        {
            // Dropping an object onto itself cancels the whole drop; the checkout may swap
            // targetNode for its replacement.
            if (sounds.Any(s => s.ObjectInstance == targetNode.ObjectInstance) || !TryToCheckOutBank(ref targetNode) || targetNode == null)
            {
                return;
            }
            foreach (SoundNode sound in sounds)
            {
                // Each object is tried on its own, and a failure is reported without stopping the
                // rest.
                if (!targetNode.ObjectInstance.HandleDroppedObject(sound.ObjectInstance, m_typeDefinitions))
                {
                    ErrorManager.HandleInfo(targetNode.ObjectInstance.Name + " has no free field for " + sound.ObjectInstance.Name, false);
                }
            }
        }

        #endregion
    }
}

/*
 * Shows either one object instance or one template at a time as a tree. ShowHierarchy stores the
 * item, records it in the history and calls Rebuild, which clears the tree and fills it
 * recursively: from References for an object, or from the template's proxy objects and their
 * external references. Selection, double-click and most menu items only raise events for the host.
 * The context menu is rebuilt from the selected node and the Can... flags each time it opens.
 * Reference and bank edits end with Rebuild, and bank edits also raise ChangeListModified. Until
 * Init is called, no plug-ins are listed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using rage.ToolLib;
using Rave.Controls.Forms.Docking;
using Rave.Controls.Forms.Popups;
using Rave.HierarchyBrowser.CategoriesBrowser;
using Rave.HierarchyBrowser.Infrastructure.Enums;
using Rave.HierarchyBrowser.Infrastructure.Interfaces;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects;
using Rave.Utils;
using Rave.WaveBrowser.WaveBrowser;

namespace Rave.HierarchyBrowser
{
    /// <summary>
    /// Shows an object (or a template) and, below it, the objects it refers to, all the way down.
    /// What its menu offers is switched on by its Can... properties; the editor plug-ins it is given
    /// work on its tree. With CanNavigate it keeps the objects shown before, to go back and forth.
    /// </summary>
    [DesignerCategory("code")]
    public class HierarchyBrowser : DockableWFControl, IHierarchyBrowser
    {
        private readonly TreeView m_treeView;
        private readonly ToolStripButton m_back;
        private readonly ToolStripButton m_forward;
        private readonly ToolStripButton m_autoUpdate;
        private readonly ContextMenuStrip m_menu;
        /// <summary>
        /// Items shown so far, with m_historyIndex pointing at the current one; -1 means the
        /// history is empty. Back is enabled while the index is above 0, and Forward while it is
        /// below Count - 1.
        /// </summary>
        private readonly List<HistoryObject> m_history = new List<HistoryObject>();
        private int m_historyIndex = -1;
        /// <summary>
        /// Replaced by Init; each plug-in appears as a menu entry, in list order.
        /// </summary>
        private IList<IRAVEEditorPlugin> m_plugins = new List<IRAVEEditorPlugin>();
        /// <summary>
        /// At most one of these two is set; each ShowHierarchy overload sets one and clears the
        /// other.
        /// </summary>
        private IObjectInstance m_objectInstance;
        private ITemplate m_template;

        public HierarchyBrowser()
        {
            // HideSelection is off, so the selected node stays highlighted while the tree does not
            // have focus.
            m_treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            m_treeView.AfterSelect += (sender, e) => NodeSelected.Raise(e.Node as HierarchyNode);
            m_treeView.NodeMouseDoubleClick += (sender, e) => Find(e.Node);
            // A right click selects the clicked node, so that the menu, which is built from
            // SelectedNode, refers to that node.
            m_treeView.NodeMouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    m_treeView.SelectedNode = e.Node;
                }
            };
            // Only object nodes that have an instance can be dragged; the node itself is the drag
            // data.
            m_treeView.ItemDrag += (sender, e) =>
            {
                var node = e.Item as ObjectNode;
                if (node != null && node.ObjectInstance != null)
                {
                    DoDragDrop(node, DragDropEffects.Copy | DragDropEffects.Link);
                }
            };
            m_menu = new ContextMenuStrip();
            m_menu.Opening += OnMenuOpening;
            m_treeView.ContextMenuStrip = m_menu;

            // Both buttons start disabled; UpdateNavigation enables them as the history grows.
            m_back = new ToolStripButton("Back", null, (sender, e) => Navigate(-1)) { Enabled = false };
            m_forward = new ToolStripButton("Forward", null, (sender, e) => Navigate(1)) { Enabled = false };
            // Checked by default. This class only reports the state through AutoUpdate; the host
            // decides whether to show objects selected elsewhere.
            m_autoUpdate = new ToolStripButton("Auto Update") { CheckOnClick = true, Checked = true, ToolTipText = "Show each object selected elsewhere" };
            var toolStrip = new ToolStrip(m_back, m_forward, m_autoUpdate) { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };

            // The Fill tree is added before the Top strip, so WinForms docks the strip first and
            // the tree fills the space that is left.
            Controls.Add(m_treeView);
            Controls.Add(toolStrip);
        }

        public event Action<HierarchyNode> NodeSelected;
        public event Action ChangeListModified;
        public event Action<IObjectInstance> AuditionObject;
        public event Action<IObjectInstance> StopAuditionObject;
        public event Action<IObjectInstance> FindObject;
        public event Action<ITemplateProxyObject> FindTemplate;

        /// <summary>
        /// With SortTree on, a Mode of SortName orders references by name; any other mode orders
        /// them by type name, then by name.
        /// </summary>
        public bool SortTree { get; set; }
        public HierarchyBrowserModes Mode { get; set; }
        /// <summary>
        /// When false, Rebuild expands only the root node.
        /// </summary>
        public bool ShouldExpandAll { get; set; }
        public bool ShouldAppendType { get; set; }
        public bool CanLocalCheckOut { get; set; }
        public bool CanCheckInOut { get; set; }
        public bool CanDelete { get; set; }
        public bool CanNavigate { get; set; }
        public bool CanMakeLocal { get; set; }
        public bool CanInsertWrapper { get; set; }
        public bool CanAudition { get; set; }
        public bool CanRemoveReference { get; set; }
        public bool CanFindInBrowser { get; set; }

        /// <summary>
        /// Whether the browser follows the selection elsewhere.
        /// </summary>
        public bool AutoUpdate
        {
            get { return m_autoUpdate.Checked; }
        }

        public void Init(string title)
        {
            Init(new List<IRAVEEditorPlugin>(), title);
        }

        public void Init(IList<IRAVEEditorPlugin> plugins, string title)
        {
            m_plugins = plugins;
            Text = title;
        }

        /// <summary>
        /// A null argument leaves the history and the tree as they are. Remember runs first, so the
        /// history also records items shown through the menu's Show Hierarchy.
        /// </summary>
        public void ShowHierarchy(IObjectInstance objectInstance)
        {
            if (objectInstance == null)
            {
                return;
            }
            Remember(new HistoryObject(objectInstance.Name, objectInstance.Bank));
            m_objectInstance = objectInstance;
            m_template = null;
            Rebuild();
        }

        /// <summary>
        /// The history records the template's name and TemplateBank; Navigate later asks the
        /// HistoryObject for an object or a template again.
        /// </summary>
        public void ShowHierarchy(ITemplate template)
        {
            if (template == null)
            {
                return;
            }
            Remember(new HistoryObject(template.Name, template.TemplateBank));
            m_objectInstance = null;
            m_template = template;
            Rebuild();
        }

        /// <summary>
        /// Selects the first node standing for the object.
        /// </summary>
        public void ShowNode(IObjectInstance objectInstance)
        {
            // Nodes are compared with the object by reference, across the whole flattened tree;
            // EnsureVisible expands the node's parents before it is selected.
            ObjectNode node = RaveDriveHelper.FlattenCollection(m_treeView.Nodes).OfType<ObjectNode>().FirstOrDefault(n => n.ObjectInstance == objectInstance);
            if (node != null)
            {
                node.EnsureVisible();
                m_treeView.SelectedNode = node;
            }
        }

        /// <summary>
        /// Forgets a deleted object: the tree is shown again without it.
        /// </summary>
        public void DeleteObjectInstance(IObjectInstance objectInstance)
        {
            // If the root object was deleted, the tree is emptied. Otherwise the tree is rebuilt
            // only when the object appears somewhere in it. The history is left unchanged in both
            // cases.
            if (m_objectInstance == objectInstance)
            {
                m_objectInstance = null;
                m_treeView.Nodes.Clear();
            }
            else if (RaveDriveHelper.FlattenCollection(m_treeView.Nodes).OfType<ObjectNode>().Any(n => n.ObjectInstance == objectInstance))
            {
                Rebuild();
            }
        }

        /// <summary>
        /// Only the template being shown clears the tree; any other template leaves it untouched.
        /// </summary>
        public void DeleteTemplate(ITemplate template)
        {
            if (m_template == template)
            {
                m_template = null;
                m_treeView.Nodes.Clear();
            }
        }

        #region Tree

        private void Rebuild()
        {
            // BeginUpdate and EndUpdate hold back repainting while all nodes are replaced.
            m_treeView.BeginUpdate();
            m_treeView.Nodes.Clear();
            if (m_objectInstance != null)
            {
                var root = new ObjectNode(m_objectInstance, ShouldAppendType);
                // The branch set starts with the root, so a reference that leads back to the root
                // is shown but not expanded.
                AddReferences(root, m_objectInstance, new HashSet<IObjectInstance> { m_objectInstance });
                m_treeView.Nodes.Add(root);
            }
            else if (m_template != null)
            {
                // A template is shown from its Parent proxy object downwards.
                AddProxyObject(m_treeView.Nodes, m_template.Parent);
            }
            if (ShouldExpandAll)
            {
                m_treeView.ExpandAll();
            }
            else if (m_treeView.Nodes.Count > 0)
            {
                m_treeView.Nodes[0].Expand();
            }
            m_treeView.EndUpdate();
        }

        /// <summary>
        /// Adds a node for each object the object refers to, with theirs below them; an object
        /// already above in the branch is shown but not followed again.
        /// </summary>
        private void AddReferences(TreeNode node, IObjectInstance objectInstance, HashSet<IObjectInstance> branch)
        {
            // When sorting, references with no instance sort as an empty string and so come first.
            IEnumerable<ObjectRef> references = objectInstance.References;
            if (SortTree)
            {
                references = Mode == HierarchyBrowserModes.SortName
                    ? references.OrderBy(r => r.ObjectInstance == null ? string.Empty : r.ObjectInstance.Name)
                    : references.OrderBy(r => r.ObjectInstance == null ? string.Empty : r.ObjectInstance.TypeName).ThenBy(r => r.ObjectInstance == null ? string.Empty : r.ObjectInstance.Name);
            }
            // ToList fixes the order once before nodes are added.
            foreach (ObjectRef reference in references.ToList())
            {
                // A node is added even for a reference without an instance, but only references
                // with an instance are descended into.
                var child = new ObjectRefNode(reference.ObjectInstance, objectInstance, reference.Node, ShouldAppendType);
                node.Nodes.Add(child);
                // The set holds only the objects on the current path. For a cycle A → B → A, the
                // tree shows A, B and A, and the second A has no children. Because each object is
                // removed again after its subtree is built, an object reached through two separate
                // branches is expanded in both.
                if (reference.ObjectInstance != null && branch.Add(reference.ObjectInstance))
                {
                    AddReferences(child, reference.ObjectInstance, branch);
                    branch.Remove(reference.ObjectInstance);
                }
            }
        }

        private void AddProxyObject(TreeNodeCollection nodes, ITemplateProxyObject proxyObject)
        {
            // A null proxy object still gets a node, but that node has no children.
            var node = new TemplateNode(proxyObject);
            nodes.Add(node);
            if (proxyObject == null)
            {
                return;
            }
            foreach (ITemplateProxyObject child in proxyObject.Children)
            {
                AddProxyObject(node.Nodes, child);
            }
            foreach (KeyValuePair<IObjectInstance, XmlNode> reference in proxyObject.ExternalReferences)
            {
                // External references have no referencer, so the menu never offers Make Local,
                // Insert Wrapper or Remove Reference on them.
                var child = new ObjectRefNode(reference.Key, null, reference.Value, ShouldAppendType);
                node.Nodes.Add(child);
                // Each external reference starts its own branch set.
                AddReferences(child, reference.Key, new HashSet<IObjectInstance> { reference.Key });
            }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Nothing is recorded when navigation is off, or while Navigate is replaying an entry.
        /// Entries ahead of the current one are dropped: with [A, B, C] at index 1, showing D
        /// removes C and leaves [A, B, D] at index 2.
        /// </summary>
        private void Remember(HistoryObject historyObject)
        {
            if (!CanNavigate || m_navigating)
            {
                return;
            }
            m_history.RemoveRange(m_historyIndex + 1, m_history.Count - m_historyIndex - 1);
            m_history.Add(historyObject);
            m_historyIndex = m_history.Count - 1;
            UpdateNavigation();
        }

        /// <summary>
        /// Set by Navigate, so that the ShowHierarchy call it makes does not add a new history
        /// entry.
        /// </summary>
        private bool m_navigating;

        /// <summary>
        /// A step of -1 or 1 that would leave the history is ignored. The index moves before the
        /// item is shown; if the entry gives neither an object nor a template, the tree stays as it
        /// is.
        /// </summary>
        private void Navigate(int step)
        {
            int index = m_historyIndex + step;
            if (index < 0 || index >= m_history.Count)
            {
                return;
            }
            m_historyIndex = index;
            m_navigating = true;
            try
            {
                IObjectInstance objectInstance = m_history[index].GetObjectInstance();
                ITemplate template = m_history[index].GetTemplate();
                if (objectInstance != null)
                {
                    ShowHierarchy(objectInstance);
                }
                else if (template != null)
                {
                    ShowHierarchy(template);
                }
            }
            finally
            {
                m_navigating = false;
            }
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // With three entries at index 1, both buttons are enabled; at index 2, only Back is.
            m_back.Enabled = m_historyIndex > 0;
            m_forward.Enabled = m_historyIndex < m_history.Count - 1;
        }

        #endregion

        #region Menu

        private void OnMenuOpening(object sender, CancelEventArgs e)
        {
            // The menu is cleared and rebuilt on every opening, so it always matches the current
            // node and flags.
            m_menu.Items.Clear();
            TreeNode node = m_treeView.SelectedNode;
            var objectNode = node as ObjectNode;
            var refNode = node as ObjectRefNode;
            // Stays null for template nodes and for reference nodes without an instance, so none
            // of the object entries below are added.
            IObjectInstance objectInstance = objectNode == null ? null : objectNode.ObjectInstance;
            if (objectInstance != null)
            {
                if (CanAudition)
                {
                    m_menu.Items.Add("Audition", null, (s, a) => AuditionObject.Raise(objectInstance));
                    m_menu.Items.Add("Stop", null, (s, a) => StopAuditionObject.Raise(objectInstance));
                }
                if (CanFindInBrowser)
                {
                    m_menu.Items.Add("Find in Browser", null, (s, a) => FindObject.Raise(objectInstance));
                }
                // Offered only below the root, since the root is already the item being shown.
                if (CanNavigate && node.Parent != null)
                {
                    m_menu.Items.Add("Show Hierarchy", null, (s, a) => ShowHierarchy(objectInstance));
                }
                if (CanCheckInOut)
                {
                    // Check Out is disabled while the bank is checked out; Revert is enabled for
                    // either a normal or a local checkout.
                    m_menu.Items.Add("Check Out", null, (s, a) => CheckOut(objectInstance.Bank, false)).Enabled = !objectInstance.Bank.IsCheckedOut;
                    m_menu.Items.Add("Revert", null, (s, a) => Revert(objectInstance.Bank)).Enabled = objectInstance.Bank.IsCheckedOut || objectInstance.Bank.IsLocalCheckout;
                }
                if (CanLocalCheckOut)
                {
                    m_menu.Items.Add("Local Check Out", null, (s, a) => CheckOut(objectInstance.Bank, true)).Enabled = !objectInstance.Bank.IsCheckedOut && !objectInstance.Bank.IsLocalCheckout;
                }
                // Reference edits are offered only on reference nodes whose referencing object
                // exists and is not read-only.
                if (refNode != null && refNode.Referencer != null && !refNode.Referencer.IsReadOnly)
                {
                    if (CanMakeLocal)
                    {
                        m_menu.Items.Add("Make Local", null, (s, a) => MakeLocal(refNode));
                    }
                    if (CanInsertWrapper)
                    {
                        m_menu.Items.Add("Insert Wrapper", null, (s, a) => InsertWrapper(refNode));
                    }
                    if (CanRemoveReference)
                    {
                        m_menu.Items.Add("Remove Reference", null, (s, a) => RemoveReference(refNode));
                    }
                }
                if (CanDelete)
                {
                    m_menu.Items.Add("Delete", null, (s, a) => Delete(objectNode));
                }
            }
            var templateNode = node as TemplateNode;
            if (templateNode != null && templateNode.ProxyObject != null && CanFindInBrowser)
            {
                m_menu.Items.Add("Find in Browser", null, (s, a) => FindTemplate.Raise(templateNode.ProxyObject));
            }
            if (m_plugins.Count > 0)
            {
                if (m_menu.Items.Count > 0)
                {
                    m_menu.Items.Add(new ToolStripSeparator());
                }
                foreach (IRAVEEditorPlugin plugin in m_plugins)
                {
                    // Each menu lambda captures its own plug-in. Plug-ins receive the whole tree,
                    // not only the selected node.
                    IRAVEEditorPlugin editor = plugin;
                    m_menu.Items.Add(editor.GetName(), null, (s, a) => editor.EditNodes(m_treeView));
                }
            }
            // Opening is cancelled when no entry was added, so an empty menu is never shown.
            e.Cancel = m_menu.Items.Count == 0;
        }

        /// <summary>
        /// A double-click does what Find in Browser does, and does nothing when CanFindInBrowser is
        /// off.
        /// </summary>
        private void Find(TreeNode node)
        {
            if (!CanFindInBrowser)
            {
                return;
            }
            var objectNode = node as ObjectNode;
            var templateNode = node as TemplateNode;
            if (objectNode != null && objectNode.ObjectInstance != null)
            {
                FindObject.Raise(objectNode.ObjectInstance);
            }
            else if (templateNode != null && templateNode.ProxyObject != null)
            {
                FindTemplate.Raise(templateNode.ProxyObject);
            }
        }

        /// <summary>
        /// The tree is refreshed only when Checkout reports success; a local checkout passes
        /// isLocal as true.
        /// </summary>
        private void CheckOut(IObjectBank bank, bool isLocal)
        {
            if (bank.Checkout(isLocal))
            {
                AfterBankChange(bank);
            }
        }

        private void Revert(IObjectBank bank)
        {
            if (bank.Revert())
            {
                AfterBankChange(bank);
            }
        }

        /// <summary>
        /// A bank that was checked out or reverted holds new objects: the shown one is looked up
        /// again by name.
        /// </summary>
        private void AfterBankChange(IObjectBank bank)
        {
            // The shown object is looked up again only if it belongs to the changed bank; if the
            // name is no longer found, the old instance is kept. A shown template is only rebuilt.
            if (m_objectInstance != null && m_objectInstance.Bank == bank)
            {
                m_objectInstance = bank.FindObjectInstance(m_objectInstance.Name) ?? m_objectInstance;
            }
            if (m_objectInstance != null || m_template != null)
            {
                Rebuild();
            }
            ChangeListModified.Raise();
        }

        /// <summary>
        /// Gives the referencing object a copy of its own of the referenced object (and of what
        /// that refers to).
        /// </summary>
        private void MakeLocal(ObjectRefNode node)
        {
            // The default name joins the two names: referencer "Car" and referenced "Engine" give
            // "Car_Engine". The prompt repeats while the name collides within the referencer's
            // Episode, and cancelling at any prompt ends without any change.
            frmSimpleInput.InputResult input = frmSimpleInput.GetInput(ParentForm, "Name of the local copy", node.Referencer.Name + "_" + node.ObjectInstance.Name);
            while (!input.HasBeenCancelled && ObjectInstance.CheckForNameAndHashCollision(input.data, node.Referencer.Episode))
            {
                input = frmSimpleInput.GetInput(ParentForm, "That name is already in use or its hash collides. Name of the local copy", input.data);
            }
            if (input.HasBeenCancelled)
            {
                return;
            }
            // The copy is placed in the referencer's virtual folder.
            TypeUtils.MakeReferenceLocal(new ObjectRef(node.ObjectInstance, node.ReferenceNode), node.Referencer, input.data, node.Referencer.VirtualFolderName);
            Rebuild();
        }

        /// <summary>
        /// Puts a new wrapper sound between the referencing object and the referenced one.
        /// </summary>
        private void InsertWrapper(ObjectRefNode node)
        {
            IObjectInstance referencer = node.Referencer;
            IObjectInstance wrapped = node.ObjectInstance;
            // The wrapper is created in the referencer's bank, not in the bank of the wrapped
            // object.
            IObjectInstance wrapper = TypeUtils.CreateSoundWrapperObject(wrapped, referencer.Bank);
            TypeUtils.ReportNewObjectCreated(wrapper);
            // The list position is taken before the reference is removed, so the wrapper can be
            // added at the same place; a result of int.MaxValue is passed on as -1.
            int index = referencer.FindReferenceListIndex(wrapped, node.ReferenceNode);
            referencer.RemoveReference(wrapped, node.ReferenceNode);
            wrapped.RemoveReferencer(referencer);
            // The same XML element is kept, and only its text is changed to name the wrapper, so
            // the referencer's data now points at the wrapper from the old spot.
            node.ReferenceNode.InnerText = wrapper.Name;
            referencer.AddReference(wrapper, node.ReferenceNode, index == int.MaxValue ? -1 : index);
            wrapper.AddReferencer(referencer);
            referencer.MarkAsDirty();
            Rebuild();
        }

        private void RemoveReference(ObjectRefNode node)
        {
            // Both sides of the link are removed, and then the XML element is removed if it still
            // has a parent. The referencer is marked dirty before the tree is rebuilt.
            node.Referencer.RemoveReference(node.ObjectInstance, node.ReferenceNode);
            node.ObjectInstance.RemoveReferencer(node.Referencer);
            if (node.ReferenceNode.ParentNode != null)
            {
                node.ReferenceNode.ParentNode.RemoveChild(node.ReferenceNode);
            }
            node.Referencer.MarkAsDirty();
            Rebuild();
        }

        /// <summary>
        /// A category is deleted through the category delete view, which folds its values into its
        /// sounds; other objects are deleted when nothing refers to them.
        /// </summary>
        private void Delete(ObjectNode node)
        {
            IObjectInstance objectInstance = node.ObjectInstance;
            var parentNode = node.Parent as ObjectNode;
            // The type is compared in upper case, so any casing of "categories" matches.
            if (objectInstance.Type.ToUpper() == "CATEGORIES")
            {
                // A category needs an object node as its parent; the root node, or one under a
                // template, has none.
                if (parentNode == null || parentNode.ObjectInstance == null)
                {
                    ErrorManager.HandleInfo("The top category can't be deleted", false);
                    return;
                }
                // The view model is given DeleteCategory as its delete action; nothing more
                // happens here unless it calls that action.
                new CategoryDeleteViewModel(objectInstance, parentNode.ObjectInstance).DeleteAction = DeleteCategory;
                return;
            }
            if (objectInstance.Referencers.Any(r => !(r is IObjectInstance) || !((IObjectInstance)r).IsAutoGenerated))
            {
                ErrorManager.HandleInfo("Other objects reference " + objectInstance.Name + " - remove these references first", false);
                return;
            }
            // If the bank cannot be checked out, nothing is deleted.
            if (!objectInstance.Bank.TryToCheckout())
            {
                return;
            }
            // After checkout the object is looked up again by name, since the bank may hold new
            // instances. The tree is then updated using the instance the node held.
            objectInstance.Bank.FindObjectInstance(objectInstance.Name).Delete();
            DeleteObjectInstance(objectInstance);
            ChangeListModified.Raise();
        }

        /// <summary>
        /// Deletes a category whose sounds were moved to its parent: it leaves its parent's list of
        /// categories and is deleted with the categories below it.
        /// </summary>
        public void DeleteCategory(IObjectInstance category)
        {
            // Public so that the category delete view can call it through DeleteAction; nothing
            // changes if the checkout fails.
            if (!category.Bank.TryToCheckout())
            {
                return;
            }
            category = category.Bank.FindObjectInstance(category.Name) ?? category;
            // Only referencers of the same type, that is parent categories, are unlinked; other
            // referencers are left alone. ToList is needed because the loops change these
            // collections.
            foreach (IObjectInstance parent in category.Referencers.OfType<IObjectInstance>().Where(o => o.Type == category.Type).ToList())
            {
                foreach (ObjectRef reference in parent.References.Where(r => r.ObjectInstance == category).ToList())
                {
                    parent.RemoveReference(category, reference.Node);
                    category.RemoveReferencer(parent);
                    // The category's XML element is also removed from the parent's data.
                    reference.Node.ParentNode.RemoveChild(reference.Node);
                }
                parent.MarkAsDirty();
            }
            // Child categories are deleted before the category itself.
            DeleteWithChildren(category);
            if (m_objectInstance != null)
            {
                // If the shown object was itself deleted, the lookup returns null and Rebuild
                // leaves the tree empty.
                m_objectInstance = m_objectInstance.Bank.FindObjectInstance(m_objectInstance.Name);
                Rebuild();
            }
            ChangeListModified.Raise();
        }

        /// <summary>
        /// Deletes depth-first: for A with children B and C, where B has a child D, the order is D,
        /// B, C, A. References to other types are not followed.
        /// </summary>
        private static void DeleteWithChildren(IObjectInstance category)
        {
            foreach (ObjectRef reference in category.References.Where(r => r.ObjectInstance != null && r.ObjectInstance.Type == category.Type).ToList())
            {
                DeleteWithChildren(reference.ObjectInstance);
            }
            category.Delete();
        }

        #endregion
    }
}

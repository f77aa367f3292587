/*
 * Keeps a WinForms tree of object banks in step with the bank files and the user's actions on
 * them. Bank file paths become folder and bank nodes, and static recursive searches find bank,
 * sound and folder nodes by object, name, episode, first letter or mute/solo entry. The expanded
 * state of the tree can be written to XML elements and replayed, which CheckOut does around
 * rebuilding a bank's nodes. Checkout, delete and name-collapsing act on the shared m_treeView,
 * and checkout and bank deletion then raise m_changelistModified. MakeLocalOnTree copies a
 * reference tree under new names, with a shared table that keeps repeated references pointing at
 * one copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using rage.ToolLib;
using Rave.Controls.Forms;
using Rave.Controls.Forms.Docking;
using Rave.Instance;
using Rave.MuteSoloManager.Model;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Solvitra.AssetManager.Interfaces;
using BaseNode = Rave.ObjectBrowser.Infrastructure.Nodes.BaseNode;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Nodes;
using WaveContainerNode = Rave.WaveBrowser.Infrastructure.Nodes.WaveContainerNode;

namespace Rave.ObjectBrowser
{
    /// <summary>
    /// This class contains the code for the ObjectBrowser control. This control contains all the methods that
    /// are required by the user interface to operate the bank and object xml files.
    /// </summary>
    public partial class ctrlObjectBrowser : DockableWFControl, IObjectBrowser
    {
        /// <summary>
        /// Walks the whole subtree depth-first and calls EnsureVisible on each bank node whose bank
        /// is checked out, which expands that node's ancestors so the bank shows; the bank node
        /// itself is not expanded.
        /// </summary>
        static void ExpandCheckedOutStores(TreeNode node)
        {
            SoundBankNode asBankNode = node as SoundBankNode;
            if (asBankNode != null)
            {
                if (asBankNode.ObjectBank.IsCheckedOut)
                {
                    asBankNode.EnsureVisible();
                }
            }
            foreach (TreeNode childNode in node.Nodes)
            {
                ExpandCheckedOutStores(childNode);
            }
        }

        #region Static Methods

        /// <summary>
        /// Replays a state saved by SaveTreeState: each XML child element is matched to the first
        /// tree node whose text, stripped the same way, equals the element name. Only elements that
        /// have children cause an expand and a recursive descent, because SaveTreeState writes
        /// child elements only for expanded nodes.
        /// </summary>
        private static void ExpandTree(XmlNode nodeState, TreeNodeCollection treeNodes)
        {
            foreach (XmlNode child in nodeState.ChildNodes)
            {
                foreach (TreeNode treeNode in treeNodes)
                {
                    // Removes every run of characters other than letters, digits, underscore and
                    // hyphen, e.g. "Weapons (3)" becomes "Weapons3", so the text can match an XML
                    // element name.
                    string strippedTreeNode = Regex.Replace(treeNode.Text, @"[^\w-]+", string.Empty);
                    if (child.Name == strippedTreeNode)
                    {
                        if (child.HasChildNodes)
                        {
                            treeNode.Expand();
                            ExpandTree(child, treeNode.Nodes);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for the bank node holding this exact bank instance, compared by
        /// reference; returns the first match or null.
        /// </summary>
        static SoundBankNode FindObjectBankNode(IObjectBank xmlBank, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                SoundBankNode soundBankNode = node as SoundBankNode;
                if (soundBankNode != null && soundBankNode.ObjectBank == xmlBank)
                {
                    return soundBankNode;
                }

                soundBankNode = FindObjectBankNode(xmlBank, node.Nodes);
                if (soundBankNode != null && soundBankNode.ObjectBank == xmlBank)
                {
                    return soundBankNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at the bank's direct children and one level below them, using the exact
        /// SoundNode type, so deeper nodes or SoundNode subclasses are not matched. When nothing
        /// matches, an info message is shown and null is returned.
        /// </summary>
        internal static SoundNode FindSoundNode(SoundBankNode sbn, string name)
        {
            foreach (TreeNode node in sbn.Nodes)
            {
                if (node.GetType() == typeof (SoundNode))
                {
                    SoundNode soundNode = (SoundNode) node;
                    if (soundNode.ObjectInstance.Name == name)
                    {
                        return soundNode;
                    }
                }
                else
                {
                    foreach (TreeNode childNode in node.Nodes)
                    {
                        if (childNode.GetType() == typeof (SoundNode))
                        {
                            SoundNode soundNode = (SoundNode) childNode;
                            if (soundNode.ObjectInstance.Name == name)
                            {
                                return soundNode;
                            }
                        }
                    }
                }
            }
            Rave.Utils.ErrorManager.HandleInfo("Object " + name + " is no longer in " + sbn.ObjectBank.Name);
            return null;
        }

        /// <summary>
        /// Searches below each root node for the first node whose text matches exactly and
        /// case-sensitively; FindTreeNodeHelper compares only descendants, so the root nodes' own
        /// text is never tested.
        /// </summary>
        public static TreeNode FindTreeNode(TreeView tree, string nodeText)
        {
            foreach (TreeNode node in tree.Nodes)
            {
                TreeNode foundNode = FindTreeNodeHelper(node, nodeText);
                if (null != foundNode)
                {
                    return foundNode;
                }
            }
            return null;
        }

        private static TreeNode FindTreeNodeHelper(TreeNode root, string nodeText)
        {
            foreach (TreeNode node in root.Nodes)
            {
                if (node.Text == nodeText)
                {
                    return node;
                }

                TreeNode foundNode = FindTreeNodeHelper(node, nodeText);
                if (null != foundNode)
                {
                    return foundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first node, depth-first, whose text starts with the character or with the
        /// value 32 below it. For a lower-case ASCII letter that is its upper-case form, e.g. 'a'
        /// (97) also matches 'A' (65).
        /// </summary>
        private static TreeNode FindTreeNodeHelper(TreeNode root, char character)
        {
            if (root == null || root.Nodes == null)
                return null;
            
            foreach (TreeNode node in root.Nodes)
            {   
                if (node.Text.First() == character || node.Text.First() == character - 32)
                {
                    return node;
                }

                TreeNode foundNode = FindTreeNodeHelper(node, character);
                if (null != foundNode)
                {
                    return foundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first sound node whose object name, bank name and bank episode all match
        /// exactly and case-sensitively.
        /// </summary>
        private static SoundNode FindObjectNodeWithObjectName(string episode, string bank, string objName, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                SoundNode soundNode = node as SoundNode;
                if (soundNode != null && soundNode.ObjectInstance.Name.Equals(objName) && soundNode.ObjectInstance.Bank.Name.Equals(bank) && soundNode.ObjectInstance.Bank.Episode.Equals(episode))
                {
                    return soundNode;
                }

                soundNode = FindObjectNodeWithObjectName(episode, bank, objName, node.Nodes);
                if (soundNode != null && soundNode.ObjectInstance.Name.Equals(objName) && soundNode.ObjectInstance.Bank.Name.Equals(bank) && soundNode.ObjectInstance.Bank.Episode.Equals(episode))
                {
                    return  soundNode;
                }
            }
            return null;
        }


        /// <summary>
        /// The object name must match exactly, while the episode is compared ignoring case after
        /// the given episode has its underscores removed and is trimmed, e.g. "EP_1 " is compared
        /// as "EP1".
        /// </summary>
        private static SoundNode FindObjectNodeWithObjectName(string name, string episode, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                SoundNode soundNode = node as SoundNode;
                if (soundNode != null && soundNode.ObjectInstance.Name.Equals(name) && soundNode.ObjectInstance.Episode.Equals(episode.Replace("_", string.Empty).Trim(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return soundNode;
                }

                soundNode = FindObjectNodeWithObjectName(name, episode, node.Nodes);
                if (soundNode != null)
                {
                    return soundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the trimmed name only, ignoring case, and returns the first such node
        /// depth-first regardless of bank or episode.
        /// </summary>
        private static SoundNode FindObjectNodeWithObjectName(string name, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                SoundNode soundNode = node as SoundNode;
                if (soundNode != null && soundNode.ObjectInstance.Name.Equals(name.Trim(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return soundNode;
                }

                soundNode = FindObjectNodeWithObjectName(name, node.Nodes);
                if (soundNode != null)
                {
                    return soundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every matching node rather than the first one: a node matches when its object's
        /// name and type name both equal the mute/solo entry's, and the search continues into each
        /// node's children even after a match.
        /// </summary>
        private static void FindObjectNodeWithMuteSolo(MuteSoloObject muteSolo, TreeNodeCollection nodes, List<SoundNode> soundNodeList)
        {
            foreach (TreeNode node in nodes)
            {
                SoundNode soundNode = node as SoundNode;
                if (soundNode != null && soundNode.ObjectInstance.Name.Equals(muteSolo.Name) && soundNode.ObjectInstance.TypeName.Equals(muteSolo.TypeName))
                {
                    soundNodeList.Add(soundNode);
                }

                FindObjectNodeWithMuteSolo(muteSolo, node.Nodes, soundNodeList);
            }
        }


        /// <summary>
        /// Tests the drag data for the four wave container formats in the listed order and returns
        /// the first one present, cast to WaveContainerNode, or null when none is present.
        /// </summary>
        private static WaveContainerNode FindWaveContainerNode(IDataObject data)
        {
            Type[] types = new[] {typeof (BankFolderNode), typeof (BankNode), typeof (PackNode), typeof (WaveFolderNode)};

            return (from type in types.Where(data.GetDataPresent) select (WaveContainerNode) data.GetData(type)).FirstOrDefault();
        }

        #endregion // Static Methods

        #region Methods

        /// <summary>
        /// Turns the bank's file path into a chain of tree nodes below the object XML root. E.g. if
        /// FilePath "X:/Objects/Sfx/Guns.xml" and ObjectXmlPath "X:\Objects\" are given, the
        /// relative path "SFX\GUNS.XML" gives segments "SFX" and "GUNS.XML". Existing nodes are
        /// reused when their text equals the upper-cased segment, missing middle segments become
        /// FolderNodes, and a SoundBankNode is added only when the last segment has no node yet.
        /// </summary>
        private void AddNodesForBank(IObjectBank bank)
        {
            // The path is upper-cased and its forward slashes turned into backslashes so that it
            // matches the upper-cased root and can be split on backslashes.
            string path = bank.FilePath.ToUpper().Replace("/", @"\");
            path = path.ToUpper().Replace(Configuration.ObjectXmlPath.ToUpper(), string.Empty);
            string[] folders = path.Split('\\');
            TreeNodeCollection nodes = m_treeView.Nodes;
            for (int i = 0; i < folders.Length; i++)
            {
                bool found = false;
                foreach (TreeNode node in nodes)
                {
                    if (folders[i] == node.Text)
                    {
                        nodes = node.Nodes;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    if (i == folders.Length - 1)
                    {
                        SoundBankNode sbn = new SoundBankNode(bank, m_objectTypeIconTable);
                        sbn.BankStatusChanged += SoundBankNode_OnBankStatusChanged;
                        nodes.Add(sbn);
                    }
                    else
                    {
                        // Builds the folder's path from the segments up to and including this one,
                        // each followed by a backslash, e.g. "SFX\" for the first folder.
                        string absPath = string.Empty;
                        for (int j = 0; j <= i; j++)
                        {
                            absPath += folders[j] + "\\";
                        }
                        FolderNode folderNode = new FolderNode(folders[i],
                                                               Configuration.ObjectXmlPath + absPath,
                                                               bank.Episode,
                                                               bank.Type,
                                                               m_objectTypeIconTable);
                        nodes.Add(folderNode);
                        nodes = folderNode.Nodes;
                    }
                }
            }
        }

        /// <summary>
        /// Checks out, or with isLocal locally locks, each selected bank that is not already
        /// checked out. Banks that fail a precondition are skipped with a message, while a failed
        /// Lock or Checkout ends the method at once. m_changelistModified is raised after the loop
        /// even when no bank changed.
        /// </summary>
        private void CheckOut(bool isLocal)
        {
            foreach (BaseNode node in m_treeView.SelectedItems)
            {
                SoundBankNode soundBankNode = node as SoundBankNode;
                if (soundBankNode != null)
                {
                    if (soundBankNode.ObjectBank.IsCheckedOut)
                        continue;

                    bool isLocalLocked = soundBankNode.ObjectBank.IsLocalCheckout;

                    // Turning a local lock into a real checkout needs the local file to be the
                    // latest revision and any unsaved changes to be saved first; when either fails
                    // or the user cancels, this bank is skipped.
                    if (isLocalLocked && !isLocal)
                    {
                        IAssetManager assetManager = RaveInstance.AssetManager;
                        if (!assetManager.HaveLatest(soundBankNode.ObjectBank.FilePath))
                        {
                            MessageBox.Show("Bank has been updated remotely since it was locally locked. Please revert '" + soundBankNode.ObjectBank.Name + "' before checking it out.", "Cannot Lock Bank", MessageBoxButtons.OK);
                            continue;
                        }
                        if (soundBankNode.ObjectBank.IsDirty)
                        {
                            if (MessageBox.Show("Changes to bank must be saved before checking out - save changes now?", "Save Changes", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                            {
                                continue;
                            }

                            if (!soundBankNode.ObjectBank.Save())
                            {
                                Rave.Utils.ErrorManager.HandleError("Failed to save changes to bank - unable to checkout: " + soundBankNode.ObjectBank.FilePath);
                                continue;
                            }
                        }   
                    }

                    var lockedState = soundBankNode.ObjectBank.GetLockedStatus();

                    // A null status means the lock state could not be read, so the bank is
                    // skipped.
                    if (lockedState == null)
                    {
                        Rave.Utils.ErrorManager.HandleInfo("Failed to check out " + soundBankNode.ObjectBank.Name + " bank - there was a Perforce error determining the locked status of the bank.");
                        continue;
                    }

                    // Only a real checkout is stopped by another user's lock; a local lock goes
                    // ahead regardless.
                    if (!isLocal &&  lockedState.IsLocked && !lockedState.IsLockedByMe)
                    {
                        Rave.Utils.ErrorManager.HandleInfo(soundBankNode.ObjectBank.Name + " bank is currently locked by " + lockedState.Owner);
                        continue;
                    }

                    // The expansion state is saved before the bank's sound nodes are recreated,
                    // and ExpandTree is called afterwards with the same node collection.
                    SaveTreeState(m_treeView.LastSelectedNode.Nodes);
                    
                    // A bank that is locally locked is promoted with Lock; every other case goes
                    // through Checkout with the requested mode.
                    if (isLocalLocked && !isLocal)
                    {
                        if (!soundBankNode.ObjectBank.Lock())
                        {
                            // A failed lock or checkout stops the whole loop, so m_changelistModified is not raised
                            // for banks already done.
                            return;
                        }
                    }
                    else
                    {
                        if (!soundBankNode.ObjectBank.Checkout(isLocal))
                        {
                            return;
                        }
                    }
                    soundBankNode.RecreateSoundNodes();
                    ExpandTree(m_treeView.LastSelectedNode.Nodes);
                }
            }

            m_changelistModified.Raise();
        }

        private void CollapseNames(bool collapse)
        {
            // m_collapse is true when names are to be shortened.
            m_collapse = collapse;
            // BeginUpdate and EndUpdate hold back redrawing while DoCollapse renames the whole
            // tree.
            m_treeView.BeginUpdate();
            DoCollapse(m_treeView.Nodes);
            m_treeView.EndUpdate();
        }

        /// <summary>
        /// Deletes each selected node according to its exact type; root nodes, which have no
        /// parent, are skipped. A blocking reference found for an object or a bank ends the whole
        /// method with return, so the nodes after it are not processed, while a non-empty folder is
        /// only skipped with continue.
        /// </summary>
        private void DeleteItemsFromTree(ArrayList nodes)
        {
            foreach (BaseNode node in nodes)
            {
                if (node.Parent != null)
                {
                    if (node.GetType() == typeof (SoundNode))
                    {
                        var objectNode = (SoundNode)node;

                        foreach (IReferencable referencer in objectNode.ObjectInstance.Referencers)
                        {
                            var obj = referencer as IObjectInstance;
                            var template = referencer as ITemplate;

                            if (obj != null && !obj.IsAutoGenerated || template != null)
                            {
                                Rave.Utils.ErrorManager.HandleInfo("Other objects reference " + objectNode.ObjectInstance.Name + " - remove these references first");
                                return;
                            }
                        }

                        // TryToCheckOutBank takes the node by ref and may hand back a different
                        // node or null; the object is deleted only when the checkout succeeds and
                        // a node remains.
                        if (!TryToCheckOutBank(ref objectNode) || objectNode == null)
                        {
                            continue;
                        }

                        objectNode.ObjectInstance.Delete();
                        objectNode.Remove();

                        m_deleteObject.Raise(objectNode.ObjectInstance);
                    }
                    else if (node.GetType() == typeof (SoundBankNode))
                    {
                        var bankNode = (SoundBankNode)node;

                        foreach (IObjectInstance instance in bankNode.ObjectBank.ObjectInstances)
                        {
                            foreach (IReferencable referencer in instance.Referencers)
                            {
                                var obj = referencer as IObjectInstance;
                                var template = referencer as ITemplate;

                                if (obj != null && !ReferenceEquals(obj.Bank, bankNode.ObjectBank) && !obj.IsAutoGenerated)
                                {
                                    Rave.Utils.ErrorManager.HandleInfo("The bank to be deleted contains at least one object that is referenced by an object in another bank - remove this reference first\n\n" + instance.Name + " is referenced by " + obj.Name + " in bank " + obj.Bank.Name);
                                    return;
                                }

                                if (null != template)
                                {
                                    Rave.Utils.ErrorManager.HandleInfo("The bank to be deleted contains at least one object that is referenced by a template - remove this reference first\n\n" + instance.Name + " is referenced by " + template.Name + " in bank " + template.TemplateBank.Name);
                                    return;
                                }
                            }
                        }

                        const string message = "Are you sure you want to delete {0} and all objects within it?";
                        string[] parameters = new string[]
                                {
                                    bankNode.ObjectBank.Name,
                                };

                        // An empty bank is deleted without asking; otherwise the user must answer
                        // Yes.
                        if(bankNode.ObjectBank.ObjectInstances.Count == 0 || Rave.Utils.ErrorManager.HandleQuestion(string.Format(message,parameters), MessageBoxButtons.YesNo, DialogResult.Yes) == DialogResult.Yes)
                        {
                            bankNode.ObjectBank.Delete(true);

                            bankNode.Remove();
                            xmlBankManager.RemoveBank(bankNode.ObjectBank);

                            m_changelistModified.Raise();
                        }
                    }
                    else if (node.GetType() == typeof (FolderNode))
                    {
                        // Only an empty folder is deleted; its local directory is removed and the
                        // node is taken out of the tree even if the directory delete throws, the
                        // error being reported.
                        if (node.Nodes.Count != 0)
                        {
                            Rave.Utils.ErrorManager.HandleInfo("Folder " + node.Text + " is not empty");
                            continue;
                        }

                        var folderNode = (FolderNode)node;
                        try
                        {
                            Directory.Delete(RaveInstance.AssetManager.GetLocalPath(folderNode.GetFullPath()));
                        }
                        catch (Exception e)
                        {
                            Rave.Utils.ErrorManager.HandleError(e);
                        }
                        folderNode.Remove();
                    }
                    else if (node.GetType() == typeof (VirtualFolderNode))
                    {
                        var virtualFolderNode = (VirtualFolderNode)node;
                        // A virtual folder's parent is cast directly to SoundBankNode, so it must
                        // be a bank node.
                        var bankNode = (SoundBankNode)virtualFolderNode.Parent;
                        // Works on a snapshot of the bank's objects, so the loops run over a fixed
                        // set while instances are deleted.
                        var bankInstances = new List<IObjectInstance>(bankNode.ObjectBank.ObjectInstances);
                        var anyKept = false;
                        if (TryToCheckOutBank(bankNode))
                        {
                            // An object stays when an object outside the folder, or one that stays, references it.
                            var keptInstances = new HashSet<IObjectInstance>();
                            bool keptGrew = true;
                            // Repeats passes until one adds nothing, so being kept spreads along
                            // chains of references. E.g. if C outside the folder references B and
                            // B references A, both in the folder, one pass keeps B and the same or
                            // a later pass keeps A because its referencer B is kept. Only
                            // referencers that are object instances count here.
                            while (keptGrew)
                            {
                                keptGrew = false;
                                foreach (IObjectInstance instance in bankInstances)
                                {
                                    if (instance.VirtualFolderName == virtualFolderNode.ObjectName && !keptInstances.Contains(instance)
                                        && instance.Referencers.OfType<IObjectInstance>().Any(refObj => keptInstances.Contains(refObj)
                                            || !ReferenceEquals(refObj.Bank, bankNode.ObjectBank)
                                            || refObj.VirtualFolderName != virtualFolderNode.ObjectName))
                                    {
                                        keptInstances.Add(instance);
                                        keptGrew = true;
                                    }
                                }
                            }

                            foreach (IObjectInstance instance in bankInstances)
                            {
                                // An object in the folder is deleted only when none of its object
                                // referencers is kept, lies in another bank or sits outside this
                                // folder; otherwise anyKept is set.
                                if (instance.VirtualFolderName == virtualFolderNode.ObjectName)
                                {
                                    bool allReferencesToThisObjectWereMoved = true;
                                    foreach (var refer in instance.Referencers)
                                    {
                                        var refObj = refer as IObjectInstance;

                                        if (null != refObj
                                            && (keptInstances.Contains(refObj)
                                                || (!ReferenceEquals(refObj.Bank, bankNode.ObjectBank))
                                                || (refObj.VirtualFolderName != virtualFolderNode.ObjectName)))
                                        {
                                            // Object is referenced by another object; leave it in the tree
                                            allReferencesToThisObjectWereMoved = false;
                                            break;
                                        }
                                    }

                                    if (allReferencesToThisObjectWereMoved)
                                    {
                                        instance.Delete();

                                        foreach (SoundNode child in virtualFolderNode.Nodes)
                                        {
                                            if (ReferenceEquals(child.ObjectInstance, instance))
                                            {
                                                // The loop breaks right after removing the matching
                                                // child node, so the node collection is not
                                                // enumerated again after it has changed.
                                                child.Remove();
                                                m_deleteObject.Raise(child.ObjectInstance);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        anyKept = true;
                                    }
                                }
                            }

                            // anyKept is set when an object was kept.
                            if (anyKept)
                            {
                                Rave.Utils.ErrorManager.HandleInfo("Some objects within the virtual folder " + virtualFolderNode.Text + " are referenced by other objects and/or templates; these objects have not been deleted");
                            }
                            else if (virtualFolderNode.Nodes.Count == 0)
                            {
                                try
                                {
                                    virtualFolderNode.Remove();
                                }
                                catch (Exception e)
                                {
                                    Debug.WriteLine(e.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }

    	/// <summary>
    	/// Relies on every non-root node and its parent being BaseNodes. When collapsing, a node
    	/// whose object name starts with its parent's object name and differs from it shows only
    	/// the remainder, e.g. parent "GUN" and child "GUN_SHOT" gives "..._SHOT"; when not
    	/// collapsing each non-root node's text is reset.
    	/// </summary>
    	private void DoCollapse(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Parent != null)
                {
                    var baseNode = node as BaseNode;
                    string s = baseNode.ObjectName;
                    string parent = (baseNode.Parent as BaseNode).ObjectName;
                    if (!m_collapse)
                    {
                        baseNode.ResetText();
                    }
                    else if (s.StartsWith(parent) && s != parent)
                    {
                        baseNode.Text = "..." + s.Substring(parent.Length);
                    }
                }
                m_treeView.BeginUpdate();
                DoCollapse(node.Nodes);
                m_treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Expands every node down the tree but stops at bank nodes of the exact SoundBankNode
        /// type, neither expanding them nor descending into them.
        /// </summary>
        private void ExpandEverythingExceptBankNodes(TreeNodeCollection nodes)
        {
            m_treeView.BeginUpdate();

            foreach (TreeNode node in nodes)
            {
                if (node.GetType() == typeof(SoundBankNode))
                    continue;

                node.Expand();
                ExpandEverythingExceptBankNodes(node.Nodes);                
            }
            
            m_treeView.EndUpdate();
        }

		/// <summary>
		/// Turns each same-type reference of parentObj into a local copy named from newBaseName,
		/// then repeats for the copy's own references. processed maps each original object to its
		/// copy, so an object reached again, including through a cycle, is relinked to the existing
		/// copy instead of being copied again. The loop runs over a snapshot of References because
		/// the repeated case removes entries from the live list.
		/// </summary>
		private static void MakeLocalOnTree(IObjectInstance parentObj, string baseName, string newBaseName, Hashtable processed)
		{
			List<ObjectRef> list = new List<ObjectRef>();
			list.AddRange(parentObj.References.ToArray());

			// Copies go into the parent's virtual folder, or into "<parent name>_COMPONENTS" when
			// the parent has none.
			string vfName = parentObj.VirtualFolderName;
			if (vfName == null)
			{
				vfName = parentObj.Name + "_COMPONENTS";
			}

			foreach (ObjectRef objRef in list)
			{	// the normal case - references to other new sounds, rename copies with new base name
				// References to objects of a different type definition set are left pointing at
				// the originals.
				if (objRef.ObjectInstance.TypeDefinitions != parentObj.TypeDefinitions)
					continue;

				if (!processed.ContainsKey(objRef.ObjectInstance))  // not copied yet..
				{
                    // E.g. with baseName "GUN" and newBaseName "RIFLE", "GUN_SHOT" becomes
                    // "RIFLE_SHOT", while "CLICK", which lacks the base name, becomes
                    // "RIFLE_CLICK".
                    string localName = objRef.ObjectInstance.Name.Contains(baseName)
                         ? objRef.ObjectInstance.Name.Replace(baseName, newBaseName)
						 : newBaseName + "_" + objRef.ObjectInstance.Name;

					
					// check if sounds with the same name exists already
					// in such case append a numeric suffix to the name, e.g. _2
					int newNameIndex = 2;
					string newUniqueName = localName;
					// If "RIFLE_SHOT" is already taken the names tried are "RIFLE_SHOT_2", then
					// "RIFLE_SHOT_3", and so on until a free one is found.
					while (parentObj.ObjectLookup.ContainsKey(newUniqueName))
					{
						newUniqueName = localName + "_" + newNameIndex;
						newNameIndex++;
					}
					localName = newUniqueName;



					string newVFName = vfName;
					// A source object's own virtual folder is renamed or prefixed the same way as
					// object names, e.g. "GUN_PARTS" becomes "RIFLE_PARTS".
					if (objRef.ObjectInstance != null && !string.IsNullOrEmpty(objRef.ObjectInstance.VirtualFolderName))
					{
						string sourceVF = objRef.ObjectInstance.VirtualFolderName;
						if (sourceVF.Contains(baseName))
						{
							newVFName = sourceVF.Replace(baseName, newBaseName);
						}
						else
						{
							newVFName = string.Format("{0}_{1}", newBaseName, sourceVF);
						}
					}

					IObjectInstance newObjInstance = TypeUtils.MakeReferenceLocal(objRef, parentObj, localName, newVFName);
					// The copy is recorded before recursing, so references back to this object
					// during the recursion take the repeated-reference branch.
					processed.Add(objRef.ObjectInstance, newObjInstance);
					MakeLocalOnTree(newObjInstance, baseName, newBaseName, processed);
				}
				else   // Repeated reference use same new object!
				{
					// Points the existing XML reference at the earlier copy: the old link is
					// removed in both directions, the node's text is changed to the copy's name
					// and the reference is added again with index -1.
					IObjectInstance newObjInstance = (IObjectInstance)processed[objRef.ObjectInstance];
					XmlNode originalReferenceNode = objRef.Node;

					parentObj.RemoveReference(objRef.ObjectInstance, objRef.Node);
					objRef.ObjectInstance.RemoveReferencer(parentObj);
					newObjInstance.AddReferencer(parentObj);

					originalReferenceNode.InnerText = newObjInstance.Name;      // Change to new object

					parentObj.AddReference(newObjInstance, originalReferenceNode, -1);

					parentObj.References.Remove(objRef);
					continue;
				}
			}

			// The parent is marked dirty once after all its references have been handled, copied
			// or relinked.
			parentObj.MarkAsDirty();
		}

        /// <summary>
        /// Writes one XML element per tree node, named from the node text with the same stripping
        /// as ExpandTree uses, and recurses only into expanded nodes. A collapsed node therefore
        /// gets an empty element, which ExpandTree does not expand.
        /// </summary>
        private static void SaveTreeState(XmlNode parentNode, TreeNodeCollection treeNodes)
        {
            foreach (TreeNode node in treeNodes)
            {
                string strippedNode = Regex.Replace(node.Text, @"[^\w-]+", string.Empty);
                XmlNode treeNode = parentNode.OwnerDocument.CreateElement(strippedNode);
                parentNode.AppendChild(treeNode);
                if (node.IsExpanded)
                {
                    SaveTreeState(treeNode, node.Nodes);
                }
            }
        }

        #endregion // Methods
    }
}

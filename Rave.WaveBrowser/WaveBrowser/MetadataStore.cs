using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Actions;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// Base class for data transfer and visual representation of wavebrowser entries
    /// </summary>
    public class MetadataStore
    {
        private readonly IWaveBrowser m_waveBroswer;
        private XDocument m_document;

        #region Constructors
        public MetadataStore(IWaveBrowser waveBrowser)
        {
            this.m_waveBroswer = waveBrowser;
            m_document = new XDocument();
            m_document.Add(new XElement("LocalWaveChanges"));
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the document containing the xml that record the wave tags
        /// </summary>
        public XDocument Document
        {
            get
            {
                return m_document;
            }
            set
            {
                m_document = value;
            }
        }
        #endregion //Properties

        #region Public Functions
        /// <summary>
        /// Uses the xml tree to create the correct display tags
        /// </summary>
        public void ApplyToVisualTree(TreeView tree, IActionLog log, string platform)
        {
            // The empty path means top-level elements use their bare name as the path that tree
            // nodes are matched against.
            ApplyToVisualTree("", Document.Root.Elements(), tree.Nodes, log, platform);
        }

        /// <summary>
        /// Records this stores changes in the pending changes
        /// </summary>
        public virtual void Combine(MetadataStore store)
        {
            //Loop over all local changes
            Combine(Document.Root, store.Document.Root);
        }

        /// <summary>
        /// Creates a treenode of each xml node
        /// </summary>
        public void CreateVisualTree(TreeView tree, IActionLog log, string platform)
        {
            CreateVisualTree("", Document.Root.Elements(), tree.Nodes, log, platform);
        }

        /// <summary>
        /// Finds a value for a tag by path
        /// </summary>
        public string FindTagValue(string tagPath)
        {
            XElement node = FindNodeFromPath(tagPath);
            // Only tag elements yield a value. A path that resolves to a wave or a folder returns
            // null, just as a missing path does.
            if (node == null || node.Name != Globals.TagElementName) return null;
            XAttribute value = node.Attribute(Globals.ElementValueAttributeName);
            return value != null ? value.Value : null;
        }

        /// <summary>
        /// Gets a list of all the pack names in the current document
        /// </summary>
        /// <returns>All the packnames</returns>
        public List<string> GetPackNames()
        {
            // This returns null rather than an empty list when the document has no root, so
            // callers must check for both. Entries without a name attribute are left out.
            if (Document.Root == null) return null;
            return Document.Root.Elements().Select(
                pack => new { pack = pack, nameAttrib = pack.Attribute(Globals.ElementNameAttributeName) }).Where(a =>
                    a.nameAttrib != null).Select(a => a.nameAttrib.Value).ToList();
        }

        /// <summary>
        /// Records a pending addition of a pack folder
        /// </summary>
        public void RecordAddPackFolder(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.PackFolderElementName, Globals.AddOperation, externalStores);
        }

        /// <summary>
        /// Records a pending addition of a bank
        /// </summary>
        public void RecordAddedBank(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.BankElementName, Globals.AddOperation, externalStores);
        }

        /// <summary>
        /// Records a pending addition of a bank folder
        /// </summary>
        public void RecordAddedBankFolder(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.BankFolderElementName, Globals.AddOperation, externalStores);
        }

        /// <summary>
        /// Records a pending addition of a pack
        /// </summary>
        public void RecordAddedPack(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.PackElementName, Globals.AddOperation, externalStores);
        }

        /// <summary>
        /// Records a pending addition of a preset
        /// </summary>
        public void RecordAddedPreset(string presetPath, string presetValue, MetadataStore[] externalStores)
        {
            // The preset value is not stored. Only the add operation is recorded for the path.
            SetObjectOperation(presetPath, Globals.PresetElementName, Globals.AddOperation, externalStores);
        }

        /// <summary>
        /// Records a pending tag change
        /// </summary>
        public void RecordAddedTag(string tagPath, string tagValue,MetadataStore[] externalStores)
        {
            Recordtag(tagPath, tagValue, externalStores, Globals.AddOperation);
        }

        /// <summary>
        /// Records a pending addition of a wave
        /// </summary>
        public void RecordAddedWave(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.WaveElementName, Globals.AddOperation, externalStores);
        }

        /// <summary>
        /// Records a pending addition of a wave folder
        /// </summary>
        public void RecordAddedWaveFolder(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.WaveFolderElementName, Globals.AddOperation, externalStores);
        }

        /// <summary>
        /// Records a tag that has been modified
        /// </summary>
        public void RecordModifiedTag(string tagPath, string tagValue, MetadataStore[] externalStores)
        {
            Recordtag(tagPath, tagValue, externalStores, Globals.ModifyOperation);
        }

        /// <summary>
        /// Records a wave that has been modified
        /// </summary>
        public void RecordModifiedWave(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.WaveElementName, Globals.ModifyOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a bank
        /// </summary>
        public void RecordRemovedBank(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.BankElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a bank folder
        /// </summary>
        public void RecordRemovedBankFolder(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.BankFolderElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a pack
        /// </summary>
        public void RecordRemovedPack(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.PackElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a pack folder
        /// </summary>
        public void RecordRemovedPackFolder(string path, MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.PackFolderElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a preset
        /// </summary>
        public void RecordRemovedPreset(string presetPath, MetadataStore[] externalStores)
        {
            SetObjectOperation(presetPath, Globals.PresetElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a tag
        /// </summary>
        public void RecordRemovedTag(string tagPath,MetadataStore[] externalStores)
        {
            SetObjectOperation(tagPath, Globals.TagElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a wave
        /// </summary>
        public void RecordRemovedWave(string path,MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.WaveElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Records a pending removal of a wave folder
        /// </summary>
        public void RecordRemovedWaveFolder(string path,MetadataStore[] externalStores)
        {
            SetObjectOperation(path, Globals.WaveFolderElementName, Globals.RemoveOperation, externalStores);
        }

        /// <summary>
        /// Saves the xml document to the specified path
        /// </summary>
        public virtual bool SaveXml(string path)
        {
            try
            {
                Document.Save(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion //Public Functions

        #region Private Functions
        /// <summary>
        /// Returns an element at the specified path
        /// </summary>
        private static XElement FindNodeFromPath(string path, XElement parent)
        {
            // Empty segments, from leading, doubled or trailing backslashes, are skipped, so
            // "\PackA\\BankB\" finds the same element as "PackA\BankB". Names are compared in
            // upper case, so this lookup ignores case.
            string[] nodeNames = path.Split('\\');
            var currentNode = parent;
            foreach (var t in nodeNames)
            {
                if (t.Length <= 0) continue;
                string nodeName = t.ToUpper();
                bool foundNode = false;
                foreach (XElement node in currentNode.Elements())
                {
                    var nameAttrib = node.Attribute(Globals.ElementNameAttributeName);
                    if (nameAttrib == null || !nameAttrib.Value.ToUpper().Equals(nodeName)) continue;
                    currentNode = node;
                    foundNode = true;
                    break;
                }
                // One missing segment makes the whole lookup fail. An empty path returns the
                // parent itself.
                if (!foundNode) return null;
            }
            return currentNode;
        }

        /// <summary>
        /// Changes the visual treenode states
        /// </summary>
        private void ApplyToVisualTree(string path, IEnumerable<XElement> xmlElements, TreeNodeCollection treeNodes, IActionLog log, string platform)
        {
            foreach (XElement xmlNode in xmlElements)
            {
                XAttribute nameAttrib = xmlNode.Attribute(Globals.ElementNameAttributeName);
                XAttribute valueAttrib = xmlNode.Attribute(Globals.ElementValueAttributeName);
                if (nameAttrib == null) continue;
                string treeNodeName = nameAttrib.Value;
                string elementPath = path.Equals("") ? treeNodeName : (path + "\\" + treeNodeName);
                // Tree nodes are matched by their full object path, so the path built above must
                // use the same backslash form as GetObjectPath. Every node in the collection must
                // be an EditorTreeNode, or the Cast throws.
                EditorTreeNode treeNode = treeNodes.Cast<EditorTreeNode>().FirstOrDefault(tn => tn.GetObjectPath().Equals(elementPath));
                XAttribute operationAttrib = xmlNode.Attribute(Globals.ElementOperationAttributeName);
                string operation = operationAttrib != null ? operationAttrib.Value : null;
                EditorTreeNode addedTreeNode = null;
                switch (operation)
                {
                    case Globals.BuiltOperation:
                    // An element with no operation, or a built one, only changes state when it has
                    // children. In that case something below it changed, so the parent is shown as
                    // changed but not built.
                    case null:
                        //For normal elements with elements beneath them
                        //So may have been changed somehow
                        if (treeNode != null)
                        {
                            addedTreeNode = treeNode;
                            if (xmlNode.Elements().Any())
                            {
                                if (addedTreeNode != null)
                                    addedTreeNode.SetPlatformDisplayState(platform, EditorTreeNode.NodeDisplayState.ChangedNotBuilt);
                            }
                        }
                        break;
                    case Globals.AddOperation:
                        if (treeNode != null)
                        {
                            addedTreeNode = treeNode;
                            // An existing node gets this platform added in the added state. A tag
                            // node also gets the value shown for this platform.
                            addedTreeNode.AddPlatform(platform, EditorTreeNode.NodeDisplayState.AddedNotBuilt);
                            if (xmlNode.Name == Globals.TagElementName)
                            {
                                // Tag elements are assumed to map to TagNode, so any other node
                                // type with this path would fail the cast.
                                TagNode tagNode = (TagNode)addedTreeNode;
                                tagNode.SetValue(platform, valueAttrib != null ? valueAttrib.Value : null);
                            }
                        }
                        else
                        {
                            switch (xmlNode.Name.ToString())
                            {
                                case Globals.PackFolderElementName:
                                    addedTreeNode = new PackFolderNode(log, treeNodeName, m_waveBroswer);
                                    break;
                                case Globals.PackElementName:
                                    addedTreeNode = new PackNode(log, treeNodeName, m_waveBroswer, treeNodeName);
                                    break;
                                case Globals.BankFolderElementName:
                                    addedTreeNode = new BankFolderNode(log, treeNodeName, m_waveBroswer);
                                    break;
                                case Globals.BankElementName:
                                    addedTreeNode = new BankNode(log, treeNodeName, m_waveBroswer);
                                    break;
                                case Globals.WaveFolderElementName:
                                    addedTreeNode = new WaveFolderNode(log, treeNodeName, m_waveBroswer);
                                    break;
                                case Globals.WaveElementName:
                                    addedTreeNode = new WaveNode(log, treeNodeName, m_waveBroswer);
                                    break;
                                case Globals.TagElementName:
                                    string tagValue = null;
                                    if (valueAttrib != null)
                                    {
                                        tagValue = valueAttrib.Value;
                                    }
                                    addedTreeNode = new TagNode(log, treeNodeName, m_waveBroswer);
                                    ((TagNode)addedTreeNode).SetValue(platform, tagValue);
                                    break;
                                case Globals.PresetElementName:
                                    addedTreeNode = new PresetNode(log, treeNodeName, m_waveBroswer);
                                    break;
                            }
                            if (addedTreeNode != null)
                            {
                                addedTreeNode.AddPlatform(platform, EditorTreeNode.NodeDisplayState.AddedNotBuilt);
                                treeNodes.Add(addedTreeNode);
                            }
                        }
                        break;
                    case Globals.RemoveOperation:
                        if (treeNode != null)
                        {
                            addedTreeNode = treeNode;
                            addedTreeNode.RemovePlatform(platform);
                            // Removing the last platform takes the node out of the tree. Setting
                            // it to null stops the walk into its children below.
                            if (addedTreeNode.GetPlatforms().Count == 0)
                            {
                                treeNodes.Remove(addedTreeNode);
                                addedTreeNode = null;
                            }
                        }
                        break;
                    case Globals.ModifyOperation:
                        if (treeNode != null)
                        {
                            addedTreeNode = treeNode;
                            addedTreeNode.SetPlatformDisplayState(platform, EditorTreeNode.NodeDisplayState.ChangedNotBuilt);
                            if (xmlNode.Name == Globals.TagElementName)
                            {
                                TagNode tagNode = (TagNode)addedTreeNode;
                                tagNode.SetValue(platform, valueAttrib != null ? valueAttrib.Value : null);
                            }
                        }
                        break;
                }

                if (addedTreeNode == null) continue;

                // A pack shown from pending changes is marked as loaded, presumably so its
                // contents are not fetched again over the merged children.
                PackNode packNode = addedTreeNode as PackNode;
                if (packNode != null)
                    packNode.IsLoaded = true;

                // Children are applied under the node's own collection with the extended path, so
                // the depth of the XML and of the tree stay in step.
                ApplyToVisualTree(elementPath, xmlNode.Elements(), addedTreeNode.Nodes, log, platform);
            }
        
        }

        /// <summary>
        /// Records this stores changes in the pending changes
        /// </summary>
        private void Combine(XElement pending, XElement local)
        {
            // A missing root on either side does nothing. This also ends the recursion at leaf
            // elements.
            if (pending == null || null == local) return;
            foreach (XElement xmlNode in local.Elements())
            {
                XElement pendingNode = null;
                XAttribute nameAttrib = xmlNode.Attribute(Globals.ElementNameAttributeName);
                XAttribute operationAttrib = xmlNode.Attribute(Globals.ElementOperationAttributeName);
                if (nameAttrib != null)
                {
                    string nodeName = nameAttrib.Value;
                    // Get the matching node in the pending changes store
                    foreach (XElement pendingNodeCheck in pending.Elements())
                    {
                        XAttribute pendingNameAttrib = pendingNodeCheck.Attribute(Globals.ElementNameAttributeName);
                        if (pendingNameAttrib != null)
                        {
                            if (nodeName == pendingNameAttrib.Value)
                            {
                                pendingNode = pendingNodeCheck;
                                break;
                            }
                        }
                    }
                }
                if (pendingNode == null)
                {
                    //There were no pending changes for this node
                    //Add it and continue with the next node
                    pendingNode = new XElement(xmlNode);
                    // A copied node with no operation is only a path holder. Its children are
                    // dropped and then re-merged one by one by the recursive call, so that changed
                    // descendants go through the same rules.
                    if (pendingNode.Attribute(Globals.ElementOperationAttributeName) == null)
                    {
                        //This is a "not changed" node so remove all it's nodes as they will merge into existing
                        //built nodes
                        pendingNode.Nodes().Remove();
                    }
                    pending.Add(pendingNode);
                    Combine(pendingNode, xmlNode);
                    continue;
                }
                var pendingOpAttrib = pendingNode.Attribute(Globals.ElementOperationAttributeName);
                if (operationAttrib != null && pendingOpAttrib != null)
                {
                    //Got a change of one sort or other
                    string pendingOperation = pendingOpAttrib.Value;
                    string operation = operationAttrib.Value;
                    #region This Became That
                    if (pendingOperation != operation)
                    {
                        switch (pendingOperation)
                        {
                            case Globals.AddOperation:
                                switch (operation)
                                {
                                    case Globals.RemoveOperation:
                                        //Added then removed
                                        //Nothing has happened so remove the change record
                                        pendingNode.Remove();
                                        break;
                                    case Globals.ModifyOperation:
                                        //Combine into one new node
                                        foreach (XAttribute xmlAttrib in xmlNode.Attributes())
                                        {
                                            if (xmlAttrib.Name == Globals.ElementOperationAttributeName) continue;
                                            pendingNode.SetAttributeValue(xmlAttrib.Name, xmlAttrib.Value);
                                        }
                                        break;
                                }
                                break;

                            case Globals.RemoveOperation:
                                switch (operation)
                                {
                                    case Globals.AddOperation:
                                        //Removed then added back
                                        //Becomes a modified node
                                        var pendingAttrib = pendingNode.Attribute(Globals.ElementOperationAttributeName);
                                        // A remove followed by an add becomes a modify. A tag
                                        // keeps its pending value if it has one, otherwise it
                                        // takes the incoming value, and it loses its value when
                                        // the incoming add has none.
                                        if (pendingAttrib != null) pendingAttrib.Value = Globals.ModifyOperation;
                                        if (pendingNode.Name == Globals.TagElementName)
                                        {
                                            var pendingValueAttrib = pendingNode.Attribute(Globals.ElementValueAttributeName);
                                            var valueAttrib = xmlNode.Attribute(Globals.ElementValueAttributeName);
                                            if (valueAttrib == null)
                                            {
                                                //No value for the tag - ignore any pending value
                                                if (pendingValueAttrib != null) pendingValueAttrib.Remove();
                                            }
                                            else
                                            {
                                                //Got a tag value - apply to the pending node if there's not already one there
                                                if (pendingValueAttrib == null)
                                                {
                                                    if (null != valueAttrib)
                                                        pendingNode.SetAttributeValue(Globals.ElementValueAttributeName, valueAttrib.Value);
                                                }
                                            }
                                        }
                                        break;
                                    case Globals.ModifyOperation:
                                        // This should never happen as a removed node can't have children
                                        // so can't be modified but if the pack has been remade, anything is possible
                                        // so I can't certainly say it doesn't happen.
                                        break;
                                }
                                break;

                            case Globals.ModifyOperation:
                                switch (operation)
                                {
                                    case Globals.AddOperation:
                                        //Should never happen - adding a node that already exists???
                                        //Maybe we've remade the pack without the modification in?
                                        break;
                                    case Globals.RemoveOperation:
                                        //Modified then removed
                                        //Becomes a removed node
                                        pendingNode.SetAttributeValue(Globals.ElementOperationAttributeName, operation);
                                        break;
                                }
                                break;
                        }
                    }
                    #endregion //This Became That

                    #region Added Tag With Value
                    else if (operation == Globals.ModifyOperation && pendingNode.Name == Globals.TagElementName)
                    {
                        XAttribute valueAttrib = xmlNode.Attribute(Globals.ElementValueAttributeName);
                        if (null != valueAttrib)
                        {
                            pendingNode.SetAttributeValue(Globals.ElementValueAttributeName, valueAttrib.Value);
                        }
                        else
                        {
                            if (pendingNode.Attribute(Globals.ElementValueAttributeName) != null)
                            {
                                pendingNode.SetAttributeValue(Globals.ElementValueAttributeName, null);
                            }
                        }
                    }
                    #endregion //Added Tag With Value
                }
                else if (operationAttrib != null)
                {
                    // Not entirely sure when this section gets hit - mainly the pending operation is null.
                    pendingNode.SetAttributeValue(Globals.ElementOperationAttributeName, operationAttrib.Value);
                }
                //No changes so nothing to see here
                Combine(pendingNode, xmlNode);
            }
        }

        /// <summary>
        /// Creates a treenode of each xml node
        /// </summary>
        private void CreateVisualTree(string path, IEnumerable<XElement> xmlElements, TreeNodeCollection treeNodes, IActionLog log, string platform)
        {
            foreach (XElement xmlNode in xmlElements)
            {
                XAttribute nameAttrib = xmlNode.Attribute(Globals.ElementNameAttributeName);
                XAttribute valueAttrib = xmlNode.Attribute(Globals.ElementValueAttributeName);
                if (nameAttrib == null) continue;
                string treeNodeName = nameAttrib.Value;
                string elementPath = path.Equals("") ? treeNodeName : (path + "\\" + treeNodeName);
                // Existing nodes are reused by path, so building the tree for a second platform
                // adds that platform's state to the same node rather than duplicating it.
                EditorTreeNode treeNode = treeNodes.Cast<EditorTreeNode>().FirstOrDefault(tn => tn.GetObjectPath().Equals(elementPath));
                if (treeNode != null)
                {
                        bool hasMarkersChunk = false;
                            //implemented this for CalList MARKERS chunk to update states after Receiveasset messages
                        if (xmlNode.Name == Globals.WaveElementName)
                        {
                            foreach (XElement chunkNode in xmlNode.Elements())
                            {
                                if (chunkNode.Name == Globals.ChunkElementName)
                                {
                                    XAttribute chunkNameAttrib = chunkNode.Attribute(Globals.ElementNameAttributeName);
                                    string chunkname = chunkNameAttrib != null ? chunkNameAttrib.Value : null;
                                    // A wave with a chunk named MARKERS is shown with the
                                    // asset-received state instead of the plain unbuilt state for
                                    // this platform.
                                    if (chunkname == "MARKERS")
                                    {
                                        hasMarkersChunk = true;
                                    }
                                }
                            }
                        }
                        if (hasMarkersChunk)
                        {
                            treeNode.AddPlatform(platform, EditorTreeNode.NodeDisplayState.UnbuiltAssetReceived);
                        }
                        else
                        {
                            treeNode.AddPlatform(platform, EditorTreeNode.NodeDisplayState.Unbuilt);
                        }


                        if (xmlNode.Name == Globals.TagElementName)
                        {
                            TagNode tagNode = (TagNode)treeNode;
                            tagNode.SetValue(platform, valueAttrib != null ? valueAttrib.Value : null);
                        }

                    // Each platform keeps its own XML element on the node, so later per-platform
                    // lookups see that platform's data.
                    treeNode.SetPlatformXmlNode(platform, xmlNode);

                    PackNode packNode = treeNode as PackNode;
                    if (packNode != null)
                    {
                        packNode.IsLoaded = true;
                    }

                    CreateVisualTree(elementPath, xmlNode.Elements(), treeNode.Nodes, log, platform);
                    continue;
                }

                EditorTreeNode newTreeNode = null;
                switch (xmlNode.Name.ToString())
                {
                    case Globals.PackFolderElementName:
                        newTreeNode = new PackFolderNode(log, treeNodeName, m_waveBroswer);
                        break;
                    case Globals.PackElementName:
                        newTreeNode = new PackNode(log, treeNodeName, m_waveBroswer, treeNodeName);
                        break;
                    case Globals.BankFolderElementName:
                        newTreeNode = new BankFolderNode(log, treeNodeName, m_waveBroswer);
                        break;
                    case Globals.BankElementName:
                        newTreeNode = new BankNode(log, treeNodeName, m_waveBroswer);
                        break;
                    case Globals.WaveFolderElementName:
                        newTreeNode = new WaveFolderNode(log, treeNodeName, m_waveBroswer);
                        break;
                    case Globals.WaveElementName:
                        newTreeNode = new WaveNode(log, treeNodeName, m_waveBroswer);
                        break;
                    case Globals.TagElementName:
                        string tagValue = null;
                        if (valueAttrib != null)
                        {
                            tagValue = valueAttrib.Value;
                        }
                        newTreeNode = new TagNode(log, treeNodeName, m_waveBroswer);
                        ((TagNode)newTreeNode).SetValue(platform, tagValue);
                        break;
                    case Globals.PresetElementName:
                        string presetValue = null;
                        if (valueAttrib != null)
                        {
                            presetValue = valueAttrib.Value;
                        }
                        // Unlike every other type, a preset node is labelled with its value
                        // attribute rather than its name. A preset without a value gets a null
                        // label.
                        newTreeNode = new PresetNode(log, presetValue, m_waveBroswer);
                        break;
                }
                if (newTreeNode != null)
                {
                    bool hasMarkersChunk = false;
                    //implemented this for CalList MARKERS chunk to update states
                    if (xmlNode.Name == Globals.WaveElementName)
                    {
                        foreach (XElement chunkNode in xmlNode.Elements())
                        {
                            if (chunkNode.Name == Globals.ChunkElementName)
                            {
                                XAttribute chunkname = chunkNode.Attribute(Globals.ElementNameAttributeName);
                                if (chunkname != null)
                                {
                                    string name = chunkname.Value;
                                    if (name == "MARKERS")
                                    {
                                        hasMarkersChunk = true;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    if (hasMarkersChunk)
                    {
                        newTreeNode.AddPlatform(platform, EditorTreeNode.NodeDisplayState.UnbuiltAssetReceived);
                    }
                    else
                    {
                        newTreeNode.AddPlatform(platform, EditorTreeNode.NodeDisplayState.Unbuilt);
                    }
                    // The element is attached before the node is added to the collection, and the
                    // children are built last under the new node.
                    newTreeNode.SetPlatformXmlNode(platform, xmlNode);
                    treeNodes.Add(newTreeNode);

                    PackNode packNode = newTreeNode as PackNode;
                    if (packNode != null)
                    {
                        packNode.IsLoaded = true;
                    }

                    CreateVisualTree(elementPath, xmlNode.Elements(), newTreeNode.Nodes, log, platform);
                }
            }
        }

        /// <summary>
        /// Returns an element at the specified path
        /// </summary>
        public XElement FindNodeFromPath(string path)
        {
            return FindNodeFromPath(path, Document.Root);
        }

        /// <summary>
        /// Records a pending tag change
        /// </summary>
        private void Recordtag(string tagPath, string tagValue, MetadataStore[] externalStores, string action)
        {
            var tagElement = SetObjectOperation(tagPath, Globals.TagElementName, action, externalStores);
            // A null value leaves any existing value attribute untouched. SetObjectOperation
            // returns null when an add is cancelled by a remove, so only a removal reaching here
            // would hit a null element.
            if (tagValue != null) tagElement.SetAttributeValue(Globals.ElementValueAttributeName, tagValue);
        }

        /// <summary>
        /// Records the path of pending changes
        /// </summary>
        /// <returns>The XML element corresponding to the last part of the path</returns>
        private XElement SetObjectOperation(string path, string type, string operation, MetadataStore[] externalStores)
        {
            // Every element on the path must already exist here, be copied from an external store,
            // or (for an add only) end the walk. Any other case throws rather than recording a
            // change under a missing parent.
            XElement elementRoot = Document.Root;
            if (null == elementRoot) { throw new Exception("Couldn't find document root"); }
            
            int lastMatchPoint = 0;

            // Each backslash marks one parent segment. For "PackA\BankB\WaveC" there are two
            // matches, so the loop visits "PackA" and "BankB", and "WaveC" is handled after the
            // loop.
            MatchCollection collection = Regex.Matches(path, @"\\");

            // This block finds or recreates the node to add an element to
            // by iterating over the path and finding each elment in it.
            // It will recreate the whole path down to the element being added
            // if it can find them in other stores.
            foreach (Match match in collection)
            {
                string elementName = path.Substring(lastMatchPoint, match.Index - lastMatchPoint);
                // The start point only moves past a backslash that has characters after it. With a
                // trailing backslash, as in "PackA\", the tail taken after the loop is the last
                // segment itself rather than an empty string.
                if (match.Index + 1 < path.Length) lastMatchPoint = match.Index + 1;
                // Segment matching here is exact and case sensitive, unlike FindNodeFromPath,
                // which compares upper-cased names. A segment that differs only in case is treated
                // as missing and is searched for in the external stores.
                XElement next = (from child in elementRoot.Elements().Attributes(Globals.ElementNameAttributeName)
                                 where (child != null && child.Value.Equals(elementName)) select child.Parent).FirstOrDefault();
                if (next != null)
                {
                    //go deeper into the path
                    elementRoot = next;
                }
                else
                {
                    //check other stores - if it exists in one, then copy it to this one
                    XElement otherElement = null;
                    // The trailing backslash makes the external lookup end in an empty segment,
                    // which FindNodeFromPath skips. For "PackA\BankB\WaveC" at the second match
                    // this asks for "PackA\BankB\".
                    string otherpath = path.Substring(0, match.Index) + "\\";
                    // The stores are searched in array order and the first match wins. A null
                    // externalStores array throws here, but only when a segment is missing
                    // locally.
                    foreach (MetadataStore store in externalStores)
                    {
                        otherElement = store.FindNodeFromPath(otherpath);
                        if (otherElement != null) break;
                    }
                    if (otherElement == null)
                    {
                        //it doesn't exist we can make it just for this one.
                        if (operation != Globals.AddOperation) throw new Exception("Node doesn't exist but isn't being added");
                        // The loop stops here with a null parent, so the check after the loop
                        // throws "Couldn't find parent". When a parent is missing from every
                        // store, even an add fails.
                        elementRoot = null;
                        break;
                    }

                    // Only the element itself is copied, with its attributes. Its operation and
                    // children are stripped so that it acts as a plain path holder that later
                    // changes can hang under.
                    var copiedElement = new XElement(otherElement);
                    var operationAttrib = copiedElement.Attribute(Globals.ElementOperationAttributeName);
                    if (operationAttrib != null) operationAttrib.Remove(); // remove the operation attribute - does not apply here
                    copiedElement.Nodes().Remove();
                    elementRoot.Add(copiedElement);
                    elementRoot = copiedElement;
                }
            }

            if (elementRoot == null) throw new Exception("Couldn't find parent");
            string leafName = path.Substring(lastMatchPoint);
            // The last segment is matched exactly against the name attributes of direct children.
            // A match means an entry already exists, and the requested operation is merged into it
            // instead of adding a duplicate.
            XAttribute attrib = elementRoot.Elements().Attributes(Globals.ElementNameAttributeName).FirstOrDefault(candidate => candidate.Value.Equals(leafName));
            if (attrib != null && attrib.Value.Equals(leafName))
            {
                //Node already exists so change it's operation
                var pendingElement = attrib.Parent;
                var pendingOpAttr = pendingElement.Attribute(Globals.ElementOperationAttributeName);
                var pendingOp = pendingOpAttr != null ? pendingOpAttr.Value : null;
                // An entry with no operation was only a path holder, so the new operation is set
                // on it directly.
                if (pendingOp == null)
                {
                    // no Operation attribute held previously locally for this element.
                    pendingElement.SetAttributeValue(Globals.ElementOperationAttributeName, operation);
                }
                else if (pendingOp == Globals.AddOperation && operation == Globals.RemoveOperation)
                {
                    // Node to be added has been found in a datastore external to the one being updated
                    // and we are now wanting to remove the element. Remove element from graph and return null.
                    pendingElement.Remove();
                    return null;
                }
                else if (pendingOp == Globals.AddOperation && operation == Globals.ModifyOperation)
                {
                    // Node to be added has been found in a datastore external to the one being updated
                    // and we are now wanting to modify the element. This is a "do nothing" state. It knows
                    // the element exists, so flags it as having being "added".
                }
                else if (pendingOp == Globals.RemoveOperation && operation == Globals.AddOperation)
                {
                    // Node to be removed has been found in a datastore external to the one being updated
                    // and we are now wanting to add the element. Nullify the 'operation' attributes of the node,
                    // set the name back as it isn't considered an operation in itself, and set it back to being
                    // a modified node that is flagged as being added.
                    pendingElement.Attributes().Remove();
                    pendingElement.SetAttributeValue(Globals.ElementNameAttributeName, leafName);
                    pendingElement.SetAttributeValue(Globals.ElementOperationAttributeName, Globals.ModifyOperation);
                }
                else if (pendingOp == Globals.RemoveOperation && operation == Globals.ModifyOperation)
                {
                    // Never happen as you can't modify something that has been removed (well, you can,
                    // but it doesn't make sense).
                    throw new Exception("Tried to modified a node that was removed");
                }
                else if (pendingOp == Globals.ModifyOperation && operation == Globals.RemoveOperation)
                {
                    // Node to be modified has been found in a datastore external to the one being updated
                    // and we are now wanting to remove the element. It becomes a removed node.
                    pendingElement.SetAttributeValue(Globals.ElementOperationAttributeName, operation);
                }
                else if (pendingOp == Globals.ModifyOperation && operation == Globals.AddOperation)
                {
                    // Never happen as you can't add something that exists already.
                    throw new Exception("Tried to add a node that already existed");
                }
                return pendingElement;
            }
            // Create a new element to attach to the
            var newElement = new XElement(type);
            newElement.SetAttributeValue(Globals.ElementNameAttributeName, leafName);
            newElement.SetAttributeValue(Globals.ElementOperationAttributeName, operation);
            elementRoot.Add(newElement);

            return newElement;
        }
        #endregion //Private Functions
    }

    /// <summary>
    /// Store that holds what was last known about the contents of the specified build pack
    /// </summary>
    public class BuiltWavesMetadataStore : MetadataStore
    {
        private string packFilePath;

        public BuiltWavesMetadataStore(IWaveBrowser waveBrowser, string packFile)
            : base(waveBrowser)
        {
            packFilePath = packFile;
            ReloadXml();
        }

        /// <summary>
        /// Opens this stores absolute file path as an XML document
        /// </summary>
        public bool ReloadXml()
        {
            try
            {
                var docMade = new XElement("BuiltWaves");
                // DTDs are ignored and no resolver is set, so the reader never fetches external
                // entities or DTDs while loading the pack file.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(packFilePath, settings))
                {
                    // The loaded root is wrapped in a BuiltWaves element, so paths in this store
                    // begin with the root element's name attribute, in the same way as in the
                    // local store.
                    docMade.Add(XDocument.Load(reader).Root);
                }
                Document = new XDocument(docMade);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Built wave metadata must never be saved to a local file
        /// </summary>
        public override bool SaveXml(string path)
        {
            // This always throws rather than returning false, so callers that save every store
            // must skip this type.
            throw new ApplicationException("Rave is trying to save content to the BuiltWaves folder.");
        }
    }
}

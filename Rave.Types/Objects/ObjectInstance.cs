using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using rage.ToolLib;
using Rave.Instance;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Delegates.Object;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.VariableList;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Waves;
using Rave.Utils;

namespace Rave.Types.Objects
{
    /// <summary>
    /// Base of the objects of an object bank: the XML node, the references to other objects that
    /// its fields name and the objects that refer to it.
    /// </summary>
    public abstract class ObjectInstance : IObjectInstance
    {
        private const string VirtualFolderAttribute = "folder";

        private XmlNode m_node;
        private string m_name;
        private string m_typeName;

        #region Static

        /// <summary>
        /// Raised whenever an object is changed (marked dirty, or reloaded with its bank).
        /// </summary>
        public static event ObjectModifiedHandler ObjectModified;

        public static void ReportModifiedObject(IObjectInstance objectInstance)
        {
            ObjectModifiedHandler handler = ObjectModified;
            if (handler != null)
            {
                handler(objectInstance);
            }
        }

        /// <summary>
        /// Every loaded object with the given name, over all lookup tables.
        /// </summary>
        public static IEnumerable<IObjectInstance> GetObjectsMatchingName(string name)
        {
            var matches = new List<IObjectInstance>();
            foreach (Dictionary<string, IObjectInstance> table in RaveInstance.ObjectLookupTables.Values)
            {
                IObjectInstance objectInstance;
                if (name != null && table.TryGetValue(name, out objectInstance))
                {
                    matches.Add(objectInstance);
                }
            }
            return matches;
        }

        /// <summary>
        /// The first loaded object with the given name, or null.
        /// </summary>
        public static IObjectInstance GetObjectMatchingName(string name)
        {
            return GetObjectsMatchingName(name).FirstOrDefault();
        }

        /// <summary>
        /// True when an object of the episode (or of BASE, which every episode sees) already has
        /// the name or a name with the same hash.
        /// </summary>
        public static bool CheckForNameAndHashCollision(string name, string episode)
        {
            uint hash = new Hash { Value = name }.Key;
            foreach (KeyValuePair<ObjectLookupId, Dictionary<string, IObjectInstance>> table in RaveInstance.ObjectLookupTables)
            {
                if (table.Key.Episode != "BASE" && episode.ToUpper() != "BASE" && table.Key.Episode != episode.ToUpper())
                {
                    continue;
                }
                if (table.Value.Keys.Any(key => key == name || new Hash { Value = key }.Key == hash))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the field takes any type, or the object's type is the field's allowed type or
        /// derives from it.
        /// </summary>
        public static bool CheckForAllowedType(IObjectInstance objectInstance, IFieldDefinition field, bool showError)
        {
            if (objectInstance == null)
            {
                if (showError)
                {
                    ErrorManager.HandleInfo("Object not found", false);
                }
                return false;
            }
            if (field == null || string.IsNullOrEmpty(field.AllowedType))
            {
                return true;
            }

            for (ITypeDefinition typeDefinition = objectInstance.TypeDefinitions.FindTypeDefinition(objectInstance.TypeName);
                 typeDefinition != null;
                 typeDefinition = typeDefinition.InheritsFrom == null ? null : typeDefinition.TypeDefinitions.FindTypeDefinition(typeDefinition.InheritsFrom))
            {
                if (typeDefinition.Name == field.AllowedType)
                {
                    return true;
                }
            }

            if (showError)
            {
                ErrorManager.HandleInfo(objectInstance.Name + " (" + objectInstance.TypeName + ") is not a " + field.AllowedType, false);
            }
            return false;
        }

        #endregion

        #region Constructor

        protected ObjectInstance(XmlNode node, IObjectBank bank, string type, string episode, IDictionary<string, IObjectInstance> objectLookup, ITypeDefinitions typeDefinitions)
        {
            Node = node;
            Bank = bank;
            Type = type;
            Episode = episode;
            ObjectLookup = objectLookup;
            TypeDefinitions = typeDefinitions;
            References = new List<ObjectRef>();
            Referencers = new List<IReferencable>();

            if (null != bank)
            {
                bank.BankStatusChanged += OnBankStatusChanged;
            }
        }

        #endregion

        #region Properties

        public event Action ReferencesChanged;

        public IObjectBank Bank { get; set; }
        public string Episode { get; set; }
        public bool IsMuted { get; private set; }
        public bool IsSoloed { get; private set; }
        public IDictionary<string, IObjectInstance> ObjectLookup { get; private set; }
        public IList<IReferencable> Referencers { get; private set; }
        public IList<ObjectRef> References { get; protected set; }
        public string Type { get; set; }
        public ITypeDefinitions TypeDefinitions { get; private set; }

        public string Name
        {
            get { return m_name; }
        }

        public string TypeName
        {
            get { return m_typeName; }
        }

        public uint NameHash
        {
            get { return new Hash { Value = m_name }.Key; }
        }

        public bool IsAutoGenerated
        {
            get { return Bank != null && Bank.IsAutoGenerated; }
        }

        /// <summary>
        /// Objects of banks that are not checked out (or are generated) can't be edited.
        /// </summary>
        public bool IsReadOnly
        {
            get { return Bank == null || Bank.IsAutoGenerated || !(Bank.IsCheckedOut || Bank.IsLocalCheckout); }
        }

        /// <summary>
        /// Setting a node while the old one still sits in a document puts the new node in its
        /// place.
        /// </summary>
        public XmlNode Node
        {
            get { return m_node; }
            set
            {
                XmlNode newNode = value;
                if (m_node != null && newNode != null && m_node != newNode && m_node.ParentNode != null)
                {
                    if (newNode.OwnerDocument != m_node.OwnerDocument)
                    {
                        newNode = m_node.OwnerDocument.ImportNode(newNode, true);
                    }
                    m_node.ParentNode.ReplaceChild(newNode, m_node);
                }
                m_node = newNode;
                if (m_node != null)
                {
                    m_name = m_node.Attributes["name"].Value;
                    m_typeName = m_node.Name;
                }
            }
        }

        /// <summary>
        /// The browser folder the object is shown in, kept on the object's node.
        /// </summary>
        public string VirtualFolderName
        {
            get
            {
                XmlAttribute attribute = Node == null ? null : Node.Attributes[VirtualFolderAttribute];
                return attribute == null ? null : attribute.Value;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Node.Attributes.RemoveNamedItem(VirtualFolderAttribute);
                    return;
                }
                XmlAttribute attribute = Node.Attributes[VirtualFolderAttribute];
                if (attribute == null)
                {
                    attribute = Node.OwnerDocument.CreateAttribute(VirtualFolderAttribute);
                    Node.Attributes.Append(attribute);
                }
                attribute.Value = value;
            }
        }

        #endregion

        #region References

        public void AddReferencer(IReferencable referencer)
        {
            if (!Referencers.Contains(referencer))
            {
                Referencers.Add(referencer);
            }
        }

        public void RemoveReferencer(IReferencable referencer)
        {
            Referencers.Remove(referencer);
        }

        /// <summary>
        /// Adds the reference at the given position of the reference list, or at its end for -1.
        /// </summary>
        public void AddReference(IObjectInstance objectInstance, XmlNode node, int index = -1)
        {
            var objectRef = new ObjectRef(objectInstance, node);
            if (index < 0 || index > References.Count)
            {
                References.Add(objectRef);
            }
            else
            {
                References.Insert(index, objectRef);
            }
            ReferencesChanged.Raise();
        }

        public void RemoveReference(IObjectInstance objectInstance, XmlNode node)
        {
            int index = FindReferenceListIndex(objectInstance, node);
            if (index != int.MaxValue)
            {
                References.RemoveAt(index);
                ReferencesChanged.Raise();
            }
        }

        /// <summary>
        /// Position of the reference in the reference list, int.MaxValue when it isn't there.
        /// </summary>
        public int FindReferenceListIndex(IObjectInstance objectInstance, XmlNode node)
        {
            for (int i = 0; i < References.Count; i++)
            {
                if (References[i].ObjectInstance == objectInstance && References[i].Node == node)
                {
                    return i;
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// False when the object would end up referring to itself, directly or through the
        /// objects below it.
        /// </summary>
        public bool CanAddReferences(IObjectInstance objectInstance)
        {
            if (objectInstance == null)
            {
                return false;
            }
            var visited = new HashSet<IObjectInstance>();
            var pending = new Stack<IObjectInstance>();
            pending.Push(objectInstance);
            while (pending.Count > 0)
            {
                IObjectInstance current = pending.Pop();
                if (current == this)
                {
                    return false;
                }
                if (!visited.Add(current))
                {
                    continue;
                }
                foreach (ObjectRef objectRef in current.References)
                {
                    if (objectRef.ObjectInstance != null)
                    {
                        pending.Push(objectRef.ObjectInstance);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the reference list from the fields whose units name an object (ObjectRef and
        /// the category and curve references), and records the waves and banks the object uses.
        /// Names that resolve to nothing stay in the list with a null object.
        /// </summary>
        public virtual bool ComputeReferences(bool suppressTypeErrors = false)
        {
            foreach (ObjectRef objectRef in References)
            {
                if (objectRef.ObjectInstance != null)
                {
                    objectRef.ObjectInstance.RemoveReferencer(this);
                }
            }
            References = new List<ObjectRef>();

            ITypeDefinition typeDefinition = TypeDefinitions == null ? null : TypeDefinitions.FindTypeDefinition(TypeName);
            if (typeDefinition == null)
            {
                return false;
            }

            ComputeReferences(Node, typeDefinition.Fields, suppressTypeErrors);
            ReferencesChanged.Raise();
            return true;
        }

        private void ComputeReferences(XmlNode parentNode, IEnumerable<IFieldDefinition> fields, bool suppressTypeErrors)
        {
            foreach (XmlNode childNode in parentNode.ChildNodes)
            {
                IFieldDefinition field = fields.FirstOrDefault(f => f.Name == childNode.Name);
                if (field == null)
                {
                    continue;
                }

                var composite = field as ICompositeFieldDefinition;
                if (field.Units == "WaveRef" || field.Units == "BankRef")
                {
                    AddWaveRef(childNode, field.Units);
                }
                else if (composite != null)
                {
                    ComputeReferences(childNode, composite.Fields, suppressTypeErrors);
                }
                else if (IsObjectRefUnits(field.Units))
                {
                    IObjectInstance referenced = FindReferencedObject(childNode.InnerText, field);
                    if (referenced != null && !suppressTypeErrors && !CheckForAllowedType(referenced, field, false))
                    {
                        Debug.WriteLine("Warning: " + Name + "." + childNode.Name + " refers to " + referenced.Name + " of type " + referenced.TypeName);
                    }
                    References.Add(new ObjectRef(referenced, childNode));
                    if (referenced != null)
                    {
                        referenced.AddReferencer(this);
                    }
                }
            }
        }

        private static bool IsObjectRefUnits(string units)
        {
            return units == "ObjectRef" || units == "CategoryRef" || units == "RolloffCurveRef";
        }

        /// <summary>
        /// Looks in this object's own table first, then in the BASE and own-episode tables of the
        /// metadata types that define the field's allowed type (all configured types when it has
        /// none).
        /// </summary>
        private IObjectInstance FindReferencedObject(string name, IFieldDefinition field)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            IObjectInstance found;
            if (ObjectLookup != null && ObjectLookup.TryGetValue(name, out found) && found != this)
            {
                return found;
            }

            List<string> validTypes;
            if (!string.IsNullOrEmpty(field.AllowedType))
            {
                validTypes = RaveInstance.AllTypeDefinitions.Where(pair => pair.Value.FindTypeDefinition(field.AllowedType) != null)
                    .Select(pair => pair.Key.ToUpper()).ToList();
            }
            else
            {
                validTypes = Configuration.MetadataTypes.Select(metadataType => metadataType.Type.ToUpper()).ToList();
            }

            foreach (KeyValuePair<ObjectLookupId, Dictionary<string, IObjectInstance>> table in RaveInstance.ObjectLookupTables)
            {
                if (validTypes.Contains(table.Key.Type) &&
                    (table.Key.Episode == "BASE" || table.Key.Episode == Episode) &&
                    table.Value.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            Debug.WriteLine("Warning: invalid object ref: " + name + " from " + Type + " object " + Name);
            return null;
        }

        /// <summary>
        /// Wave references are keyed "bank\wave", bank references by the bank path alone.
        /// </summary>
        private void AddWaveRef(XmlNode node, string units)
        {
            string key;
            if (units == "BankRef")
            {
                key = node.InnerText;
            }
            else
            {
                XmlNode bankName = node.SelectSingleNode("BankName");
                XmlNode waveName = node.SelectSingleNode("WaveName");
                if (bankName == null || waveName == null)
                {
                    return;
                }
                key = bankName.InnerText + "\\" + waveName.InnerText;
            }
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            List<IObjectInstance> users;
            if (!WaveManager.WaveRefs.TryGetValue(key, out users))
            {
                users = new List<IObjectInstance>();
                WaveManager.WaveRefs.Add(key, users);
            }
            if (!users.Contains(this))
            {
                users.Add(this);
            }
        }

        private void RemoveWaveRefs()
        {
            foreach (List<IObjectInstance> users in WaveManager.WaveRefs.Values)
            {
                users.Remove(this);
            }
        }

        #endregion

        #region Editing

        /// <summary>
        /// Marks the bank dirty (it must be checked out) and tells listeners the object changed.
        /// </summary>
        public void MarkAsDirty()
        {
            Bank.MarkAsDirty();
            ReportModifiedObject(this);
        }

        /// <summary>
        /// Gives the object a new name; objects that named it keep the old name in their fields.
        /// </summary>
        public void Rename(string newName)
        {
            if (ObjectLookup != null && ObjectLookup.ContainsKey(m_name) && ObjectLookup[m_name] == this)
            {
                ObjectLookup.Remove(m_name);
                ObjectLookup.Add(newName, this);
            }
            Node.Attributes["name"].Value = newName;
            m_name = newName;
            MarkAsDirty();
        }

        /// <summary>
        /// Removes the object from its bank and lookup table and drops its links; objects that
        /// named it are left with an unresolved reference.
        /// </summary>
        public virtual void Delete()
        {
            if (Bank != null && Bank.ObjectInstances.Contains(this))
            {
                Bank.DeleteObjectInstance(this);
            }
            if (ObjectLookup != null && ObjectLookup.ContainsKey(Name) && ObjectLookup[Name] == this)
            {
                ObjectLookup.Remove(Name);
            }
            foreach (ObjectRef objectRef in References)
            {
                if (objectRef.ObjectInstance != null)
                {
                    objectRef.ObjectInstance.RemoveReferencer(this);
                }
            }
            RemoveWaveRefs();
            RemoveBankDelegate();

            foreach (IReferencable referencer in Referencers.ToList())
            {
                referencer.ComputeReferences(true);
            }
        }

        public virtual void RemoveBankDelegate()
        {
            if (Bank != null)
            {
                Bank.BankStatusChanged -= OnBankStatusChanged;
            }
        }

        /// <summary>
        /// Forgets the node once the bank no longer holds it.
        /// </summary>
        public void InvalidateNode()
        {
            m_node = null;
        }

        /// <summary>
        /// Puts the dropped object into the first object reference field that is empty and takes
        /// its type: a top field, or a new entry of a repeating composite that has room.
        /// </summary>
        public virtual bool HandleDroppedObject(IObjectInstance droppedObject, ITypeDefinitions globalRaveTypeDefinitions)
        {
            ITypeDefinition typeDefinition = TypeDefinitions.FindTypeDefinition(TypeName);
            if (droppedObject == null || typeDefinition == null || IsReadOnly || !CanAddReferences(droppedObject))
            {
                return false;
            }

            foreach (IFieldDefinition field in typeDefinition.Fields)
            {
                var composite = field as ICompositeFieldDefinition;
                if (composite == null)
                {
                    if (!field.DoesFieldContainObjectRef() || !CheckForAllowedType(droppedObject, field, false))
                    {
                        continue;
                    }
                    XmlNode fieldNode = Node.SelectSingleNode(field.Name);
                    if (fieldNode != null && !string.IsNullOrEmpty(fieldNode.InnerText))
                    {
                        continue;
                    }
                    if (fieldNode == null)
                    {
                        fieldNode = Node.OwnerDocument.CreateElement(field.Name);
                        Node.AppendChild(fieldNode);
                    }
                    fieldNode.InnerText = droppedObject.Name;
                }
                else
                {
                    IFieldDefinition refField = composite.Fields.FirstOrDefault(f => f.DoesFieldContainObjectRef());
                    if (composite.MaxOccurs <= 1 || refField == null || !CheckForAllowedType(droppedObject, refField, false) ||
                        Node.SelectNodes(composite.Name).Count >= composite.MaxOccurs)
                    {
                        continue;
                    }
                    XmlNode entry = composite.GenerateDefaultXmlNode(Node, true);
                    XmlNode refNode = entry.SelectSingleNode(refField.Name) ?? entry.AppendChild(Node.OwnerDocument.CreateElement(refField.Name));
                    refNode.InnerText = droppedObject.Name;
                }

                ComputeReferences();
                MarkAsDirty();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runtime mute state; true when it changed.
        /// </summary>
        public bool Mute(bool mute = true)
        {
            bool changed = IsMuted != mute;
            IsMuted = mute;
            return changed;
        }

        /// <summary>
        /// Runtime solo state; true when it changed.
        /// </summary>
        public bool Solo(bool solo = true)
        {
            bool changed = IsSoloed != solo;
            IsSoloed = solo;
            return changed;
        }

        #endregion

        #region Variables

        /// <summary>
        /// The variables the object itself defines.
        /// </summary>
        public abstract IList<string> GetDefinedVariables(VariableListType type);

        /// <summary>
        /// The variables a field of the object can use, sorted.
        /// </summary>
        public abstract List<string> GetObjectVariables(string fieldName, VariableListType type);

        /// <summary>
        /// The variables of GetObjectVariables as a tree by dotted path.
        /// </summary>
        public IVariableList GetVariableList(string fieldName, string fieldAlias, VariableListType type)
        {
            var variableList = new VariableList.VariableList();
            foreach (string variable in GetObjectVariables(fieldAlias ?? fieldName, type))
            {
                variableList.AddItem(variable);
            }
            return variableList;
        }

        /// <summary>
        /// Writable variables are those the object defines itself; all variables add those of
        /// every object above it (the objects that refer to it, up the hierarchy).
        /// </summary>
        protected static List<string> GetObjectVariables(IObjectInstance objectInstance, VariableListType type)
        {
            var variables = new List<string>(objectInstance.GetDefinedVariables(type));
            if (type == VariableListType.Writable)
            {
                return variables.Distinct().ToList();
            }

            var visited = new HashSet<IObjectInstance> { objectInstance };
            var pending = new Queue<IObjectInstance>(objectInstance.Referencers.OfType<IObjectInstance>());
            while (pending.Count > 0)
            {
                IObjectInstance current = pending.Dequeue();
                if (!visited.Add(current))
                {
                    continue;
                }
                variables.AddRange(current.GetDefinedVariables(type));
                foreach (IObjectInstance parent in current.Referencers.OfType<IObjectInstance>())
                {
                    pending.Enqueue(parent);
                }
            }
            return variables.Distinct().ToList();
        }

        /// <summary>
        /// The non-empty values of the fields with units "variable", composites included.
        /// </summary>
        protected static IList<string> GetDefinedVariables(XmlNode node, IEnumerable<IFieldDefinition> fields, VariableListType type)
        {
            var variables = new List<string>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                IFieldDefinition field = fields.FirstOrDefault(f => f.Name == childNode.Name);
                if (field == null)
                {
                    continue;
                }
                var composite = field as ICompositeFieldDefinition;
                if (composite != null)
                {
                    variables.AddRange(GetDefinedVariables(childNode, composite.Fields, type));
                }
                else if (field.Units == "variable" && !string.IsNullOrEmpty(childNode.InnerText))
                {
                    variables.Add(childNode.InnerText);
                }
            }
            return variables;
        }

        /// <summary>
        /// The first child of the node with the name, or null.
        /// </summary>
        protected static XmlNode FindXmlNode(string name, XmlNode node)
        {
            return node.ChildNodes.Cast<XmlNode>().FirstOrDefault(child => child.Name == name);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Objects read their bank's status when asked; template instances find their template
        /// again here.
        /// </summary>
        protected virtual void OnBankStatusChanged()
        {
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}

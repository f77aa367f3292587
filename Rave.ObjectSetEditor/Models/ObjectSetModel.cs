/*
 * Loads the entries of an object set from the edited object's XML into an observable list of T,
 * and writes the whole list back when it changes. EditObject moves the bank status subscription to
 * the new object and reads the type definition for the entry limit and the allowed types. It then
 * builds one T per matching child element and replaces Items. ObjectSetEntries_CollectionChanged
 * removes every set element and appends a fresh one per entry, in list order. Every member works
 * on the shared m_objectInstance, so EditObject must run before the counts, the definition or the
 * XML mean anything.
 */
namespace Rave.ObjectSetEditor.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using ModelLib;
    using Rave.TypeDefinitions.Infrastructure.Interfaces;
    using Rave.Types.Infrastructure.Interfaces.Objects;
    using WPFToolLib.Extensions;

    /// <summary>
    /// The entries of an object set (a SoundSet's Sounds): read from the object's XML, one entry per
    /// element named after the entry type plus "s" (Name, the object named by the entry type, Comments),
    /// and written back whenever the entries change.
    /// </summary>
    public class ObjectSetModel<T> : INotifyPropertyChanged
        where T : IObjectSetEntryModel
    {
        private const string NAME = "Name";
        private const string COMMENTS = "Comments";

        /// <summary>
        /// Taken once per model from a throwaway T, so T needs a public parameterless constructor
        /// or Activator.CreateInstance throws when the model is built. An entry Type of "Sound"
        /// gives set elements named "Sounds", each holding a "Sound" child.
        /// </summary>
        private readonly string m_entryType = ((T)Activator.CreateInstance(typeof(T))).Type;
        private ItemsObservableCollection<T> m_items = new ItemsObservableCollection<T>();
        private IObjectInstance m_objectInstance;
        /// <summary>
        /// MaxOccurs of the set field. Zero or less means no limit, as CanAddObjectSetEntry reads
        /// it, and ReadDefinition resets it to 0 when no set field is found.
        /// </summary>
        private int m_maxEntries;
        /// <summary>
        /// While the XML is being rewritten, any change notification that re-enters
        /// ObjectSetEntries_CollectionChanged returns at once instead of starting a second rewrite.
        /// </summary>
        private bool m_isSaving;

        public ObjectSetModel()
        {
            AllowedTypes = new List<string>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The object types an entry may name (the entry field's allowed type and the types below it);
        /// empty when any type is allowed.
        /// </summary>
        public IList<string> AllowedTypes { get; private set; }

        public bool IsCheckedOut
        {
            // False before the first EditObject, because no object is held yet.
            get { return m_objectInstance != null && !m_objectInstance.IsReadOnly; }
        }

        public bool CanAddObjectSetEntry
        {
            // With MaxOccurs 4 and four items this is false. With MaxOccurs 0 only the checked-out
            // state counts.
            get { return IsCheckedOut && (m_maxEntries <= 0 || Items.Count < m_maxEntries); }
        }

        public ItemsObservableCollection<T> Items
        {
            get { return m_items; }
            set
            {
                // The setter does not hook ObjectSetEntries_CollectionChanged to the new
                // collection; only the "Items" notification announces the swap.
                m_items = value;
                PropertyChanged.Raise(this, "Items");
            }
        }

        private string SetFieldName
        {
            get { return m_entryType + "s"; }
        }

        public void EditObject(IObjectInstance objectInstance)
        {
            // The old bank is unhooked before switching, so status changes of a bank no longer
            // being edited stop reaching this model. objectInstance itself is not null-checked and
            // is dereferenced right after.
            if (m_objectInstance != null && m_objectInstance.Bank != null)
            {
                m_objectInstance.Bank.BankStatusChanged -= OnBankStatusChanged;
            }

            m_objectInstance = objectInstance;
            if (m_objectInstance.Bank != null)
            {
                m_objectInstance.Bank.BankStatusChanged += OnBankStatusChanged;
            }

            // Runs before the entries are read, so the limit and AllowedTypes already fit the new
            // object when Items is raised.
            ReadDefinition();
            var items = new ItemsObservableCollection<T>();
            foreach (XmlNode node in EntryNodes())
            {
                // Each field comes from the same-named child element, and a missing child leaves
                // that field null. Node keeps the element the entry was read from.
                var entry = (T)Activator.CreateInstance(typeof(T));
                entry.Name = InnerText(node, NAME);
                entry.Object = InnerText(node, m_entryType);
                entry.Comments = InnerText(node, COMMENTS);
                entry.Node = node;
                items.Add(entry);
            }

            // The adds went to a fresh collection that nothing listens to yet, so none of them can
            // trigger a write-back of half-read entries.
            Items = items;
            // The new object can differ in read-only state and entry count, so both derived
            // properties are re-announced.
            PropertyChanged.Raise(this, "IsCheckedOut");
            PropertyChanged.Raise(this, "CanAddObjectSetEntry");
        }

        /// <summary>
        /// Writes the entries back in their order, in place of the set's old elements.
        /// </summary>
        public void ObjectSetEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Nothing is written when no object or XML node is held, or the object is read-only;
            // changes made then stay only in Items.
            if (m_isSaving || m_objectInstance == null || m_objectInstance.Node == null || m_objectInstance.IsReadOnly)
            {
                return;
            }

            m_isSaving = true;
            try
            {
                XmlNode objectNode = m_objectInstance.Node;
                // EntryNodes returns a copy, so removing while looping is fine. Other children
                // keep their place and the entries are re-appended at the end: children A, Sounds,
                // B, Sounds become A, B, Sounds, Sounds.
                foreach (XmlNode node in EntryNodes())
                {
                    objectNode.RemoveChild(node);
                }

                foreach (T entry in Items)
                {
                    XmlElement node = objectNode.OwnerDocument.CreateElement(SetFieldName);
                    Append(node, NAME, entry.Name);
                    Append(node, m_entryType, entry.Object);
                    // Name and the object child are always written (empty when null), but Comments
                    // only when it has text.
                    if (!string.IsNullOrEmpty(entry.Comments))
                    {
                        Append(node, COMMENTS, entry.Comments);
                    }
                    objectNode.AppendChild(node);
                    // The entry's old element was just removed, so Node is pointed at the new one.
                    entry.Node = node;
                }

                // The finally block clears m_isSaving even if an XML call throws, so later changes
                // can still be written.
                m_objectInstance.MarkAsDirty();
            }
            finally
            {
                m_isSaving = false;
            }

            // The entry count may have changed, which can flip whether another entry fits.
            PropertyChanged.Raise(this, "CanAddObjectSetEntry");
        }

        private void ReadDefinition()
        {
            m_maxEntries = 0;
            AllowedTypes.Clear();
            // Missing type definitions, no definition for the object's type, or a set field that
            // is not composite all leave the limit at 0 and AllowedTypes empty.
            ITypeDefinition typeDefinition = m_objectInstance.TypeDefinitions == null ? null : m_objectInstance.TypeDefinitions.FindTypeDefinition(m_objectInstance.TypeName);
            var setField = typeDefinition == null ? null : typeDefinition.FindFieldDefinition(SetFieldName) as ICompositeFieldDefinition;
            if (setField == null)
            {
                return;
            }

            m_maxEntries = setField.MaxOccurs;
            IFieldDefinition entryField = setField.FindFieldDefinition(m_entryType);
            // An entry field that is missing or has no allowed type leaves AllowedTypes empty.
            ITypeDefinition allowed = entryField == null || string.IsNullOrEmpty(entryField.AllowedType) ? null : m_objectInstance.TypeDefinitions.FindTypeDefinition(entryField.AllowedType);
            if (allowed != null)
            {
                foreach (ITypeDefinition descendant in allowed.GetDescendantTypes())
                {
                    AllowedTypes.Add(descendant.Name);
                }
            }
        }

        private List<XmlNode> EntryNodes()
        {
            // Matches only direct children, on the exact name. ToList snapshots them, so callers
            // can remove nodes while iterating.
            return m_objectInstance.Node == null ? new List<XmlNode>() : m_objectInstance.Node.ChildNodes.Cast<XmlNode>().Where(node => node.Name == SetFieldName).ToList();
        }

        private static string InnerText(XmlNode node, string name)
        {
            // The indexer gives the first child element with that name, or null when there is
            // none.
            XmlNode child = node[name];
            return child == null ? null : child.InnerText;
        }

        private static void Append(XmlNode node, string name, string text)
        {
            XmlElement child = node.OwnerDocument.CreateElement(name);
            // Null text becomes an empty element rather than a missing one.
            child.InnerText = text ?? string.Empty;
            node.AppendChild(child);
        }

        private void OnBankStatusChanged()
        {
            // A bank status change can change IsReadOnly, and both properties depend on it.
            PropertyChanged.Raise(this, "IsCheckedOut");
            PropertyChanged.Raise(this, "CanAddObjectSetEntry");
        }
    }
}

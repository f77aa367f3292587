using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.Types.Infrastructure.Structs;

namespace Rave.Types.Objects.Templates
{
    /// <summary>
    /// A Template element of a template bank: its child elements are the proxy objects, and the
    /// proxy fields carrying an ExposeAs attribute are what its instances set.
    /// </summary>
    public class Template : ITemplate
    {
        static Template()
        {
            TemplateLookupTables = new Dictionary<string, Dictionary<string, ITemplate>>();
        }

        /// <summary>
        /// The templates of each metadata type by name.
        /// </summary>
        public static Dictionary<string, Dictionary<string, ITemplate>> TemplateLookupTables { get; private set; }

        /// <summary>
        /// A template loaded from its node in the bank's document.
        /// </summary>
        public Template(ITemplateBank templateBank, string type, XmlNode node, ITypeDefinitions typeDefinitions, IDictionary<string, ITemplate> templateLookup)
        {
            TemplateBank = templateBank;
            Type = type;
            Node = node;
            Name = node.Attributes["name"].Value;
            TypeDefinitions = typeDefinitions;
            References = new List<ObjectRef>();
            Referencers = new List<IReferencable>();

            ProxyObjects = new List<ITemplateProxyObject>();
            foreach (XmlNode proxyNode in node.ChildNodes)
            {
                if (proxyNode.NodeType == XmlNodeType.Element)
                {
                    ProxyObjects.Add(new TemplateProxyObject(this, null, type, proxyNode, typeDefinitions));
                }
            }

            templateLookup[Name] = this;
            TemplateBank.BankSaved += OnBankSaved;
        }

        /// <summary>
        /// A new template made from an object: the template holds a copy of the object as its one
        /// proxy, appended to the bank's document.
        /// </summary>
        public Template(string name, ITemplateBank templateBank, string type, ITypedObjectInstance objectInstance, ITypeDefinitions typeDefinitions, IDictionary<string, ITemplate> templateLookup)
            : this(templateBank, type, CreateNode(name, templateBank, objectInstance), typeDefinitions, templateLookup)
        {
        }

        private static XmlNode CreateNode(string name, ITemplateBank templateBank, ITypedObjectInstance objectInstance)
        {
            XmlDocument document = templateBank.Document;
            XmlElement node = document.CreateElement("Template");
            node.SetAttribute("name", name);
            node.AppendChild(document.ImportNode(objectInstance.Node, true));
            document.DocumentElement.AppendChild(node);
            return node;
        }

        public string Name { get; private set; }
        public XmlNode Node { get; private set; }
        public IList<ITemplateProxyObject> ProxyObjects { get; private set; }

        /// <summary>
        /// The proxy at the top of the template: the first one no other proxy refers to.
        /// </summary>
        public ITemplateProxyObject Parent
        {
            get { return ProxyObjects.FirstOrDefault(proxy => proxy.Parent == null); }
        }
        public IList<IReferencable> Referencers { get; private set; }
        public IList<ObjectRef> References { get; private set; }
        public ITemplateBank TemplateBank { get; private set; }
        public string Type { get; private set; }
        public ITypeDefinitions TypeDefinitions { get; private set; }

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
        /// Works out each proxy's links; the objects outside the template that proxies name become
        /// this template's references.
        /// </summary>
        public bool ComputeReferences(bool suppressTypeErrors = false)
        {
            foreach (ObjectRef objectRef in References)
            {
                objectRef.ObjectInstance.RemoveReferencer(this);
            }
            References = new List<ObjectRef>();

            foreach (ITemplateProxyObject proxyObject in ProxyObjects)
            {
                proxyObject.ComputeReferences(suppressTypeErrors);
            }
            foreach (ITemplateProxyObject proxyObject in ProxyObjects)
            {
                foreach (KeyValuePair<IObjectInstance, XmlNode> external in proxyObject.ExternalReferences)
                {
                    References.Add(new ObjectRef(external.Key, external.Value));
                    external.Key.AddReferencer(this);
                }
            }
            return true;
        }

        /// <summary>
        /// Each proxy field carrying ExposeAs, with its field definition (null when the proxy's
        /// type lacks the field).
        /// </summary>
        public IEnumerable<KeyValuePair<XmlNode, IFieldDefinition>> GetExposedFields()
        {
            var exposed = new List<KeyValuePair<XmlNode, IFieldDefinition>>();
            foreach (ITemplateProxyObject proxyObject in ProxyObjects)
            {
                foreach (XmlNode child in proxyObject.Node.ChildNodes)
                {
                    if (child.Attributes != null && child.Attributes["ExposeAs"] != null)
                    {
                        IFieldDefinition field = proxyObject.TypeDefinition == null ? null : proxyObject.TypeDefinition.FindFieldDefinition(child.Name);
                        exposed.Add(new KeyValuePair<XmlNode, IFieldDefinition>(child, field));
                    }
                }
            }
            return exposed;
        }

        /// <summary>
        /// The names the exposed fields are shown and set under.
        /// </summary>
        public List<string> GetExposedFieldNames()
        {
            return GetExposedFields().Select(pair => pair.Key.Attributes["ExposeAs"].Value).ToList();
        }

        /// <summary>
        /// Takes the template out of its bank (which must be checked out), its document and the
        /// lookup table, and drops its links. False when the bank doesn't hold it.
        /// </summary>
        public bool Delete()
        {
            if (!TemplateBank.RemoveTemplate(this))
            {
                return false;
            }
            Node.ParentNode.RemoveChild(Node);
            TemplateLookupTables[Type].Remove(Name);
            foreach (ObjectRef objectRef in References)
            {
                objectRef.ObjectInstance.RemoveReferencer(this);
            }
            RemoveDelegates();
            return true;
        }

        /// <summary>
        /// Stops listening to the bank, before the template is dropped on a reload.
        /// </summary>
        public void RemoveDelegates()
        {
            TemplateBank.BankSaved -= OnBankSaved;
        }

        /// <summary>
        /// A saved template changes what its instances make, so they are reported as modified.
        /// </summary>
        private void OnBankSaved()
        {
            foreach (IObjectInstance instance in Referencers.OfType<IObjectInstance>().ToList())
            {
                ObjectInstance.ReportModifiedObject(instance);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

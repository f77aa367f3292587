/*
 * Represents a placed use of a template and ties the instance's XML to the template that defines
 * which fields it exposes. The constructor subscribes to the template bank and registers the
 * instance as a referencer of its template. Each time the bank's status changes, the template is
 * looked up again by name. ComputeReferences links each exposed ObjectRef field's text to an
 * object instance, searching the local lookup first and then the global lookup tables. Variable
 * lists for a field come from the proxy object that exposes it and from that proxy's parents. A
 * dummy instance skips the bank subscription and referencer registration, and RemoveBankDelegate
 * then skips the unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects.Templates;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Utils;

namespace Rave.Types.Objects.Templates
{
    /// <summary>
    /// class representing an instance of a Template
    /// </summary>
    public class TemplateInstance : ObjectInstance, ITemplateInstance
    {
        #region Constructor
        /// <summary>
        /// A dummy instance is built only for validation, so it neither listens to the template
        /// bank nor appears among the template's referencers.
        /// </summary>
        public TemplateInstance(ITemplate template, XmlNode node, IObjectBank bank, string type, string episode, IDictionary<string, IObjectInstance> objectLookup, ITypeDefinitions typeDefinitions, bool isDummy = false)
            : base(node, bank, type, episode, objectLookup, typeDefinitions)
        {
            Template = template;
            IsDummy = isDummy;
            // Kept separately because Template can later be swapped for a reloaded template or set
            // to null, and the unsubscribe must reach the bank that was subscribed here.
            m_subscribedTemplate = template;

            if (!isDummy)
            {
                Template.TemplateBank.BankStatusChanged += OnBankStatusChanged;
                Template.AddReferencer(this);
            }
        }

        #endregion // Constructor

        #region ObjectInstance overrides

        public override void Delete()
        {
            // Template is null after a bank reload no longer finds the template by name, so there
            // is nothing to unregister from.
            if (null != Template)
            {
                Template.RemoveReferencer(this);
            }
            base.Delete();
        }

        public override IList<string> GetDefinedVariables(VariableListType type)
        {
            // Returns a new empty list on each call, so an instance lists no field variables of
            // its own here; field variables come through the template's proxies in
            // GetObjectVariables.
            return new List<string>();
        }

        /// <summary>
        /// Merges the variables known to the object with those of the proxy that exposes fieldName,
        /// then removes duplicates and sorts, e.g. ["b","a"] plus ["a","c"] gives ["a","b","c"].
        /// </summary>
        public override List<string> GetObjectVariables(string fieldName, VariableListType type)
        {
            List<string> objectVariables = GetObjectVariables(this, type);
            objectVariables.AddRange(GetTemplateProxyVariables(fieldName, type));
            objectVariables = objectVariables.Distinct().ToList();
            objectVariables.Sort();

            return objectVariables;
        }

        public override void RemoveBankDelegate()
        {
            if (!IsDummy)
            {
                // Unsubscribes through m_subscribedTemplate rather than Template, which may have
                // been replaced or nulled since the constructor ran.
                m_subscribedTemplate.TemplateBank.BankStatusChanged -= OnBankStatusChanged;
            }
            base.RemoveBankDelegate();
        }

        /// <summary>
        /// Rebuilds References from scratch and always returns true; an unresolved reference is
        /// still recorded with a null ObjectInstance, so every matching field node gets an entry.
        /// </summary>
        public override bool ComputeReferences(bool suppressTypeErrors = false)
        {
            References = new List<ObjectRef>();
            var exposedFields = Template.GetExposedFields();
            foreach (var keyPair in exposedFields)
            {
                // Each exposed field is checked against every child node, so one field can yield
                // several references if several children carry its ExposeAs name.
                foreach (XmlNode childNode in Node.ChildNodes)
                {
                    var exposedXmlNode = keyPair.Key;
                    var exposedFieldDefinition = keyPair.Value;

                    // Only children named by the field's ExposeAs attribute and defined with Units
                    // "ObjectRef" are treated as references; other exposed fields are skipped.
                    if (childNode.Name != exposedXmlNode.Attributes["ExposeAs"].Value || null == exposedFieldDefinition || exposedFieldDefinition.Units != "ObjectRef")
                        continue;

                    var objectRef = new ObjectRef();
                    // A name that resolves to this instance itself is not accepted from the local
                    // lookup and falls through to the global search.
                    if (ObjectLookup.ContainsKey(childNode.InnerText) && ObjectLookup[childNode.InnerText] != this)
                    {
                        objectRef.ObjectInstance = ObjectLookup[childNode.InnerText];
                    }
                    else
                    {
                        // search every lookup table that holds the referenced object's type
                        var validType = false;
                        IEnumerable<string> validTypes;
                        // With an AllowedType, the valid types are the keys of every
                        // type-definition set that defines that type, each key added once; without
                        // one, any configured metadata type is accepted.
                        if (null != exposedFieldDefinition.AllowedType)
                        {
                            var validTypeList = new List<string>();
                            foreach (var pair in RaveInstance.AllTypeDefinitions)
                            {
                                if (null == pair.Value.FindTypeDefinition(exposedFieldDefinition.AllowedType))
                                    continue;
                                if (!validTypeList.Contains(pair.Key))
                                    validTypeList.Add(pair.Key);
                            }
                            validTypes = validTypeList;
                        }
                        else
                        {
                            validTypes = Configuration.MetadataTypes.Select(metadataType => metadataType.Type).ToList();
                        }

                        // Find the objectLookupHashId from which we should lookup the object reference
                        Dictionary<string, IObjectInstance> objectLookup = null;
                        // Takes the first table whose type is valid, that contains the name and
                        // whose episode is "BASE" or this instance's episode; a match in another
                        // episode is skipped and the scan continues.
                        foreach (var pair in RaveInstance.ObjectLookupTables)
                        {
                            if (!validTypes.Contains(pair.Key.Type) || !pair.Value.ContainsKey(childNode.InnerText))
                                continue;
                            if (pair.Key.Episode == "BASE" || pair.Key.Episode == this.Episode)
                            {
                                validType = true;
                                objectLookup = pair.Value;
                            }
                            if (validType)
                                break;
                        }

                        if (validType && (objectLookup != null))
                        {
                            objectRef.ObjectInstance = objectLookup[childNode.InnerText];
                        }
                        else
                        {
                            // An empty field is not reported, since it just means no reference was
                            // set; a non-empty unresolved name is logged to the debug output.
                            if (childNode.InnerText != string.Empty)
                                Debug.WriteLine(@"Warning: invalid object ref: " + childNode.InnerText + @" from " + Type + @" object " + Name + @", node: " + childNode.Name);
                            objectRef.ObjectInstance = null;
                        }
                    }
                    objectRef.Node = childNode;
                    References.Add(objectRef);

                    // Registering as a referencer lets the target know this instance points at it.
                    if (null != objectRef.ObjectInstance)
                        objectRef.ObjectInstance.AddReferencer(this);
                }
            }
            return true;
        }

        public override bool HandleDroppedObject(IObjectInstance droppedObject, ITypeDefinitions globalRaveTypeDefinitions)
        {
            // Drag-and-drop is refused with an info message; returning false tells the caller that
            // nothing was applied.
            ErrorManager.HandleInfo("Template instances must be configured via the properties editor", false);
            return false;
        }
        #endregion // ObjectInstance overrides

        #region ObjectInstance properties

        /// <summary>
        /// Property referencing the template itself
        /// </summary>
        public ITemplate Template { get; private set; }

        /// <summary>
        /// Marks whether the template instance was constructed for validation purposes and is not actually attached to a template
        /// </summary>
        public bool IsDummy { get; private set; }

        // The template whose bank the status handler was subscribed to in the constructor
        private readonly ITemplate m_subscribedTemplate;
        #endregion // ObjectInstance properties

        #region ObjectInstance Event Handlers

        protected override void OnBankStatusChanged()
        {
            // Looks up the reloaded template by this instance's type and the template's name; if
            // found, the new template object replaces the old one and this instance registers with
            // it.
            if (null != Template && Rave.Types.Objects.Templates.Template.TemplateLookupTables[this.Type].ContainsKey(Template.Name))
            {
                Template = Rave.Types.Objects.Templates.Template.TemplateLookupTables[this.Type][Template.Name];
                Template.AddReferencer(this);
            }
            else
            {
                // With no template left, Delete skips RemoveReferencer and
                // GetTemplateProxyVariables cannot be used until a template is set again.
                Template = null;
            }

            base.OnBankStatusChanged();
        }
        #endregion // ObjectInstance EventHandlers

        #region Private Methods

        // Get variables defined in proxy objects for exposed fields that are part of a template instance
        private IList<string> GetTemplateProxyVariables(string fieldAlias, VariableListType type)
        {
            // Find the first proxy that exposes the given field
            ITemplateProxyObject proxyObject = null;
            // Only the first proxy that exposes the alias is used; later proxies exposing the same
            // alias are ignored.
            foreach (var tempObject in Template.ProxyObjects)
            {
                if (!tempObject.ExposesFieldAs(fieldAlias))
                    continue;

                proxyObject = tempObject;
                break;
            }

            // if we found a proxy that exposes the field as a typed variable, compile the list
            // to include all the typed variables, including typed variables in parent proxies
            var variables = new List<string>();
            // Walks the parent chain from the found proxy upward, so the proxy's own variables
            // come before its ancestors'; if no proxy was found the loop does not run and the list
            // is empty.
            for (var currentProxy = proxyObject; (null != currentProxy); currentProxy = currentProxy.Parent)
            {
                variables.AddRange(GetTemplateProxyVariables(currentProxy, type));
            }
            return variables;
        }

        private IList<string> GetTemplateProxyVariables(ITemplateProxyObject proxyObject, VariableListType type)
        {
            var templateProxyVariables = new List<string>();
            // A null proxy yields an empty list.
            if (null == proxyObject)
                return templateProxyVariables;

            var definitions = proxyObject.TypeDefinition.Fields;
            // The proxy's own XML node is read against its type definition's fields.
            templateProxyVariables.AddRange(GetDefinedVariables(proxyObject.Node, definitions, type));

            // make sure the list is distinct
            return templateProxyVariables.Distinct().ToList();
        }

        #endregion
    }
}

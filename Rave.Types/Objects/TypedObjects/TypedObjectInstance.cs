/*
 * Holds an object instance whose fields are described by a type definition, resolved from the XML
 * element name when the instance is built. Its defined variables are read from the node against
 * those fields. PopulateMissingFields compares the XML with the type definition and adds default
 * nodes for any fields that are absent, recursing into composite fields. The object is marked
 * dirty only when something was added.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.Types.Objects.Templates;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Utils;

namespace Rave.Types.Objects.TypedObjects
{
    /// <summary>
    /// Class representing an instance of a typed object
    /// </summary>
    public class TypedObjectInstance : ObjectInstance, ITypedObjectInstance
    {
        #region Constructor
        public TypedObjectInstance(XmlNode node, IObjectBank bank, string type, string episode, IDictionary<string, IObjectInstance> objectLookup, ITypeDefinitions typeDefinitions)
            : base(node, bank, type, episode, objectLookup, typeDefinitions)
        {
            // The definition is keyed by the XML element name and may be null if the type
            // definitions do not know that name.
            TypeDefinition = typeDefinitions.FindTypeDefinition(node.Name);
        }
        #endregion // Constructor

        #region ITypedObjectInstance Methods

        public ITypeDefinition TypeDefinition { get; private set; }

        /// <summary>
        /// Returns false when no definition exists for TypeName; otherwise it returns the private
        /// overload's result, which is always true.
        /// </summary>
        public bool PopulateMissingFields()
        {
            var typeDefinition = TypeDefinitions.FindTypeDefinition(TypeName);
            return (typeDefinition != null) && PopulateMissingFields(typeDefinition.Fields, Node);
        }
        #endregion

        #region ObjectInstance overrides

        public override IList<string> GetDefinedVariables(VariableListType type)
        {
            return GetDefinedVariables(Node, TypeDefinition.Fields, type);
        }

        public override List<string> GetObjectVariables(string fieldName, VariableListType type)
        {
            // fieldName is not used here; the object's variables are returned sorted.
            var objectVariables = GetObjectVariables(this, type);
            objectVariables.Sort();

            return objectVariables;
        }
        #endregion // ObjectInstance overrides

        #region Private Methods
        /// <summary>
        /// Each recursive call marks the object dirty on its own when it adds nodes. The return
        /// values of the nested calls are ignored, and a null node is left alone while still
        /// returning true.
        /// </summary>
        private bool PopulateMissingFields(IEnumerable<IFieldDefinition> fields, XmlNode node)
        {
            var nodesAdded = false;

            if (node != null)
            {
                foreach (var field in fields)
                {
                    // Check whether this field actually exists in the given xml node, and if it doesn't
                    // create a default one and insert it into the xml
                    var fieldNode = FindXmlNode(field.Name, node);
                    if (fieldNode == null)
                    {
                        nodesAdded = true;
                        fieldNode = field.GenerateDefaultXmlNode(node);
                    }

                    // If the field is a composite field recursively check whether it has any missing descendants
                    var compositeFieldDefinition = field as ICompositeFieldDefinition;
                    if (compositeFieldDefinition == null)
                        continue;

                    // A single-occurrence composite recurses into its one node, which may have
                    // just been generated above.
                    if (compositeFieldDefinition.MaxOccurs == 1)
                    {
                        PopulateMissingFields(compositeFieldDefinition.Fields, fieldNode);
                    }
                    else
                    {
                        // composite can appear multiple times, check all instances
                        foreach (XmlNode compositeFieldNode in node.ChildNodes)
                        {
                            // Every child of the parent with the composite's name is treated as
                            // one occurrence and filled in separately.
                            if (compositeFieldNode.Name != compositeFieldDefinition.Name)
                                continue;
                            PopulateMissingFields(compositeFieldDefinition.Fields, compositeFieldNode);
                        }
                    }
                }

                // Mark the object as dirty if we have added one or more fields
                if (nodesAdded)
                    MarkAsDirty();
            }
            return true;
        }
        #endregion // Private Methods
    }
}

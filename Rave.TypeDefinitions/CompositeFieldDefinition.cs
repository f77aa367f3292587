/*
 * Builds a composite field from a CompositeField definition element. Its child Field and
 * CompositeField elements are parsed recursively into Fields, and maxOccurs sets how many
 * occurrences it may have. Default XML is made by appending an element named after the field and
 * having each child definition fill it, so nested composites recurse the same way.
 */
using System.Linq;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.TypeDefinitions
{
    public class CompositeFieldDefinition : FieldDefinition, ICompositeFieldDefinition
    {
        public CompositeFieldDefinition(XmlNode definition, ITypeDefinition typeDefinition)
            : base(definition, typeDefinition)
        {
            // A missing or zero maxOccurs is treated as 1.
            MaxOccurs = GetIntegerAttributeValue(definition, "maxOccurs");
            if (MaxOccurs == 0)
            {
                MaxOccurs = 1;
            }
            Fields = ParseFieldDefinitions(definition, typeDefinition);
        }

        public IFieldDefinition[] Fields { get; private set; }
        public int MaxOccurs { get; private set; }

        public override bool DoesFieldContainObjectRef()
        {
            // True if any child field, including nested composites, holds an object reference; an
            // empty Fields gives false.
            return Fields.Any(f => f.DoesFieldContainObjectRef());
        }

        public IFieldDefinition FindFieldDefinition(string fieldName)
        {
            return Fields.FirstOrDefault(f => f.Name == fieldName);
        }

        public override XmlNode GenerateDefaultXmlNode(XmlNode parentNode)
        {
            return GenerateDefaultXmlNode(parentNode, false);
        }

        /// <summary>
        /// The element is appended to the parent before its children are filled.
        /// </summary>
        public XmlNode GenerateDefaultXmlNode(XmlNode parentNode, bool force)
        {
            // A repeating field (say maxOccurs 2) gets no default element unless forced, so
            // default XML holds no occurrence of it; the one-argument override never forces.
            if (MaxOccurs != 1 && !force)
            {
                return null;
            }
            XmlNode node = parentNode.OwnerDocument.CreateElement(Name);
            parentNode.AppendChild(node);
            foreach (IFieldDefinition field in Fields)
            {
                field.GenerateDefaultXmlNode(node);
            }
            return node;
        }
    }
}

/*
 * Field definition for a single value, adding a numeric range, an enum name and a length read from
 * the definition's attributes.
 */
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.TypeDefinitions
{
    public class SimpleFieldDefinition : FieldDefinition, ISimpleFieldDefinition
    {
        public SimpleFieldDefinition(XmlNode definition, ITypeDefinition typeDefinition)
            : base(definition, typeDefinition)
        {
            // The helpers come from FieldDefinition; how a missing attribute is read is decided
            // there.
            Min = GetFloatAttributeValue(definition, "min");
            Max = GetFloatAttributeValue(definition, "max");
            EnumName = GetAttributeValue(definition, "enum");
            Length = GetIntegerAttributeValue(definition, "length");
        }

        public string EnumName { get; private set; }
        public int Length { get; private set; }
        public float Max { get; private set; }
        public float Min { get; private set; }

        /// <summary>
        /// Simple fields without a default value produce no element and return null, so generated
        /// XML holds only fields that have defaults.
        /// </summary>
        public override XmlNode GenerateDefaultXmlNode(XmlNode parentNode)
        {
            // Only null is skipped; an empty default still produces an element with empty text.
            if (DefaultValue == null)
            {
                return null;
            }
            XmlNode node = parentNode.OwnerDocument.CreateElement(Name);
            node.InnerText = DefaultValue;
            // The element is appended to the parent as well as returned, so a caller must not
            // append it again.
            parentNode.AppendChild(node);
            return node;
        }
    }
}

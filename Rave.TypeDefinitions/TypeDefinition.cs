/*
 * Builds one object type from its definition node (name, parent name, group, description, abstract
 * flag and parsed fields) and keeps the ITypeDefinitions set it belongs to, so parent names can be
 * resolved with FindTypeDefinition. The constructor also scans the fields once to set the object,
 * wave and bank reference flags. GetDescendantTypes walks every loaded type's inheritsFrom chain
 * and caches the result on the first call, so types added to ObjectTypes after that call are never
 * in the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.TypeDefinitions
{
    public class TypeDefinition : ITypeDefinition
    {
        private List<ITypeDefinition> m_descendantTypes;

        public TypeDefinition(XmlNode definition, ITypeDefinitions typeDefinitions)
        {
            TypeDefinitions = typeDefinitions;
            // A definition without a name attribute throws a NullReferenceException here, because
            // the indexer returns null for a missing attribute.
            Name = definition.Attributes["name"].Value;
            InheritsFrom = definition.Attributes["inheritsFrom"] != null ? definition.Attributes["inheritsFrom"].Value : null;
            Group = definition.Attributes["group"] != null ? definition.Attributes["group"].Value : null;
            Description = definition.Attributes["description"] != null ? definition.Attributes["description"].Value : null;
            // Only the exact value "yes" marks the type abstract; "Yes" or "true" leave it false.
            IsAbstract = definition.Attributes["isAbstract"] != null && definition.Attributes["isAbstract"].Value == "yes";
            // The fields receive this type as their owner before the reference flags are set, and
            // the loop below reads the parsed array.
            Fields = FieldDefinition.ParseFieldDefinitions(definition, this);

            // A field that holds an object reference is never checked for WaveRef or BankRef
            // units.
            foreach (IFieldDefinition field in Fields)
            {
                if (field.DoesFieldContainObjectRef())
                {
                    ContainsObjectRef = true;
                }
                else if (field.Units == "WaveRef")
                {
                    ContainsWaveRef = true;
                }
                else if (field.Units == "BankRef")
                {
                    ContainsBankRef = true;
                }
            }
        }

        public bool ContainsBankRef { get; private set; }
        public bool ContainsObjectRef { get; private set; }
        public bool ContainsWaveRef { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Fields can be replaced through this setter, but the three Contains flags are computed
        /// only in the constructor and are not updated.
        /// </summary>
        public IFieldDefinition[] Fields { get; set; }
        public string Group { get; private set; }
        public string InheritsFrom { get; private set; }
        public bool IsAbstract { get; private set; }
        public string Name { get; private set; }
        public ITypeDefinitions TypeDefinitions { get; private set; }

        public IFieldDefinition FindFieldDefinition(string fieldName)
        {
            // The match is case-sensitive and covers only the entries of Fields; the result is
            // null when no entry has that name.
            return Fields.FirstOrDefault(f => f.Name == fieldName);
        }

        public IFieldDefinition[] FindObjectRefFields()
        {
            return Fields.Where(f => f.DoesFieldContainObjectRef()).ToArray();
        }

        /// <summary>
        /// Builds an element named after the type with a name attribute, then appends default
        /// children in field order.
        /// </summary>
        public XmlNode GenerateDefaultXmlNode(XmlDocument parentDoc, string objectName)
        {
            // The element takes the type name, and ObjectInstance.Node reads TypeName back from
            // that element name.
            XmlNode node = parentDoc.CreateElement(Name);
            XmlAttribute nameAttribute = parentDoc.CreateAttribute("name");
            nameAttribute.Value = objectName;
            node.Attributes.Append(nameAttribute);
            foreach (IFieldDefinition field in Fields)
            {
                field.GenerateDefaultXmlNode(node);
            }
            return node;
        }

        /// <summary>
        /// Result is cached on first call and includes this type itself.
        /// </summary>
        public IEnumerable<ITypeDefinition> GetDescendantTypes()
        {
            if (m_descendantTypes == null)
            {
                m_descendantTypes = new List<ITypeDefinition> { this };
                foreach (ITypeDefinition objectType in TypeDefinitions.ObjectTypes)
                {
                    // Walks each type's inheritsFrom chain upward until it reaches this type's name
                    // or a type with no parent.
                    for (ITypeDefinition searchType = objectType; searchType != null && !string.IsNullOrEmpty(searchType.InheritsFrom);
                         searchType = TypeDefinitions.FindTypeDefinition(searchType.InheritsFrom))
                    {
                        // For a chain C inherits B, B inherits A and this type A: the walk from C
                        // checks C (parent B), then B (parent A), so C is added. The break keeps
                        // any type from being added twice.
                        if (searchType.InheritsFrom == Name)
                        {
                            m_descendantTypes.Add(objectType);
                            break;
                        }
                    }
                }
            }
            // The cached list itself is returned, not a copy.
            return m_descendantTypes;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

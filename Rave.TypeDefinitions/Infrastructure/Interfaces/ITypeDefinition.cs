/*
 * Contract for an object type definition: its identity, its parent type, its fields and queries
 * over them, such as reference flags, field lookup, default XML and descendant types.
 */
using System.Collections.Generic;
using System.Xml;

namespace Rave.TypeDefinitions.Infrastructure.Interfaces
{
    /// <summary>
    /// One object type: its name, parent type and fields (inherited fields first once loaded).
    /// </summary>
    public interface ITypeDefinition
    {
        bool ContainsBankRef { get; }
        bool ContainsObjectRef { get; }
        bool ContainsWaveRef { get; }
        string Description { get; }
        /// <summary>
        /// Settable, so the field list can be replaced after the definition is created.
        /// </summary>
        IFieldDefinition[] Fields { get; set; }
        string Group { get; }
        string InheritsFrom { get; }
        bool IsAbstract { get; }
        string Name { get; }
        ITypeDefinitions TypeDefinitions { get; }

        IFieldDefinition FindFieldDefinition(string fieldName);
        IFieldDefinition[] FindObjectRefFields();
        XmlNode GenerateDefaultXmlNode(XmlDocument parentDoc, string objectName);
        IEnumerable<ITypeDefinition> GetDescendantTypes();
    }
}

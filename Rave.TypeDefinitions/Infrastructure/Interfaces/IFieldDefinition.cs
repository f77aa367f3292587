using System.Xml;

namespace Rave.TypeDefinitions.Infrastructure.Interfaces
{
    /// <summary>
    /// One field of an object type, read from its definition node.
    /// </summary>
    public interface IFieldDefinition
    {
        bool AllowOverrideControl { get; }
        string AllowedType { get; }
        string DefaultValue { get; }
        string Description { get; }
        string DisplayGroup { get; }
        bool Ignore { get; }
        string Name { get; }
        XmlNode Node { get; }
        ITypeDefinition TypeDefinition { get; set; }
        string TypeName { get; }
        string Units { get; }
        bool Visible { get; }

        bool DoesFieldContainObjectRef();
        XmlNode GenerateDefaultXmlNode(XmlNode parentNode);
    }

    /// <summary>
    /// A field holding one value (number, enum, string, reference).
    /// </summary>
    public interface ISimpleFieldDefinition : IFieldDefinition
    {
        string EnumName { get; }
        int Length { get; }
        float Max { get; }
        float Min { get; }
    }

    /// <summary>
    /// A field made of nested fields, which may repeat up to MaxOccurs times.
    /// </summary>
    public interface ICompositeFieldDefinition : IFieldDefinition
    {
        IFieldDefinition[] Fields { get; }
        int MaxOccurs { get; }

        IFieldDefinition FindFieldDefinition(string fieldName);
        XmlNode GenerateDefaultXmlNode(XmlNode parentNode, bool force);
    }
}

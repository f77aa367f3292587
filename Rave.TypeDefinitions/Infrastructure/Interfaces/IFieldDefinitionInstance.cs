/*
 * Contracts for a field definition as used in one place, where only the default can differ from
 * the definition. Simple instances add the value range, enum name and length; composite instances
 * add the subfields and the occurrence limit.
 */
using System.Xml;

namespace Rave.TypeDefinitions.Infrastructure.Interfaces
{
    /// <summary>
    /// A field definition as used in one place, with an optional default of its own.
    /// </summary>
    public interface IFieldDefinitionInstance
    {
        bool AllowOverrideControl { get; }
        string AllowedType { get; }
        /// <summary>
        /// In FieldDefinitionInstance this is the own default when it is non-empty, otherwise the
        /// definition's.
        /// </summary>
        string DefaultValue { get; }
        string Description { get; }
        string DisplayGroup { get; }
        IFieldDefinition FieldDef { get; }
        bool Ignore { get; }
        string Name { get; }
        XmlNode Node { get; }
        /// <summary>
        /// Settable although the rest is read-only; FieldDefinitionInstance writes it through to
        /// the shared definition.
        /// </summary>
        ITypeDefinition TypeDefinition { get; set; }
        string TypeName { get; }
        string Units { get; }
        bool Visible { get; }

        /// <summary>
        /// Return null when the field is not of that kind; FieldDefinitionInstance builds a new
        /// wrapper on every call.
        /// </summary>
        ICompositeFieldDefinitionInstance AsCompositeField();
        ISimpleFieldDefinitionInstance AsSimpleField();
    }

    public interface ISimpleFieldDefinitionInstance : IFieldDefinitionInstance
    {
        string EnumName { get; }
        int Length { get; }
        float Max { get; }
        float Min { get; }
        ISimpleFieldDefinition SimpleFieldDef { get; }
    }

    public interface ICompositeFieldDefinitionInstance : IFieldDefinitionInstance
    {
        ICompositeFieldDefinition CompositeFieldDef { get; }
        IFieldDefinition[] Fields { get; }
        int MaxOccurs { get; }
    }
}

/*
 * Wraps a field definition so that one use of it can carry its own default. Every member except
 * DefaultValue is read straight through to the wrapped definition. The simple and composite
 * subclasses also keep the definition under its typed interface, so their extra members need no
 * casts.
 */
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.TypeDefinitions
{
    /// <summary>
    /// Wrapper that pairs a field definition with an optional per-use default. An empty
    /// override falls back to the definition's default.
    /// </summary>
    public class FieldDefinitionInstance : IFieldDefinitionInstance
    {
        private readonly string m_defaultValue;

        public FieldDefinitionInstance(IFieldDefinition fieldDefinition, string defaultValue)
        {
            FieldDef = fieldDefinition;
            m_defaultValue = defaultValue;
        }

        public bool AllowOverrideControl { get { return FieldDef.AllowOverrideControl; } }
        public string AllowedType { get { return FieldDef.AllowedType; } }
        /// <summary>
        /// A null or empty override gives the definition's default. Example: an override of "" over
        /// a definition default of "0" gives "0".
        /// </summary>
        public string DefaultValue { get { return string.IsNullOrEmpty(m_defaultValue) ? FieldDef.DefaultValue : m_defaultValue; } }
        public string Description { get { return FieldDef.Description; } }
        public string DisplayGroup { get { return FieldDef.DisplayGroup; } }
        public IFieldDefinition FieldDef { get; private set; }
        public bool Ignore { get { return FieldDef.Ignore; } }
        public string Name { get { return FieldDef.Name; } }
        public XmlNode Node { get { return FieldDef.Node; } }
        /// <summary>
        /// This setter writes to the wrapped definition, so the change is seen by every wrapper of
        /// that definition.
        /// </summary>
        public ITypeDefinition TypeDefinition { get { return FieldDef.TypeDefinition; } set { FieldDef.TypeDefinition = value; } }
        public string TypeName { get { return FieldDef.TypeName; } }
        public string Units { get { return FieldDef.Units; } }
        public bool Visible { get { return FieldDef.Visible; } }

        public ICompositeFieldDefinitionInstance AsCompositeField()
        {
            var composite = FieldDef as ICompositeFieldDefinition;
            // Each call makes a new wrapper that carries the raw override, not the resolved
            // default. It returns null when the field is not composite.
            return composite != null ? new CompositeFieldDefinitionInstance(composite, m_defaultValue) : null;
        }

        public ISimpleFieldDefinitionInstance AsSimpleField()
        {
            var simple = FieldDef as ISimpleFieldDefinition;
            return simple != null ? new SimpleFieldDefinitionInstance(simple, m_defaultValue) : null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SimpleFieldDefinitionInstance : FieldDefinitionInstance, ISimpleFieldDefinitionInstance
    {
        public SimpleFieldDefinitionInstance(ISimpleFieldDefinition fieldDefinition, string defaultValue)
            : base(fieldDefinition, defaultValue)
        {
            // Kept next to the base's FieldDef as the same object under its simple-field
            // interface.
            SimpleFieldDef = fieldDefinition;
        }

        public string EnumName { get { return SimpleFieldDef.EnumName; } }
        public int Length { get { return SimpleFieldDef.Length; } }
        public float Max { get { return SimpleFieldDef.Max; } }
        public float Min { get { return SimpleFieldDef.Min; } }
        public ISimpleFieldDefinition SimpleFieldDef { get; private set; }
    }

    public class CompositeFieldDefinitionInstance : FieldDefinitionInstance, ICompositeFieldDefinitionInstance
    {
        public CompositeFieldDefinitionInstance(ICompositeFieldDefinition fieldDefinition, string defaultValue)
            : base(fieldDefinition, defaultValue)
        {
            // Kept next to the base's FieldDef as the same object under its composite-field
            // interface.
            CompositeFieldDef = fieldDefinition;
        }

        public ICompositeFieldDefinition CompositeFieldDef { get; private set; }
        public IFieldDefinition[] Fields { get { return CompositeFieldDef.Fields; } }
        public int MaxOccurs { get { return CompositeFieldDef.MaxOccurs; } }
    }
}

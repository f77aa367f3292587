using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.TypeDefinitions
{
    /// <summary>
    /// Base of the field definitions: the attributes every field carries. Field elements become
    /// simple fields and CompositeField elements composite fields.
    /// </summary>
    public abstract class FieldDefinition : IFieldDefinition
    {
        protected FieldDefinition(XmlNode definition, ITypeDefinition typeDefinition)
        {
            Node = definition;
            TypeDefinition = typeDefinition;
            Name = GetAttributeValue(definition, "name");
            TypeName = GetAttributeValue(definition, "type");
            Units = GetAttributeValue(definition, "units");
            DefaultValue = GetAttributeValue(definition, "default");
            Description = GetAttributeValue(definition, "description");
            DisplayGroup = GetAttributeValue(definition, "displayGroup");
            AllowedType = GetAttributeValue(definition, "allowedType");
            AllowOverrideControl = GetAttributeValue(definition, "allowOverrideControl") == "yes";
            Ignore = GetAttributeValue(definition, "ignore") == "yes";
            // Fields are shown unless marked visible="no".
            Visible = GetAttributeValue(definition, "visible") != "no";
        }

        public bool AllowOverrideControl { get; private set; }
        public string AllowedType { get; private set; }
        public string DefaultValue { get; private set; }
        public string Description { get; private set; }
        public string DisplayGroup { get; private set; }
        public bool Ignore { get; private set; }
        public string Name { get; private set; }
        public XmlNode Node { get; private set; }
        public ITypeDefinition TypeDefinition { get; set; }
        public string TypeName { get; private set; }
        public string Units { get; private set; }
        public bool Visible { get; private set; }

        /// <summary>
        /// A simple field holds an object reference when its units say so; a composite when any
        /// of its fields does.
        /// </summary>
        public virtual bool DoesFieldContainObjectRef()
        {
            return Units == "ObjectRef";
        }

        public abstract XmlNode GenerateDefaultXmlNode(XmlNode parentNode);

        /// <summary>
        /// Reads the Field and CompositeField children of a definition node in file order.
        /// </summary>
        public static IFieldDefinition[] ParseFieldDefinitions(XmlNode definition, ITypeDefinition typeDefinition)
        {
            var fields = new List<IFieldDefinition>();
            foreach (XmlNode child in definition.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Field":
                        fields.Add(new SimpleFieldDefinition(child, typeDefinition));
                        break;
                    case "CompositeField":
                        fields.Add(new CompositeFieldDefinition(child, typeDefinition));
                        break;
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// Null when the attribute is missing.
        /// </summary>
        protected static string GetAttributeValue(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// 0 when the attribute is missing.
        /// </summary>
        protected static int GetIntegerAttributeValue(XmlNode node, string name)
        {
            string value = GetAttributeValue(node, name);
            return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 0 when the attribute is missing.
        /// </summary>
        protected static float GetFloatAttributeValue(XmlNode node, string name)
        {
            string value = GetAttributeValue(node, name);
            return value == null ? 0 : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

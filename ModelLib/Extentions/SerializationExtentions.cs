using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using ModelLib.CustomAttributes;
using ModelLib.Types;

namespace ModelLib.Extentions
{
    /// <summary>
    /// Reads and writes object models in the XML form of the object banks: the object is an element named by
    /// its type (attributes name, folder, ...), each field a child element named by the field, a composite
    /// field an element holding its own fields, a list one element per entry (named by its XmlElement name),
    /// a reference the referenced object's name, an enum its value's name, a flag "yes" or "no" (an unset
    /// TriState has no element). Numbers are written in the invariant culture.
    /// </summary>
    public static class SerializationExtentions
    {
        /// <summary>
        /// Builds a model of type T from an object's node. Fields start at their Default value; elements that
        /// name no field are left out of the model (and written back unchanged by SerialializeToNode).
        /// </summary>
        public static T DeserializeToModel<T>(this XmlNode node) where T : ModelBase, new()
        {
            return (T)ReadModel(typeof(T), node);
        }

        /// <summary>
        /// Writes a model as an object node. A model read by DeserializeToModel is written into the document
        /// of the node it came from, keeping that node's name, attributes and the elements the model does not
        /// know; otherwise a new document is used and the element is named by the type.
        /// </summary>
        public static XmlNode SerialializeToNode<T>(this T model) where T : ModelBase
        {
            var source = model.SourceNode;
            var document = source == null ? new XmlDocument() : source.OwnerDocument;
            return WriteModel(model, source == null ? typeof(T).Name : source.Name, document, source);
        }

        private static ModelBase ReadModel(Type type, XmlNode node)
        {
            var model = (ModelBase)Activator.CreateInstance(type);
            model.SourceNode = node;
            var properties = GetFields(type);
            foreach (var property in properties)
            {
                var defaultAttribute = property.GetCustomAttribute<DefaultAttribute>();
                if (defaultAttribute != null && !IsList(property.PropertyType) && !IsComposite(property.PropertyType))
                {
                    property.SetValue(model, ParseValue(property.PropertyType, defaultAttribute.Value));
                }
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                var property = properties.FirstOrDefault(p => GetElementName(p) == child.Name);
                if (child.NodeType != XmlNodeType.Element || property == null)
                {
                    continue;
                }

                if (IsList(property.PropertyType))
                {
                    var list = (IList)property.GetValue(model);
                    if (list == null)
                    {
                        list = (IList)Activator.CreateInstance(property.PropertyType);
                        property.SetValue(model, list);
                    }

                    list.Add(ReadModel(property.PropertyType.GetGenericArguments()[0], child));
                }
                else if (IsComposite(property.PropertyType))
                {
                    property.SetValue(model, ReadModel(property.PropertyType, child));
                }
                else
                {
                    property.SetValue(model, ParseValue(property.PropertyType, child.InnerText));
                }
            }

            return model;
        }

        private static XmlElement WriteModel(ModelBase model, string name, XmlDocument document, XmlNode source)
        {
            var element = document.CreateElement(name);
            CopyAttributes(source, element);
            var properties = GetFields(model.GetType());
            foreach (var property in properties)
            {
                var value = property.GetValue(model);
                var elementName = GetElementName(property);
                var list = value as IList;
                if (list != null)
                {
                    foreach (ModelBase item in list)
                    {
                        element.AppendChild(WriteModel(item, elementName, document, item.SourceNode));
                    }
                }
                else if (value != null && IsComposite(value.GetType()))
                {
                    var nested = (ModelBase)value;
                    element.AppendChild(WriteModel(nested, elementName, document, nested.SourceNode));
                }
                else
                {
                    var text = FormatValue(value);
                    if (text != null)
                    {
                        var child = document.CreateElement(elementName);
                        child.InnerText = text;
                        CopyAttributes(source == null ? null : source[elementName], child);
                        element.AppendChild(child);
                    }
                }
            }

            if (source != null)
            {
                foreach (XmlNode child in source.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element && properties.All(p => GetElementName(p) != child.Name))
                    {
                        element.AppendChild(document.ImportNode(child, true));
                    }
                }
            }

            return element;
        }

        /// <summary>
        /// The public read/write properties of a model, base type's first, in declaration order.
        /// </summary>
        private static List<PropertyInfo> GetFields(Type type)
        {
            var types = new List<Type>();
            for (var t = type; t != null && t != typeof(ModelBase); t = t.BaseType)
            {
                types.Insert(0, t);
            }

            return types.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToList();
        }

        private static string GetElementName(PropertyInfo property)
        {
            var xmlElement = property.GetCustomAttribute<XmlElementAttribute>();
            return xmlElement != null && !string.IsNullOrEmpty(xmlElement.ElementName) ? xmlElement.ElementName : property.Name;
        }

        private static bool IsList(Type type)
        {
            return typeof(IList).IsAssignableFrom(type) && type.IsGenericType;
        }

        /// <summary>
        /// A field holding its own fields (a reference is written as a plain value).
        /// </summary>
        private static bool IsComposite(Type type)
        {
            return typeof(ModelBase).IsAssignableFrom(type) && type != typeof(ObjectRef);
        }

        private static void CopyAttributes(XmlNode from, XmlElement to)
        {
            if (from == null || from.Attributes == null)
            {
                return;
            }

            foreach (XmlAttribute attribute in from.Attributes)
            {
                to.SetAttribute(attribute.Name, attribute.Value);
            }
        }

        private static object ParseValue(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }

            if (type == typeof(ObjectRef))
            {
                return new ObjectRef { Reference = text };
            }

            text = text.Trim();
            if (type.IsEnum)
            {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var xmlEnum = field.GetCustomAttribute<XmlEnumAttribute>();
                    if (string.Equals(xmlEnum != null ? xmlEnum.Name : field.Name, text, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase))
                    {
                        return field.GetValue(null);
                    }
                }

                throw new FormatException(string.Format("\"{0}\" is not a value of {1}", text, type.Name));
            }

            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The element text of a value, or null when the value has no element.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null || value is TriState && (TriState)value == TriState.Unset)
            {
                return null;
            }

            var objectRef = value as ObjectRef;
            if (objectRef != null)
            {
                return objectRef.Reference;
            }

            if (value is Enum)
            {
                var xmlEnum = value.GetType().GetField(value.ToString()).GetCustomAttribute<XmlEnumAttribute>();
                return xmlEnum != null ? xmlEnum.Name : value.ToString();
            }

            if (value is float || value is double)
            {
                return ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

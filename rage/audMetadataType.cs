/*
 * Turns settings XML nodes into read-only descriptions: audMetadataType for a metadata type and
 * audMetadataFile for one of that type's data files. Both constructors read attributes through the
 * shared Text and Flag helpers. A missing attribute therefore becomes an empty string or false
 * rather than an exception. Both Type values are upper-cased the same way, so they compare equal
 * whatever case the XML used.
 */
using System.Xml;

namespace rage
{
    /// <summary>
    /// A kind of metadata object (sounds, categories, ...) the editor browses and the metadata
    /// compiler builds, read from the attributes of its settings node (attribute = property
    /// name; flags are "true"/"false"). Type is the upper-case name, TypeNotUpper as written.
    /// </summary>
    public class audMetadataType
    {
        public audMetadataType(XmlNode node)
        {
            // Text never returns null, so the ToUpper below works even when the attribute is
            // absent.
            TypeNotUpper = Text(node, "Type");
            // Upper-cases with the current culture; for example, "Sound" becomes "SOUND".
            Type = TypeNotUpper.ToUpper();
            NameSpaceName = Text(node, "NameSpaceName");
            ClassFactoryCodePath = Text(node, "ClassFactoryCodePath");
            CodePath = Text(node, "CodePath");
            DataPath = Text(node, "DataPath");
            TemplatePath = Text(node, "TemplatePath");
            DisableAutoCheckOut = Flag(node, "DisableAutoCheckOut");
            UseHeirarchy = Flag(node, "UseHeirarchy");
            CanViewHeirarchy = Flag(node, "CanViewHeirarchy");
            CanAudition = Flag(node, "CanAudition");
            AllowMultiCheckout = Flag(node, "AllowMultiCheckout");
        }

        public string Type { get; private set; }
        public string TypeNotUpper { get; private set; }
        public string NameSpaceName { get; private set; }
        public string ClassFactoryCodePath { get; private set; }
        public string CodePath { get; private set; }
        public string DataPath { get; private set; }
        public string TemplatePath { get; private set; }
        public bool DisableAutoCheckOut { get; private set; }
        public bool UseHeirarchy { get; private set; }
        public bool CanViewHeirarchy { get; private set; }
        public bool CanAudition { get; private set; }
        public bool AllowMultiCheckout { get; private set; }

        /// <summary>
        /// Shows the name with the case it had in the XML.
        /// </summary>
        public override string ToString()
        {
            return TypeNotUpper;
        }

        internal static string Text(XmlNode node, string name)
        {
            // Attribute names are matched exactly, including case.
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? string.Empty : attribute.Value;
        }

        internal static bool Flag(XmlNode node, string name)
        {
            bool value;
            // bool.TryParse ignores case and surrounding whitespace, so "True" and " true " are
            // accepted. Anything else, including "1", "yes" or a missing attribute, gives false.
            return bool.TryParse(Text(node, name), out value) && value;
        }
    }

    /// <summary>
    /// One metadata data file of a type (per episode), read like audMetadataType.
    /// </summary>
    public class audMetadataFile
    {
        public audMetadataFile(XmlNode node)
        {
            Name = audMetadataType.Text(node, "Name");
            // Upper-cased the same way as audMetadataType.Type, so a file's type compares directly
            // with a type's Type.
            Type = audMetadataType.Text(node, "Type").ToUpper();
            Episode = audMetadataType.Text(node, "Episode");
            DataPath = audMetadataType.Text(node, "DataPath");
            OutputFile = audMetadataType.Text(node, "OutputFile");
            // Absent or unparsable values leave the flag false.
            ShowInBrowser = audMetadataType.Flag(node, "ShowInBrowser");
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public string Episode { get; private set; }
        public string DataPath { get; private set; }
        public string OutputFile { get; private set; }
        public bool ShowInBrowser { get; private set; }

        /// <summary>
        /// Displays the file by its Name, which is empty when the attribute is missing.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

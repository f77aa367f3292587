/*
 * Reads one Value child of an Enum element into the strings the editor writes and shows, with
 * defaults for optional attributes.
 */
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;

namespace Rave.TypeDefinitions.Infrastructure.EnumEntry
{
    /// <summary>
    /// One Value element of an enum; the display name falls back to the value name.
    /// </summary>
    public class EnumValueEntry : IEnumValueEntry
    {
        public EnumValueEntry(XmlNode node)
        {
            // A Value element without a name attribute gets null from this indexer, so the
            // constructor throws.
            ValueName = node.Attributes["name"].Value;
            DisplayName = node.Attributes["displayName"] != null ? node.Attributes["displayName"].Value : ValueName;
            // A missing description becomes an empty string, never null.
            Description = node.Attributes["description"] != null ? node.Attributes["description"].Value : string.Empty;
        }

        public string Description { get; private set; }
        public string DisplayName { get; private set; }
        public string ValueName { get; private set; }

        public override string ToString()
        {
            // Controls that list entries via ToString show the display name, not the value name.
            return DisplayName;
        }
    }
}

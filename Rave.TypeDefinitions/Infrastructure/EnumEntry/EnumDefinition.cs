using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;

namespace Rave.TypeDefinitions.Infrastructure.EnumEntry
{
    /// <summary>
    /// An enum read from an Enum element of the type definitions: its Value children in file order.
    /// </summary>
    public class EnumDefinition : IEnumDefinition
    {
        public EnumDefinition(XmlNode node)
        {
            Name = node.Attributes["name"].Value;
            var values = new List<IEnumValueEntry>();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "Value")
                {
                    values.Add(new EnumValueEntry(child));
                }
            }
            Values = values.ToArray();
        }

        public string Name { get; private set; }
        public IEnumValueEntry[] Values { get; private set; }

        /// <summary>
        /// Null when no value has that name.
        /// </summary>
        public IEnumValueEntry FindEnumFromValue(string valueName)
        {
            return Values.FirstOrDefault(v => v.ValueName == valueName);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

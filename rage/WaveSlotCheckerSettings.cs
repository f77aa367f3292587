using System;
using System.Collections.Generic;
using System.Xml;

namespace rage
{
    /// <summary>
    /// The WaveSlotChecker element of the project settings: the size limit of each wave slot per
    /// platform tag.
    /// </summary>
    public class WaveSlotCheckerSettings
    {
        public WaveSlotCheckerSettings(XmlNode node)
        {
            WaveSlotLimits = new Dictionary<string, IList<KeyValuePair<string, uint>>>(StringComparer.OrdinalIgnoreCase);
            if (node == null)
            {
                return;
            }
            foreach (XmlNode limits in node.SelectNodes("Limits"))
            {
                var list = new List<KeyValuePair<string, uint>>();
                foreach (XmlNode limit in limits.SelectNodes("Limit"))
                {
                    list.Add(new KeyValuePair<string, uint>(Attribute(limit, "Slot").ToUpper(), uint.Parse(Attribute(limit, "Size"))));
                }
                WaveSlotLimits[Attribute(limits, "Platform")] = list;
            }
        }

        /// <summary>
        /// Keyed by platform tag (case ignored); slot names are upper case.
        /// </summary>
        public Dictionary<string, IList<KeyValuePair<string, uint>>> WaveSlotLimits { get; private set; }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }
    }
}

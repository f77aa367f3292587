using System;
using System.Collections.Generic;
using System.Xml;

namespace rage
{
    public enum audBuildElementType
    {
        Waves,
        Metadata
    }

    /// <summary>
    /// One step of a build set: a wave pack or a metadata type, by name.
    /// </summary>
    public class audBuildElement
    {
        public audBuildElement(audBuildElementType type, string name)
        {
            Type = type;
            Name = name;
        }

        public audBuildElementType Type { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A named list of build steps, read from &lt;BuildSet name="..."&gt;&lt;Waves name="..."/&gt;&lt;Metadata name="..."/&gt;&lt;/BuildSet&gt;.
    /// </summary>
    public class audBuildSet
    {
        public audBuildSet(XmlNode node)
        {
            Name = node.Attributes["name"].Value;
            BuildElements = new List<audBuildElement>();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    var type = (audBuildElementType)Enum.Parse(typeof(audBuildElementType), child.Name, true);
                    BuildElements.Add(new audBuildElement(type, child.Attributes["name"].Value));
                }
            }
        }

        public string Name { get; private set; }

        public List<audBuildElement> BuildElements { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}

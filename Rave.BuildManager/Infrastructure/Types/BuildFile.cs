using System;
using System.Xml;
using Rave.BuildManager.Infrastructure.Enums;

namespace Rave.BuildManager.Infrastructure.Types
{
    /// <summary>
    /// An output file of a build module of the project settings:
    /// &lt;OutputFile File="//depot/audio/build/{platform}/WaveSlots.xml" Checkout="true" Lock="false" Resolve="Theirs" /&gt;.
    /// A file the build checks out without a lock is resolved as Resolve says when it changed on
    /// the server meanwhile.
    /// </summary>
    public class BuildFile
    {
        public BuildFile(XmlNode node)
        {
            File = Attribute(node, "File");
            Checkout = string.Compare(Attribute(node, "Checkout"), "true", true) == 0;
            Lock = string.Compare(Attribute(node, "Lock"), "true", true) == 0;
            ResolveType resolve;
            Resolve = Enum.TryParse(Attribute(node, "Resolve"), true, out resolve) ? resolve : ResolveType.None;
        }

        public string File { get; private set; }
        public bool Checkout { get; private set; }
        public bool Lock { get; private set; }
        public ResolveType Resolve { get; private set; }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? string.Empty : attribute.Value;
        }
    }
}

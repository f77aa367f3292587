using System.Xml;

namespace rage
{
    /// <summary>
    /// One project of the project list: its name is the "name" attribute of its node, the other
    /// values are child elements of the node, so a Save of the list keeps every change.
    /// </summary>
    public class audProjectEntry
    {
        public audProjectEntry(XmlNode node)
        {
            Node = node;
        }

        public XmlNode Node { get; private set; }

        public string Name
        {
            get { return Node.Attributes["name"] == null ? null : Node.Attributes["name"].Value; }
        }

        public string AssetServer
        {
            get { return Get("AssetServer"); }
        }

        public string AssetProject
        {
            get { return Get("AssetProject"); }
        }

        public string UserName
        {
            get { return Get("UserName"); }
        }

        public string Password
        {
            get { return Get("Password"); }
        }

        public string DepotRoot
        {
            get { return Get("DepotRoot"); }
            set { Set("DepotRoot", value); }
        }

        /// <summary>
        /// The depot path of the project settings XML.
        /// </summary>
        public string ProjectSettings
        {
            get { return Get("ProjectSettings"); }
            set { Set("ProjectSettings", value); }
        }

        private string Get(string name)
        {
            XmlNode child = Node.SelectSingleNode(name);
            return child == null ? string.Empty : child.InnerText;
        }

        private void Set(string name, string value)
        {
            XmlNode child = Node.SelectSingleNode(name) ?? Node.AppendChild(Node.OwnerDocument.CreateElement(name));
            child.InnerText = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

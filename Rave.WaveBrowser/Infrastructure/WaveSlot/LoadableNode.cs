/*
 * Represents a bank, pack or bank folder that a wave slot can load, as a tree node whose text is
 * its name and whose icon depends on its type. Name and type are fixed at construction. Serialise
 * writes both as a Loadable element under the XML node that a slot passes in.
 */
using System.Windows.Forms;
using System.Xml;

namespace Rave.WaveBrowser.Infrastructure.Nodes.WaveSlot
{
    /// <summary>
    /// Holds the name and type of a bank, pack or bank folder that a slot can load
    /// </summary>
    public class LoadableNode : TreeNode
    {
        public enum LoadableType
        {
            BANK,
            PACK,
            BANKFOLDER
        }

        private readonly string m_Name;
        private readonly LoadableType m_Type;

        public LoadableNode(string name, LoadableType type)
        {
            Text = m_Name = name;
            m_Type = type;

            // Each type picks its own index into the tree view's image list, and the same index is
            // used whether the node is selected or not. A value outside the three members leaves
            // both indices at their defaults.
            switch (type) 
            {
                case LoadableType.BANK:
                    SelectedImageIndex = ImageIndex = 2;
                    break;
                case LoadableType.PACK:
                    SelectedImageIndex = ImageIndex = 3;
                    break;
                case LoadableType.BANKFOLDER:
                    SelectedImageIndex = ImageIndex = 4;
                    break;
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public LoadableType Type
        {
            get { return m_Type; }
        }

        public void Serialise(XmlNode parentNode)
        {
            XmlNode dependency = (parentNode.OwnerDocument.CreateElement("Loadable"));
            dependency.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("type"));
            dependency.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("name"));

            // The type is written as the enum member name, so BANKFOLDER is stored as the text
            // BANKFOLDER, and the element becomes the last child of parentNode.
            dependency.Attributes["type"].Value = Type.ToString();
            dependency.Attributes["name"].Value = Name;

            parentNode.AppendChild(dependency);
        }
    }
}

/*
 * Editor plugin that takes its display name from the settings XML and, on EditNodes, opens a modal
 * category editor dialog bound to the given tree view and the shared remote control. GetName
 * returns null until Init has found a name.
 */
using System.Xml;
using System.Windows.Forms;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Instance;

namespace Rave.CategoryEditor
{
    public class CategoryEditor : IRAVEEditorPlugin
    {
        private string m_Name;

        public void EditNodes(TreeView treeView)
        {
            var editor = new frmCategoryEditor();
            editor.Init(treeView, RaveInstance.RemoteControl);
            editor.ShowDialog();
        }

        public string GetName()
        {
            return m_Name;
        }

        public bool Init(XmlNode settings)
        {
            // Only children named "Name" reach the assignment, because the default case's continue
            // skips to the next node. If several are present, the last one wins.
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        break;
                    default:
                        continue;
                }
                m_Name = node.InnerText;
            }

            // Init fails when no Name child exists or its text is empty.
            if (string.IsNullOrEmpty(m_Name))
                return false;
            return true;
        }

        public void Shutdown() { }
    }
}

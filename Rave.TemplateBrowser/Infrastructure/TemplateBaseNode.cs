using System.Windows.Forms;

namespace Rave.TemplateBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node of the template tree, shown by its name.
    /// </summary>
    public class TemplateBaseNode : TreeNode
    {
        public TemplateBaseNode(string name)
            : base(name)
        {
        }
    }
}

using System.Windows.Forms;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// Edits the nodes of a hierarchy browser's tree.
    /// </summary>
    public interface IRAVEEditorPlugin : IRAVEPlugin
    {
        void EditNodes(TreeView treeView);
    }
}

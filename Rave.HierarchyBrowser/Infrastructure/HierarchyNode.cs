using System.Windows.Forms;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
  /// <summary>
  /// Tree node whose label tracks ObjectName; setting the name always overwrites Text, so direct
  /// Text edits are lost on the next rename.
  /// </summary>
  public class HierarchyNode : TreeNode
  {
    protected const string InvalidReference = "(invalid reference)";
    private string objectName;

    public string ObjectName
    {
      get
      {
        return objectName;
      }
      set
      {
        // Update the underlying name, and also the text that is displayed
        // in the tree
        objectName = value;
        Text = objectName;
      }
    }
  }

}

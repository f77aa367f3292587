/*
 * A tree node whose ObjectName setter also updates the text shown in the tree.
 */
using System.Windows.Forms;

namespace Rave.Core.HeirarchyNodes {
	public class HeirarchyNode:TreeNode {
	    protected const string InvalidReference = "(invalid reference)";
	    private string objectName;

	    public string ObjectName {
			get { return objectName; }
			set {
				objectName = value;
				Text = objectName;
			}
		}
	}
}

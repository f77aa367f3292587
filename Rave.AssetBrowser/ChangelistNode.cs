using System;
using System.Windows.Forms;
using Solvitra.AssetManager.Interfaces;

namespace Rave.AssetBrowser
{
    /// <summary>
    /// Node which represents a changelist.
    /// </summary>
    public class ChangelistNode : TreeNode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="c">Changelist that this node will represent.</param>
        public ChangelistNode(IChangeList c)
        {
            Changelist = c;
            ImageIndex = 0;
            // Refresh reads Changelist, so the assignment above must come first.
            Refresh();
        }

        public String ObjectName { get; private set; }

        /// <summary>
        /// Changelist that this node represents.
        /// </summary>
        public IChangeList Changelist { get; private set; }

        public void Refresh()
        {
            // A null or empty description gives just the number, e.g. "1234" rather than "1234 -
            // ".
            String desc = (String.IsNullOrEmpty(Changelist.Description) ? String.Empty: " - " + Changelist.Description);
            Text = ObjectName = Changelist.NumberAsString + desc;
        }
    }
}

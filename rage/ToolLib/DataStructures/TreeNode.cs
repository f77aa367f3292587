/*
 * A generic tree node holding a value, its parent link and its children.
 */
using System.Collections.Generic;

namespace rage.ToolLib.DataStructures
{
    public class TreeNode<T>
    {
        /// <summary>
        /// Pass null for a root; the constructor does not add the new node to the parent's
        /// Children, so callers must add it there themselves.
        /// </summary>
        public TreeNode(TreeNode<T> parent)
        {
            Parent = parent;
            Children = new List<TreeNode<T>>();
        }

        public TreeNode<T> Parent { get; private set; }

        public List<TreeNode<T>> Children { get; private set; }

        public T Data { get; set; }
    }
}

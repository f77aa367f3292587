/*
 * A tree held through a single root node, which may be null.
 */
namespace rage.ToolLib.DataStructures
{
    public class Tree<T>
    {
        public TreeNode<T> Root { get; set; }
    }
}

using System.Windows.Forms;
using System.Collections;

namespace Rave.ObjectBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// Encapsulates the generic stuff needed for a node-shaped object.
    /// </summary>
    public abstract class BaseNode : TreeNode
    {
        private string _episode;
        private string _objectName;
        private string _type;
        private Hashtable _iconMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseNode"/> class.
        /// It takes a name, an episode, a type and an iconMap and sets them.
        /// This constructor is called when a Node object is created.
        /// </summary>
        /// <param name="objectName">Node Object Name.</param>
        /// <param name="episode">Episode Path.</param>
        /// <param name="type">Type of the Node.</param>
        /// <param name="iconMap">TreeView ImageList.</param>
        protected BaseNode(string objectName, string episode, string type, Hashtable iconMap)
        {
            this.ObjectName = objectName;
            // This must follow the ObjectName assignment, since it reads the backing field.
            this.Text = this._objectName;
            this.Type = type;
            this.Episode = episode;
            this.IconMap = iconMap;
        }

        /// <summary>
        /// Contains the getter and setter method using to retrieve and set the episode of node object 
        /// </summary>
        public string Episode
        {
            get { return this._episode; }
            set { this._episode = value; }
        }

        /// <summary>
        /// Conatins the getter and setter method using to retrieve and set the object node
        /// </summary>
        public string ObjectName
        {
            get { return this._objectName; }
            set { this._objectName = value; }
        }

        /// <summary>
        /// Contains the getter and setter methdo using to retrieve and set the type of node object
        /// </summary>
        public string Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        /// <summary>
        /// ImageIcons indexed by node type name.
        /// </summary>
        public Hashtable IconMap
        {
            get { return this._iconMap; }
            private set { this._iconMap = value; }
        }

        /// <summary>
        /// Composes the navigation path from the item to this point.
        /// </summary>
        /// <returns>Returns the path of the node.</returns>
        public string GetObjectPath()
        {
            // A node with no parent yields just its name, with no leading separator.
            if (this.Parent == null)
                return this.ObjectName;

            // The cast assumes every ancestor is a BaseNode, and any other TreeNode parent throws
            // InvalidCastException. The path is the ancestor names joined by backslashes, so root
            // "A", child "B" and grandchild "C" give "A\B\C".
            return ((BaseNode)this.Parent).GetObjectPath() + @"\" + this.ObjectName;
        }

        /// <summary>
        /// Called to reset the label text to the object name.
        /// </summary>
        public void ResetText()
        {
            this.Text = this.ObjectName;
        }

        /// <summary>
        /// Gets the base icon index from based on the ObjectType.
        /// </summary>
        /// <returns>Returns the base icon index of the node.</returns>
        public abstract int GetBaseIconIndex();

        /// <summary>
        /// Gets the type icon index based on the ObjectType Name.
        /// Eg Operation for OperationType.
        /// </summary>
        /// <param name="typeName">Name of the ObjectType.</param>
        /// <returns>Returns the icon index of the node.</returns>
        protected int GetIconIndexForTypeName(string typeName)
        {
            // Hashtable.ContainsKey throws on a null typeName. A missing map or an unknown name
            // falls back to icon index 0.
            if (this.IconMap != null && this.IconMap.ContainsKey(typeName))
                return (int)this.IconMap[typeName];
            return 0;
        }

        /// <summary>
        /// Gets the type of the node.
        /// </summary>
        /// <returns>Returns the type of the node.</returns>
        public abstract string GetTypeDescription();
    }
}

/*
 * A tree node for a folder of bank files that keeps the path given at construction and shows the
 * "folder" icon both when selected and when not.
 */
using System.Collections;

namespace Rave.ObjectBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node standing for a folder of bank files.
    /// </summary>
    public class FolderNode : BaseNode
    {
        /// <summary>
        /// Stored as given; GetFullPath returns it unchanged, without combining it with the node's
        /// name.
        /// </summary>
        private readonly string m_path;

        public FolderNode(string name, string path, string episode, string type, Hashtable iconMap)
            : base(name, episode, type, iconMap)
        {
            m_path = path;
            SelectedImageIndex = ImageIndex = GetBaseIconIndex();
        }

        /// <summary>
        /// The folder's path.
        /// </summary>
        public string GetFullPath()
        {
            return m_path;
        }

        public override int GetBaseIconIndex()
        {
            return GetIconIndexForTypeName("folder");
        }

        public override string GetTypeDescription()
        {
            return "Folder";
        }
    }
}

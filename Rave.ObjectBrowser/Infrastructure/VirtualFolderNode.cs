using System.Collections;

namespace Rave.ObjectBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node grouping the objects of a bank that name the same virtual folder; the folder exists
    /// only in the objects' folder attribute.
    /// </summary>
    public class VirtualFolderNode : BaseNode
    {
        public VirtualFolderNode(string displayName, string episode, string type, Hashtable iconMap)
            : base(displayName, episode, type, iconMap)
        {
            SelectedImageIndex = ImageIndex = GetIconIndexForTypeName("greyFolder");
        }

        public override int GetBaseIconIndex()
        {
            return GetIconIndexForTypeName("greyFolder");
        }

        public override string GetTypeDescription()
        {
            return "Virtual Folder";
        }
    }
}

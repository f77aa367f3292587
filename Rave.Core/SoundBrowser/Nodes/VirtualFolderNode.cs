/*
 * Sound-browser node for a virtual folder. It shows the "greyFolder" icon, from the base class
 * lookup, both normally and when selected, and reports base icon index 3.
 */
using System.Collections;

namespace Rave.Core.SoundBrowser.Nodes
{
	public class VirtualFolderNode : BaseNode
	{
		private const int BaseImageIndex = 3;

		public VirtualFolderNode(string displayName, string episode, string type, Hashtable iconMap)
			: base(displayName, episode, type, iconMap)
		{
			SelectedImageIndex = ImageIndex = GetIconIndexForTypeName("greyFolder");
		}

		public override int GetBaseIconIndex()
		{
			return BaseImageIndex;
		}

		public override string GetTypeDescription()
		{
			return "Virtual Folder";
		}
	}
}

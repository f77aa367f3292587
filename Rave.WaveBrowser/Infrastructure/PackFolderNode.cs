/*
 * Defines a tree node for a folder of packs. It draws its icon from the first image slot and
 * describes itself as Pack Folder, and everything else comes from EditorTreeNode.
 */
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A folder of packs; nothing is locked through it.
    /// </summary>
    public class PackFolderNode : EditorTreeNode
    {
        private const int BASE_IMAGE_INDEX = 0;

        public PackFolderNode(IActionLog actionLog, string folderName, IWaveBrowser waveBrowser)
            : base(actionLog, folderName, waveBrowser)
        {
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }

        public override string GetTypeDescription()
        {
            return "Pack Folder";
        }
    }
}

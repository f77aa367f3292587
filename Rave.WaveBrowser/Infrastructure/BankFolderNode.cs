using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A folder of banks inside a pack; it is locked with the node above it.
    /// </summary>
    public class BankFolderNode : WaveContainerNode
    {
        private const int BASE_IMAGE_INDEX = 12;

        public BankFolderNode(IActionLog actionLog, string folderName, IWaveBrowser waveBrowser)
            : base(actionLog, folderName, waveBrowser)
        {
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }

        public override string GetTypeDescription()
        {
            return "Bank Folder";
        }
    }
}

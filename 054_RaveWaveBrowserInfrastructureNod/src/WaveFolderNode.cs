using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A folder of waves inside a bank. Waves take it as a bank folder (their paths run through
    /// it), and it is locked with its bank.
    /// </summary>
    public class WaveFolderNode : BankFolderNode
    {
        private const int BASE_IMAGE_INDEX = 20;

        public WaveFolderNode(IActionLog actionLog, string folderName, IWaveBrowser waveBrowser)
            : base(actionLog, folderName, waveBrowser)
        {
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }

        public override string GetTypeDescription()
        {
            return "Wave Folder";
        }
    }
}

using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A preset on the node above it: a tag named by its value, edited and deleted as a tag.
    /// </summary>
    public class PresetNode : TagNode
    {
        private const int BASE_IMAGE_INDEX = 28;

        public PresetNode(IActionLog actionLog, string presetName, IWaveBrowser waveBrowser)
            : base(actionLog, presetName, waveBrowser)
        {
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }

        public override string GetTypeDescription()
        {
            return "Preset";
        }
    }
}

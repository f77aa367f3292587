using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A folder of waves inside a bank. The callers take it as a bank nested in its bank (waves'
    /// parents are cast to BankNode); it is locked with the node above it, and the bank a wave
    /// belongs to is the nearest bank above that is not a wave folder.
    /// </summary>
    public class WaveFolderNode : BankNode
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

        public override bool IsNodeTypeLockable()
        {
            return false;
        }

        public override bool LockForEditing()
        {
            var parent = Parent as EditorTreeNode;
            return parent != null && parent.LockForEditing();
        }

        public override bool TryToLock()
        {
            return TryToLockParent();
        }

        public override void Unlock()
        {
        }
    }
}

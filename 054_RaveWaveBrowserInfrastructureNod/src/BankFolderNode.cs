using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A folder inside a bank; its waves are locked with the bank.
    /// </summary>
    public class BankFolderNode : EditorTreeNode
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

        public override bool IsNodeTypeLockable()
        {
            return false;
        }

        public override bool LockForEditing()
        {
            BankNode bankNode = FindParentBankNode(this);
            return bankNode != null && bankNode.LockForEditing();
        }

        public override bool TryToLock()
        {
            BankNode bankNode = FindParentBankNode(this);
            return bankNode != null && bankNode.TryToLock();
        }

        public override void Unlock()
        {
        }
    }
}

using Rave.Instance;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A wave bank: the unit the wave browser locks for editing, through a lock file on its path.
    /// </summary>
    public class BankNode : WaveContainerNode
    {
        private const int BASE_IMAGE_INDEX = 8;

        public BankNode(IActionLog actionLog, string bankName, IWaveBrowser waveBrowser)
            : base(actionLog, bankName, waveBrowser)
        {
        }

        /// <summary>
        /// The bank's path below the wave root, as wave references name it.
        /// </summary>
        public string GetBankPath()
        {
            return GetObjectPath();
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }

        public override string GetTypeDescription()
        {
            return "Bank";
        }

        public override bool IsNodeTypeLockable()
        {
            return true;
        }

        public override bool LockForEditing()
        {
            return RaveInstance.RaveAssetManager.LockWavePath(GetObjectPath());
        }

        public override bool TryToLock()
        {
            return TryToLockPath();
        }

        public override void Unlock()
        {
            RaveInstance.RaveAssetManager.UnlockWavePath(GetObjectPath());
        }
    }
}

using Rave.Instance;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A wave pack, the top of the tree: locked for editing through a lock file on its path,
    /// like a bank. Its contents are shown once it is loaded.
    /// </summary>
    public class PackNode : WaveContainerNode
    {
        private const int BASE_IMAGE_INDEX = 4;

        public PackNode(IActionLog actionLog, string displayName, IWaveBrowser waveBrowser, string packName)
            : base(actionLog, displayName, waveBrowser)
        {
            PackName = packName;
        }

        public string PackName { get; private set; }

        /// <summary>
        /// Set once the pack's wave lists are shown under the node.
        /// </summary>
        public bool IsLoaded { get; set; }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }

        public override string GetTypeDescription()
        {
            return "Pack";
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

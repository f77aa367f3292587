/*
 * Carries the data for one wave in a gesture export: its name, wave and gesture asset handles, its
 * node in the wave tree, and wave and gesture file paths in temporary and final forms. Every field
 * is a plain settable property except BankNode, which is computed from WaveNode's ancestors each
 * time it is read.
 */
using Rave.WaveBrowser.Infrastructure.Nodes;
using Solvitra.AssetManager.Interfaces;

namespace Rave.GestureExport
{
    public class GestureEntry
    {
        private string waveName;
        private IAsset waveAsset;
        private IAsset gestureAsset;
        private WaveNode waveNode;
        private string wavePath;
        private string tempWavePath;
        private string tempGesturePath;
        private string gesturePath;

        public string WaveName
        {
            get { return waveName; }
            set { waveName = value; }
        }

        public IAsset WaveAsset
        {
            get { return waveAsset; }
            set { waveAsset = value; }
        }

        public IAsset GestureAsset
        {
            get { return gestureAsset; }
            set { gestureAsset = value; }
        }

        public WaveNode WaveNode
        {
            get { return waveNode; }
            set { waveNode = value; }
        }

        public string WavePath
        {
            get { return wavePath; }
            set { wavePath = value; }
        }

        public string TempWavePath
        {
            get { return tempWavePath; }
            set { tempWavePath = value; }
        }


        public string TempGesturePath
        {
            get { return tempGesturePath; }
            set { tempGesturePath = value; }
        }

        public string GesturePath
        {
            get { return gesturePath; }
            set { gesturePath = value; }
        }

        /// <summary>
        /// Not stored, so it follows later changes to WaveNode or to the tree. For a wave under a
        /// folder under a bank, the loop checks the folder, then returns the bank on the second
        /// step.
        /// </summary>
        public BankNode BankNode
        {
            get
            {
                if (null != WaveNode)
                {
                    // The walk starts at the parent, so the wave node itself is never tested.
                    for (var parent = WaveNode.Parent;
                        null != parent;
                        parent = parent.Parent)
                    {
                        var bank = parent as BankNode;
                        if (null != bank)
                        {
                            return bank;
                        }
                    }
                }
                // Reached when WaveNode is null or no ancestor is a BankNode.
                return null;
            }
        }
    }
}

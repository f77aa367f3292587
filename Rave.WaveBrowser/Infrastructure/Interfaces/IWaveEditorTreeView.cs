using System.Collections.Generic;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The wave browser's tree of packs, banks, folders, waves, tags and presets.
    /// </summary>
    public interface IWaveEditorTreeView
    {
        TreeView GetTreeView();

        /// <summary>
        /// The top nodes of the tree.
        /// </summary>
        TreeNodeCollection GetNodes();

        List<PackNode> GetPackNodes();

        /// <summary>
        /// Shows a line of progress text under the tree.
        /// </summary>
        void SetText(string text);

        /// <summary>
        /// Selects the node at the path ("PACK\BANK"), or the wave of that name below it.
        /// </summary>
        void SelectNode(string path, string waveName);

        /// <summary>
        /// Plays the wave of the bank.
        /// </summary>
        void AuditionWave(string bankPath, string waveName);

        /// <summary>
        /// Adds the wave nodes at or below the node to the list (after clearing it when asked);
        /// waves that carry tags of their own are left out when skipCustomMetadata is set.
        /// </summary>
        void GetSelectedWaveNodes(EditorTreeNode node, bool skipCustomMetadata, IList<WaveNode> waveNodes, bool clearList = false);

        /// <summary>
        /// Puts a wave node back under the node at the tree path.
        /// </summary>
        void AddWaveNode(string parentPath, EditorTreeNode waveNode);

        /// <summary>
        /// Takes the wave out of the node at the tree path; unless skipReferenceCheck is set, the
        /// user confirms first when objects refer to it. False when it stays.
        /// </summary>
        bool DeleteWaveNode(string parentPath, string waveName, bool skipReferenceCheck);
    }
}

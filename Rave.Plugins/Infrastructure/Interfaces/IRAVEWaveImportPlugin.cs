using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// Imports files dropped on a node of the wave tree.
    /// </summary>
    public interface IRAVEWaveImportPlugin : IRAVEPlugin
    {
        void HandleDroppedFiles(IWaveBrowser waveBrowser, EditorTreeNode selectedNode, IActionLog actionLog, string[] files);
    }
}

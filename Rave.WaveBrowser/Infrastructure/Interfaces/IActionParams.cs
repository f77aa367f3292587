using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// What a user action works on.
    /// </summary>
    public interface IActionParams
    {
        IWaveBrowser WaveBrowser { get; }

        /// <summary>
        /// The node the new node goes under, or that holds the node acted on.
        /// </summary>
        EditorTreeNode ParentNode { get; }

        /// <summary>
        /// The node acted on, when there is one already.
        /// </summary>
        EditorTreeNode Node { get; }

        /// <summary>
        /// The file a wave is added or replaced from.
        /// </summary>
        string SourcePath { get; set; }

        TreeView TreeView { get; }

        IActionLog ActionLog { get; }

        string Name { get; }

        List<string> Platforms { get; }

        /// <summary>
        /// A tag's or preset's value per platform.
        /// </summary>
        Dictionary<string, string> Value { get; }

        /// <summary>
        /// The actions a bulk action holds.
        /// </summary>
        ArrayList Actions { get; }

        /// <summary>
        /// Extensions of the files beside a replaced wave that go with it (".gesture").
        /// </summary>
        List<string> OtherFileExts { get; }
    }
}

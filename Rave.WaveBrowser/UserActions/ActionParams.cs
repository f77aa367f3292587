/*
 * Carries the inputs of one user action as a plain bag of values. The constructor copies each
 * argument in, and afterwards every property except SourcePath is read-only from outside. An
 * action reads only the members it needs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    /// <summary>
    /// What a user action works on; each action reads the members it needs and the rest stay null.
    /// </summary>
    public class ActionParams : IActionParams
    {
        public ActionParams(IWaveBrowser waveBrowser, EditorTreeNode parentNode, EditorTreeNode node, string sourcePath, TreeView treeView,
                            IActionLog actionLog, string name, List<string> platforms, Dictionary<string, string> value, ArrayList actions,
                            List<string> otherFileExts)
        {
            WaveBrowser = waveBrowser;
            ParentNode = parentNode;
            Node = node;
            SourcePath = sourcePath;
            TreeView = treeView;
            ActionLog = actionLog;
            Name = name;
            Platforms = platforms;
            Value = value;
            Actions = actions;
            // Only OtherFileExts is replaced with an empty list when null, so readers can
            // enumerate it directly. Platforms, Value and Actions are kept exactly as passed and
            // may be null.
            OtherFileExts = otherFileExts ?? new List<string>();
        }

        public IWaveBrowser WaveBrowser { get; private set; }

        public EditorTreeNode ParentNode { get; private set; }

        public EditorTreeNode Node { get; private set; }

        /// <summary>
        /// SourcePath is the one property with a public setter, so it can be changed after
        /// construction.
        /// </summary>
        public string SourcePath { get; set; }

        public TreeView TreeView { get; private set; }

        public IActionLog ActionLog { get; private set; }

        public string Name { get; private set; }

        public List<string> Platforms { get; private set; }

        /// <summary>
        /// Value maps a platform name to that platform's value, as AddTagAction reads it.
        /// </summary>
        public Dictionary<string, string> Value { get; private set; }

        /// <summary>
        /// Actions is an untyped ArrayList, and BulkAction casts each entry to IUserAction when it
        /// reads them.
        /// </summary>
        public ArrayList Actions { get; private set; }

        public List<string> OtherFileExts { get; private set; }
    }
}

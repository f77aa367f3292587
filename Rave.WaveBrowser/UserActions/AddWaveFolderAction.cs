/*
 * Creates a wave folder as an undoable action: a WaveFolderNode is inserted under the parent tree
 * node and the matching directory under the platform wave root is made at once, in doAction. The
 * constructor derives the tree-relative path (parent path, backslash, name) and the disk folder
 * from it. doUndo deletes the directory and removes the node, while commit and apply only record
 * the folder add in pending wave lists, with no file copy or source-control step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
  public class AddWaveFolderAction : UserAction
  {
    private readonly string m_AssetPath;
    private readonly string m_FolderPath;
    private readonly string m_ParentPath;
    /// <summary>
    /// Built on the first doAction and kept afterwards so a redo reuses it; exposed read-only
    /// through Node.
    /// </summary>
    private WaveFolderNode m_Node;

    public AddWaveFolderAction(IActionParams parameters)
    {
      ActionParameters = parameters;
      m_ParentPath = ActionParameters.ParentNode.GetObjectPath();
      StringBuilder temp = new StringBuilder();
      temp.Append(m_ParentPath);
      temp.Append("\\");
      temp.Append(ActionParameters.Name);
      m_AssetPath = temp.ToString();
      temp = new StringBuilder();
      temp.Append(Configuration.PlatformWavePath);
      temp.Append(m_AssetPath);
      m_FolderPath = temp.ToString();
    }

    public EditorTreeNode Node  { get { return m_Node; } }

    public override string GetAssetPath()
    {
      return m_AssetPath;
    }

    protected override bool doAction()
    {
      // On redo the kept node is rejected if a sibling already has its name.
      if (m_Node != null)
      {
        foreach (EditorTreeNode check in ActionParameters.ParentNode.Nodes)
        {
          if (check.GetObjectName() == (m_Node).GetObjectName())
          {
            return false;
          }
        }
      }
      else
      {
        // A new node starts as AddedWaitingCommit on every chosen platform.
        m_Node = new WaveFolderNode(ActionParameters.ActionLog, ActionParameters.Name, ActionParameters.WaveBrowser);
        foreach (var platform in ActionParameters.Platforms)
        {
          (m_Node).AddPlatform(platform, EditorTreeNode.NodeDisplayState.AddedWaitingCommit);
        }
      }
      // If the lock fails, false is returned and m_Node stays built but not inserted.
      if ((ActionParameters.ParentNode).TryToLock())
      {
        if (ActionParameters.ParentNode.TreeView.InvokeRequired)
        {
          ActionParameters.ParentNode.TreeView.Invoke(new Func<TreeNode, int>(ActionParameters.ParentNode.Nodes.Add), m_Node);
        }
        else
        {
          ActionParameters.ParentNode.Nodes.Add(m_Node);
        }

        (m_Node).UpdateDisplay();
        ActionParameters.ParentNode.Expand();

        // Runs after Add, so the node's TreeView is set; selects the new folder.
        m_Node.TreeView.SelectedNode = m_Node;

        try
        {
          // CreateDirectory is a no-op if the folder exists; a failure is only written to debug
          // output and the action still counts as done.
          Directory.CreateDirectory(m_FolderPath);
        }
        catch (Exception)
        {
          System.Diagnostics.Debug.WriteLine("Create Directory failed - " + m_FolderPath);
        }
        return true;
      }
      return false;
    }

    protected override bool doUndo()
    {
      if (m_Node == null)
        return false;
      try
      {
        // Directory.Delete without recursion throws when the folder is not empty; then a message
        // is shown and the node is still removed.
        Directory.Delete(m_FolderPath);
      }
      catch
      {
        ErrorManager.HandleInfo("Unable to delete the directory");
      }
      
      if (ActionParameters.ParentNode.TreeView.InvokeRequired)
      {
        ActionParameters.ParentNode.TreeView.Invoke(new Action<TreeNode>(ActionParameters.ParentNode.Nodes.Remove), m_Node);
      }
      else
      {
        ActionParameters.ParentNode.Nodes.Remove(m_Node);
      }
      return true;
    }

    protected override bool doCommit()
    {
      foreach (var platform in ActionParameters.Platforms)
      {
        // E.g. parent SFX and name NEW record SFX\NEW on each platform and mark the node
        // AddedSubmitted there.
        ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordAddWaveFolder(m_ParentPath + "\\" + ActionParameters.Name);
        (m_Node).UpdateDisplayState(EditorTreeNode.NodeDisplayState.AddedSubmitted, platform, true, true);
      }
      return true; 
    }

    protected override bool doApply(IPendingWaveList wavelist, string platform)
    {
      // Only the given list gets the record; no directory is made here, that happens in doAction.
      wavelist.RecordAddWaveFolder(m_ParentPath + "\\" + ActionParameters.Name);
      return true; 
    }

    public override string GetSummary()
    {
      // E.g. "new wave folder NEW in SFX added on A,B"; unlike the wave actions, the name is not
      // uppercased.
      StringBuilder platformString = new StringBuilder();
      for (int i = 0; i < ActionParameters.Platforms.Count; i++)
      {
        platformString.Append(ActionParameters.Platforms[i]);
        if (i != ActionParameters.Platforms.Count-1)
          platformString.Append(",");
      }

      StringBuilder summaryString = new StringBuilder();
      summaryString.Append("new wave folder ");
      summaryString.Append(ActionParameters.Name);
      summaryString.Append(" in ");
      summaryString.Append(m_ParentPath);
      summaryString.Append(" added on ");
      summaryString.Append(platformString.ToString());
      return summaryString.ToString();
    }
  }
}

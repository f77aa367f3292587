/*
 * Adds one wave or MIDI file under a folder node of the wave browser tree, as an undoable action
 * with separate apply and commit steps. The constructor normalises the file name and builds three
 * paths from the parent node's object path: a tree-relative asset path, the folder on disk under
 * the platform wave root, and the full target file path. doAction checks for pending deletes and
 * same-named files in the bank, locks the parent and inserts a WaveNode, which doUndo removes
 * again. doApply copies the file locally and records it in a temporary list, while doCommit also
 * places it in a shared source-control change list and marks the node submitted on each platform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.Instance;
using System.Security;

namespace Rave.WaveBrowser.UserActions
{
  public class AddWaveAction : UserAction
  {
    /// <summary>
    /// Tree-relative path (parent path, backslash, wave name), the form searched for in the action
    /// log.
    /// </summary>
    private readonly string m_assetPath;
    /// <summary>
    /// Disk folder ending in a backslash; it is created before each copy.
    /// </summary>
    private readonly string m_folderPath;
    private readonly string m_parentPath;
    private readonly string m_waveName;
    /// <summary>
    /// Full disk path that the source file is copied to.
    /// </summary>
    private readonly string m_wavePath;

    public AddWaveAction(IActionParams parameters)
    {
      ActionParameters = parameters;
      m_parentPath = ActionParameters.ParentNode.GetObjectPath();
      // The whole source path is uppercased and spaces become underscores before the file name is
      // taken, e.g. C:\in\my wave.wav gives MY_WAVE.WAV; later name comparisons rely on this
      // uppercase form.
      m_waveName = Path.GetFileName(ActionParameters.SourcePath.ToUpper().Replace(" ", "_"));
      // Throwing here means no action object exists for a name that fails the check.
      if (!m_waveName.StringIsValidWaveOrMidiOrGrnOrTxtName())
      {
        throw new Exception(m_waveName + " in " + m_parentPath + " contains invalid characters");
      }
      StringBuilder temp;
      temp = new StringBuilder();
      temp.Append(m_parentPath);
      temp.Append("\\");
      // m_assetPath briefly holds only the parent path plus backslash so it can prefix
      // m_folderPath, and the name is appended last: parent SFX\BANK gives folder root+SFX\BANK\,
      // file root+SFX\BANK\MY_WAVE.WAV and asset SFX\BANK\MY_WAVE.WAV.
      m_assetPath = temp.ToString();

      temp = new StringBuilder();
      temp.Append(Configuration.PlatformWavePath);
      temp.Append(m_assetPath);
      m_folderPath = temp.ToString();

      temp.Append(m_waveName);
      m_wavePath = temp.ToString();

      m_assetPath += m_waveName;
    }

    public override string GetAssetPath()
    {
      return m_assetPath;
    }

    protected override bool doAction()
    {
      // A pending delete blocks a re-add; only a message is shown and the final return gives
      // false.
      if (ActionParameters.ActionLog != null && ActionParameters.ActionLog.SearchForWaveDeletion(m_assetPath) != null)
      {
        ErrorManager.HandleInfo("There is a pending delete for \"" + m_assetPath + "\" - you must commit your changes before trying to add this file again");
      }
      else if (Node != null && ActionParameters.ParentNode.Nodes.Cast<EditorTreeNode>().Any(node => node.GetObjectName() == Node.GetObjectName()))
      {
      }
      else
      {
        // Reached only when there is no pending delete and Node is new or not among the parent's
        // children; a Node whose name a sibling already has falls through to return false with no
        // message.
        BankNode bank = EditorTreeNode.FindParentBankNode(ActionParameters.ParentNode);
        ArrayList waveNodes = bank.GetChildWaveNodes();
        foreach (WaveNode wave in waveNodes)
        {
          // Names are compared without extension against uppercased node text, so MY_WAVE.MID
          // already in the bank blocks MY_WAVE.WAV.
          if (Path.GetFileNameWithoutExtension(((TreeNode)wave).Text.ToUpper()) == Path.GetFileNameWithoutExtension(m_waveName))
          {
            ErrorManager.HandleInfo("There is already a file named \"" + Path.GetFileNameWithoutExtension(wave.GetObjectName()) + "\" in this bank [" + wave.GetObjectPath() + "]");
            return false;
          }
        }

        // If the lock fails, nothing in the tree changes and false is returned.
        if (ActionParameters.ParentNode.TryToLock())
        {
          // Node is kept after undo, so a redo reinserts the same node with its platform states
          // instead of building a new one.
          if (Node == null)
          {
            Node = new WaveNode(ActionParameters.ActionLog, m_waveName, ActionParameters.WaveBrowser);
            foreach (var platform in ActionParameters.Platforms)
            {
              Node.AddPlatform(platform, EditorTreeNode.NodeDisplayState.AddedWaitingCommit);
            }
          }
          // Nodes.Add is marshalled onto the tree's UI thread when called from another thread.
          if (ActionParameters.ParentNode.TreeView.InvokeRequired)
          {
            ActionParameters.ParentNode.TreeView.Invoke(new Func<TreeNode, int>(ActionParameters.ParentNode.Nodes.Add), Node);
          }
          else
          {
            ActionParameters.ParentNode.Nodes.Add(Node);
          }

          Node.UpdateDisplay();

          // Expands the parent and every ancestor up to the root so the new node is visible.
          for (TreeNode ansNode = ActionParameters.ParentNode; (null != ansNode); ansNode = ansNode.Parent)
          {
            ansNode.Expand();
          }
          return true;
        }
      }
      return false;
    }

    protected override bool doUndo()
    {
      // Nothing to remove if doAction never created a node.
      if (Node == null)
        return false;

      if (ActionParameters.ParentNode.TreeView.InvokeRequired)
      {
        ActionParameters.ParentNode.TreeView.Invoke(new Action<TreeNode>(ActionParameters.ParentNode.Nodes.Remove), Node);
      }
      else
      {
        ActionParameters.ParentNode.Nodes.Remove(Node);
      }
      return true;
    }

    protected override bool doCommit()
    {
      try
      {
        // The change list is created on first use and stored on RaveAssetManager, so later wave
        // actions commit into the same list.
        if (RaveInstance.RaveAssetManager.WaveChangeList == null)
          RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Wave/Midi Changelist");

        // A file checked out but not in this change list is refused before anything on disk is
        // touched.
        if (RaveInstance.AssetManager.IsCheckedOut(m_wavePath) && RaveInstance.RaveAssetManager.WaveChangeList.GetAsset(m_wavePath) == null)
        {
          ErrorManager.HandleError("File is checked out in another change list - unable to submit: " + m_wavePath);
          return false;
        }

        RaveUtils.CreateRequiredDirectories(m_folderPath);

        if (File.Exists(m_wavePath))
        {
          // Setting Normal clears read-only so the overwriting File.Copy does not fail.
          File.SetAttributes(m_wavePath, FileAttributes.Normal);
        }

        File.Copy(ActionParameters.SourcePath, m_wavePath, true);

        // An existing asset is checked out; a new file is marked for add instead.
        if (RaveInstance.AssetManager.ExistsAsAsset(m_wavePath))
        {
          RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(m_wavePath, true);
        }
        else
        {
          RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForAdd(m_wavePath);
        }
      }
      catch (Exception e)
      {
        // Any failure above returns before the pending lists or node display are changed.
        ErrorManager.HandleError(e);
        return false;
      }

      IPendingWaveLists lists = ActionParameters.WaveBrowser.GetPendingWaveLists();
      foreach (var platform in ActionParameters.Platforms)
      {
        IPendingWaveList list = lists.GetPendingWaveList(platform);
        // With a backslash separator this is the same string as m_assetPath.
        string fullname = m_parentPath + Path.DirectorySeparatorChar + m_waveName;
        list.RecordAddWave(fullname);       
        Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.AddedSubmitted, platform, true, true);
      }

      return true;
    }

    protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
    {
      try
      {
        RaveUtils.CreateRequiredDirectories(m_folderPath);

        // Same copy as in doCommit but without source control; only the temporary list gets the
        // record.
        if (File.Exists(m_wavePath))
        {
          File.SetAttributes(m_wavePath, FileAttributes.Normal);
        }

        File.Copy(ActionParameters.SourcePath, m_wavePath, true);
      }
      catch (Exception e)
      {
        ErrorManager.HandleError(e);
        return false;
      }

      string fullname = m_parentPath + Path.DirectorySeparatorChar + m_waveName;
      temporaryWaveList.RecordAddWave(fullname);
      
      return true;
    }

    public override string GetSummary()
    {
      StringBuilder platformString = new StringBuilder();
      // Joins platforms with commas and no trailing comma, e.g. A and B give A,B.
      for (int i = 0; i < ActionParameters.Platforms.Count; i++)
      {
        platformString.Append(ActionParameters.Platforms[i]);
        if (i != ActionParameters.Platforms.Count-1)
          platformString.Append(",");
      }

      StringBuilder summaryString = new StringBuilder();
      summaryString.Append("new ");
      // The ".MID" test works because the name is already uppercase; any other extension is
      // reported as wave, e.g. "new wave MY_WAVE.WAV in BANK added on A,B".
      summaryString.Append(Path.GetExtension(m_waveName)==".MID"?"midi ":"wave ");
      summaryString.Append(m_waveName);
      summaryString.Append(" in ");
      summaryString.Append(ActionParameters.ParentNode.Text);
      summaryString.Append(" added on ");
      summaryString.Append(platformString.ToString());
      return summaryString.ToString();
    }
  }
}

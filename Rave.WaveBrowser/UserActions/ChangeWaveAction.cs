/*
 * Replaces the content of an existing wave or MIDI file as an undoable action. The constructor
 * builds the same tree-relative and disk paths as the add action, using the normalised uppercase
 * name. doAction refuses when the action log holds a pending delete or add for that path, then
 * saves each platform's current display state of the target node before marking it changed, and
 * doUndo restores those states. doApply copies the source over the local file and records a modify
 * in a temporary list, while doCommit first checks the file out into the shared wave change list,
 * then copies and records the modify on each platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
  public class ChangeWaveAction : UserAction
  {
    private readonly string m_assetPath;
    private readonly string m_parentPath;
    /// <summary>
    /// Per-platform display state of the node before doAction, filled by doAction and emptied by
    /// doUndo.
    /// </summary>
    private readonly Dictionary<string, EditorTreeNode.NodeDisplayState> m_previousStates;
    private readonly string m_waveName;
    private readonly string m_wavePath;

    public ChangeWaveAction(IActionParams parameters)
    {
      ActionParameters = parameters;
      m_parentPath = parameters.ParentNode.GetObjectPath();
      // Same normalisation as the add action, e.g. my wave.wav becomes MY_WAVE.WAV.
      m_waveName = Path.GetFileName(ActionParameters.SourcePath.ToUpper().Replace(" ", "_"));
      m_previousStates = new Dictionary<string, EditorTreeNode.NodeDisplayState>();

      StringBuilder temp;

      temp = new StringBuilder();
      temp.Append(m_parentPath);
      temp.Append("\\");
      temp.Append(m_waveName);
      m_assetPath = temp.ToString();

      temp = new StringBuilder();
      temp.Append(Configuration.PlatformWavePath);
      temp.Append(m_assetPath);
      m_wavePath = temp.ToString();
    }

    public override string GetAssetPath()
    {
      return m_assetPath;
    }

    protected override bool doAction()
    {
      // Both a pending delete and an uncommitted add for this path block the change.
      if (ActionParameters.ActionLog.SearchForWaveDeletion(m_assetPath) != null)
      {
        ErrorManager.HandleInfo("There is a pending delete for " + m_assetPath + " - you must commit your changes before trying to add this file again");
        return false;
      }

      if (ActionParameters.ActionLog.SearchForWaveAdd(m_assetPath) != null)
      {
        ErrorManager.HandleInfo("There is a pending add for " + m_assetPath + " - you must commit your changes before trying to edit this file");
        return false;
      }

      // If the lock fails, no display state is saved or changed.
      if (ActionParameters.ParentNode.TryToLock())
      {
        foreach (string platform in ActionParameters.Platforms)
        {
          // Dictionary.Add throws on a platform already present, so doUndo must have removed the
          // entries before doAction runs again.
          m_previousStates.Add(platform, ActionParameters.Node.GetNodeDisplayState(platform));
          ActionParameters.Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.ChangedWaitingCommit, platform, true, true);
        }

        ActionParameters.ParentNode.Expand();

        return true;
      }

      return false;
    }

    protected override bool doUndo()
    {
      foreach (string platform in ActionParameters.Platforms)
      {
        // Needs the entry saved by doAction; removing it lets a redo add it again.
        ActionParameters.Node.UpdateDisplayState(m_previousStates[platform], platform, true, true);
        m_previousStates.Remove(platform);
      }

      return true;
    }

    protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
    {
      try
      {
        // Read-only is cleared on the target first, as in the add actions, so it can be overwritten.
        if (File.Exists(m_wavePath))
          File.SetAttributes(m_wavePath, File.GetAttributes(m_wavePath) & ~FileAttributes.ReadOnly);
        File.Copy(ActionParameters.SourcePath, m_wavePath, true);
      }
      catch (Exception e)
      {
        ErrorManager.HandleError(e);
        return false;
      }

      // The recorded path equals m_assetPath.
      temporaryWaveList.RecordModifyWave(m_parentPath + "\\" + m_waveName);      

      return true;
    }

    protected override bool doCommit()
    {
      try
      {
        // The change list is created on first use and stored on RaveAssetManager, shared with the
        // other wave actions.
        if (RaveInstance.RaveAssetManager.WaveChangeList == null)
          RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Wave/Midi Changelist");

        // The file is checked out into the shared list before the copy overwrites it; an exception
        // here skips the copy.
        RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(m_wavePath, true);

        File.Copy(ActionParameters.SourcePath, m_wavePath, true);
      }
      catch (Exception e)
      {
        ErrorManager.HandleError(e);
        return false;
      }

      // Display states and pending lists are updated only after the checkout and copy succeed.
      foreach (string platform in ActionParameters.Platforms)
      {
        ActionParameters.Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.ChangedSubmitted, platform, true, true);
        ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordModifyWave(m_parentPath + "\\" + m_waveName);
      }

      return true;
    }

    public override string GetSummary()
    {
      StringBuilder platformString = new StringBuilder();
      // Joins platforms with commas and no trailing comma.
      for (int i = 0; i < ActionParameters.Platforms.Count; i++)
      {
        platformString.Append(ActionParameters.Platforms[i]);
        if (i != ActionParameters.Platforms.Count-1)
          platformString.Append(",");
      }

      StringBuilder summaryString = new StringBuilder();
      summaryString.Append("change ");
      // E.g. "change wave MY_WAVE.WAV in SFX\BANK changed on A,B"; only an uppercase .MID
      // extension reads as midi.
      summaryString.Append(Path.GetExtension(m_waveName)==".MID"?"midi ":"wave ");
      summaryString.Append(m_waveName);
      summaryString.Append(" in ");
      summaryString.Append(m_parentPath);
      summaryString.Append(" changed on ");
      summaryString.Append(platformString.ToString());
      return summaryString.ToString();
    }
  }
}

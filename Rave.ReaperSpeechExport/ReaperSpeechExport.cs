/*
 * Runs the selected speech waves through Reaper and brings the rendered output back into the wave
 * browser as pending ".PROCESSED.WAV" changes. Init reads the plugin name, the Reaper executable
 * and two flags from settings XML. Process first checks that Reaper is not running and that no
 * other change list or pending wave list is in the way. It then checks out a processed copy of
 * each wave through CheckOutWaves and CheckOutWave, stages the copies in a temp folder and runs
 * Reaper on a generated project, blocking until it exits. Finally it either calls
 * AddPendingChanges or RevertWaves. The lists of assets, checked-out files, lip-sync files,
 * existing processed waves and selected nodes are rebuilt on each Process call, filled during
 * checkout and read by the revert and import steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using rage.ToolLib.CmdLine;
using Rave.Instance;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Solvitra.AssetManager.Interfaces;
using Wavelib;

namespace Rave.ReaperSpeechExport
{
	/// <summary>
	/// Speech search plugin whose per-run state lives in instance fields, so each Process call
	/// depends on the lists it rebuilds at its own start.
	/// </summary>
	public class ReaperSpeechExport : IRAVESpeechSearchPlugin
	{
		public string GetName()
		{
			return name;
		}

		#region Init

		/// <summary>
		/// Reads each child element of the settings node. An "x86" or "x64" path is kept only if
		/// that file exists, and a later matching element replaces an earlier one. bool.Parse
		/// throws on any text other than true or false. The result is true only when a name and an
		/// existing Reaper path were both found.
		/// </summary>
		public bool Init(XmlNode settings)
		{
			foreach (XmlNode childNode in settings.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "Name":
						name = childNode.InnerText;
						break;
					case "x86":
						if (File.Exists(childNode.InnerText))
						{
							reaperPath = childNode.InnerText;
						}
						break;
					case "x64":
						if (File.Exists(childNode.InnerText))
						{
							reaperPath = childNode.InnerText;
							isX64 = true;
						}
						break;
					case "SkipCustomMetadata":
						skipCustomMetadata = bool.Parse(childNode.InnerText);
						break;
					case "RemoveVisemes":
						removeVisemes = bool.Parse(childNode.InnerText);
						break;
				}
			}

			return !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(reaperPath);
		}

		#endregion

		#region Process

		public void Process(IWaveBrowser waveBrowser, IActionLog actionLog, ArrayList nodes, IBusy busyFrm)
		{
			assets = new List<IAsset>();

			// Blocks a second run while this plugin's own Reaper launch is in flight, and also
			// refuses while any process named "reaper" is open.
			if (reaperIsExecuting || System.Diagnostics.Process.GetProcessesByName("reaper").Length != 0)
			{
				ErrorManager.HandleInfo("Reaper is currently executing - Please close Reaper before using this plugin");
				return;
			}

			// An existing wave change list is reused only when it carries this plugin's
			// description, so edits from other tools are never mixed into it.
			if (null != RaveInstance.RaveAssetManager.WaveChangeList && !RaveInstance.RaveAssetManager.WaveChangeList.Description.Equals("[Rave] - Reaper Wave Changes"))
			{
				ErrorManager.HandleInfo("Please commit pending non-Reaper related wave changes before using this plugin");
				return;
			}

			try
			{
				existingProcessedWaves = new Dictionary<string, string>();
				HashSet<string> packNames = new HashSet<string>();
				List<WaveNode> selectedWaveNodesRaw = new List<WaveNode>();
				// Collects the distinct pack names and appends every wave under each selected node
				// to one raw list. The skipCustomMetadata setting is passed through to the tree
				// view.
				foreach (EditorTreeNode node in nodes)
				{
					string packName = EditorTreeNode.FindParentPackNode(node).GetObjectName();
					packNames.Add(packName);

					IWaveEditorTreeView waveTreeView = waveBrowser.GetEditorTreeView();
					waveTreeView.GetSelectedWaveNodes(node, skipCustomMetadata, selectedWaveNodesRaw);
				}

				selectedWaveNodes = new List<WaveNode>();
				// Processed outputs are matched case-insensitively by their upper-cased name and
				// dropped, so only source waves are sent to Reaper.
				foreach (WaveNode waveNode in selectedWaveNodesRaw)
				{
					string processedFile = waveNode.GetWaveName().ToUpper();
					if (processedFile.EndsWith(".PROCESSED"))
						continue;

					selectedWaveNodes.Add(waveNode);
				}

				// Tests the unfiltered count. If only processed waves were selected,
				// selectedWaveNodes is empty, and the run later stops at the checkedOutWaves.Count
				// check.
				if (selectedWaveNodesRaw.Count == 0)
					return;

				// Make sure a pending wave list doesn't exist for all platforms for each of the packs where the waves are located so the wave list
				// can be correctly rebuilt by Reaper.
				rage.audProjectSettings projectSettings = Configuration.ProjectSettings;
				// One depot path per platform and pack. For example, 2 platforms and 3 packs give
				// up to 6 paths, and the set folds any that map to the same depot file.
				var depotPaths = new HashSet<string>();
				foreach (rage.PlatformSetting platformSetting in projectSettings.GetPlatformSettings())
				{
					foreach (string packName in packNames)
					{
						string pendingWaveListFile = packName + ".XML";
						string pendingWaveListPresistPath = Path.Combine(platformSetting.BuildInfo, "PendingWaves");
						string pendingWaveListFullPath = Path.Combine(pendingWaveListPresistPath, pendingWaveListFile);
						string depotPath = RaveInstance.AssetManager.GetDepotPath(pendingWaveListFullPath);
						depotPaths.Add(depotPath);
					}
				}

				foreach (string depotPath in depotPaths)
				{
					if (RaveInstance.AssetManager.ExistsInPendingChangeList(depotPath))
					{
						// Recovers the pack name from the list file name, so "PACK.XML" reports
						// "PACK".
						string packName = Path.GetFileNameWithoutExtension(depotPath);
						ErrorManager.HandleInfo("Pending wave list for " + packName + " pack must be checked in/reverted before using this plugin");
						return;
					}
				}

				// Checkout + rev the waves that we'd like to process.
				checkedOutWaves = new List<string>();
				checkedOutWavesWithLipsyncData = new List<string>();
				// Must run before CheckOutWaves, which checks out and marks for add through
				// WaveChangeList.
				if (!InitChangeList())
					return;

				if (!CheckOutWaves(busyFrm) || checkedOutWaves.Count == 0)
					return;

				// The source folder is only deleted here; its subfolders are recreated per file
				// below.
				string reaperSourceWavesFullPath = Path.Combine(Path.GetTempPath(), "RaveReaperSourceWaves\\");
				if (Directory.Exists(reaperSourceWavesFullPath))
				{
					Directory.Delete(reaperSourceWavesFullPath, true);
				}

				// Create local temp destination process directory.
				string reaperDestWavesFullPath = Path.Combine(Path.GetTempPath(), "RaveReaperDestWaves\\");
				if (Directory.Exists(reaperDestWavesFullPath))
				{
					Directory.Delete(reaperDestWavesFullPath, true);
				}
				Directory.CreateDirectory(reaperDestWavesFullPath);

				// Construct project and copy waves over to source directory.
				ReaperSpeechProject project = new ReaperSpeechProject(checkedOutWaves);
				foreach (string checkedOutWave in checkedOutWaves)
				{
					// Replacing the project's RenderPath part of each checked-out path with the
					// temp folder keeps the same subfolder layout under the staging folder.
					string sourceWaveFile = checkedOutWave.Replace(project.RenderPath, reaperSourceWavesFullPath);
					string sourceWaveFilePath = Path.GetDirectoryName(sourceWaveFile);
					if (!Directory.Exists(sourceWaveFilePath))
					{
						Directory.CreateDirectory(sourceWaveFilePath);
					}

					// Copy without overwrite; the staging folder was just emptied, so only a
					// duplicate path would collide.
					File.Copy(checkedOutWave, sourceWaveFile);
				}

				// Generate the Reaper project file and execute Reaper cmd line.
				string projectFileName = project.Generate(isX64, reaperSourceWavesFullPath);
				// An empty file name from Generate means no project was written, so the checkouts
				// made so far are undone.
				if (string.IsNullOrEmpty(projectFileName))
				{
					ErrorManager.HandleInfo("Failed to generate Reaper project file...");
					RevertWaves(busyFrm);
					return;
				}

				ExecuteReaper(busyFrm, projectFileName);

				// Default answer is Yes, which keeps the changes; No reverts every asset recorded
				// during checkout.
				if (ErrorManager.HandleQuestion("Reaper has finished executing. Would you like to keep your pending changes? These must be submitted manually in RAVE. Select 'No' to revert your changes.", MessageBoxButtons.YesNo, DialogResult.Yes, false) == DialogResult.Yes)
				{
					// Make pending edits and renames.
					AddPendingChanges(waveBrowser, busyFrm, selectedWaveNodes, checkedOutWaves, checkedOutWavesWithLipsyncData);
				}
				else
				{
					// Revert.
					RevertWaves(busyFrm);
				}
			}
			finally
			{
				// Runs on every exit path, including the early returns after validation.
				busyFrm.Close();
			}
		}

		#endregion

		#region ToString

		public override string ToString()
		{
			return GetName();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Deletes local processed files without touching depot state. The path is built from the
		/// upper-cased object path with every ".WAV" replaced, so "DIR/A.WAV" becomes
		/// "...\DIR\A.PROCESSED.WAV".
		/// </summary>
		private static void DeleteProcessedWaves(IEnumerable<WaveNode> waveNodes)
		{
			foreach (WaveNode waveNode in waveNodes)
			{
				string wavePath = Configuration.PlatformWavePath + waveNode.GetObjectPath().ToUpper();
				wavePath = wavePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

				string waveProcessedPath = wavePath.Replace(".WAV", ".PROCESSED.WAV");
				if (File.Exists(waveProcessedPath))
				{
					File.Delete(waveProcessedPath);
				}
			}
		}

		/// <summary>
		/// Looks among the wave's siblings for an exact, case-sensitive name match on the processed
		/// name. Returns null when the wave has no parent or no such sibling exists.
		/// </summary>
		private static EditorTreeNode FindProcessedWaveNode(WaveNode waveNode)
		{
			string processedWaveName = waveNode.GetObjectName().Replace(".WAV", ".PROCESSED.WAV");
			return waveNode.Parent?.Nodes.Cast<EditorTreeNode>().FirstOrDefault(wnode => wnode.GetObjectName() == processedWaveName);
		}

		/// <summary>
		/// Three phases: restore lip-sync chunks onto the processed files, refresh through a dummy
		/// action, then tag, import and rename-tag per wave. Any exception reverts the change list
		/// and deletes the local processed files.
		/// </summary>
		private void AddPendingChanges(IWaveBrowser waveBrowser, IBusy busyFrm, IList<WaveNode> selectedWaveNodes, IEnumerable<string> checkedOutWaves, ICollection<string> checkOutWavesWithLipsyncData)
		{
			busyFrm.SetUnknownDuration(true);
			busyFrm.SetStatusText("Adding pending wave changes...");

			try
			{
				// First apply the lipsync xml data onto the processed wave.
				foreach (string checkedOutWave in checkedOutWaves)
				{
					if (!checkOutWavesWithLipsyncData.Contains(checkedOutWave))
						continue;

					byte[] lipsyncData;
					// The side file written by CheckOutWave is read whole; the int cast limits it
					// to files under 2 GB.
					using (var br = new BinaryReader(new FileStream(checkedOutWave + LipsyncExtension, FileMode.Open)))
					{
						lipsyncData = br.ReadBytes((int)br.BaseStream.Length);
					}

					// Writes the saved bytes back as an XARB chunk on the checked-out processed
					// file, which lip-sync stripping left without one.
					var wavefile = new bwWaveFile(checkedOutWave);
					var waveChunk = new bwRaveChunk(Xarb, lipsyncData);
					wavefile.AddRaveChunk(waveChunk);
					wavefile.Save();
				}

				// Refresh AM so it has the pending edits.
				IUserAction waveCache = waveBrowser.CreateAction(ActionType.Dummy, null);
				if (waveCache.Action())
				{
					waveBrowser.GetActionLog().AddAction(waveCache);
				}

				// Now add these as pending changes on each bank that these waves reside in.
				foreach (WaveNode waveNode in selectedWaveNodes)
				{
					EditorTreeNode parentNode = (EditorTreeNode)waveNode.Parent;
					PackNode parentPack = EditorTreeNode.FindParentPackNode(waveNode);
					string waveName = waveNode.GetObjectName();
					string wavePath = waveNode.GetObjectPath();
					// Each platform maps to an empty current value for the "DoNotBuild" tag added
					// to the source wave.
					var currentValues = waveNode.GetPlatforms().ToDictionary(platform => platform, platform => string.Empty);

					ActionParams modifyWaveParams = new ActionParams(waveBrowser, waveNode, null, null, null, null, "DoNotBuild", waveNode.GetPlatforms(), currentValues, null, null);
					IUserAction modifyWaveAction = waveBrowser.CreateAction(ActionType.AddTag, modifyWaveParams);
					if (modifyWaveAction.Action())
					{
						waveBrowser.GetActionLog().AddAction(modifyWaveAction);
					}

					BankNode bankNode = EditorTreeNode.FindParentBankNode(waveNode);
					// A case-insensitive scan of the bank's waves decides whether the processed
					// output replaces an existing node (ChangeWave) or is added as a new one
					// (AddWave).
					bool processedWaveExists = false;
					var processedWaveName = waveName.Replace(".WAV", ".PROCESSED.WAV");
					var processedWaveNameUpper = processedWaveName.ToUpper();
					ArrayList childWaveNodes = bankNode.GetChildWaveNodes();
					foreach (WaveNode childWaveNode in childWaveNodes)
					{
						if (childWaveNode.Text.ToUpper() == processedWaveNameUpper)
						{
							processedWaveExists = true;
						}
					}

					string processedWavePath = waveNode.GetObjectPath();
					processedWavePath = processedWavePath.Replace(".WAV", ".PROCESSED.WAV");
					// Tries several locations for Reaper's output, each only if the previous one
					// is missing: the full object path, the path below the pack's SCRIPTED_SPEECH
					// folder, that path minus its first folder, the bank name, and finally the
					// folder root. For example, "PACK\SCRIPTED_SPEECH\A\B" gives "A\B" and then
					// "B".
					var reaperSourceWavesFilePath = Path.Combine(Path.GetTempPath(), "RaveReaperDestWaves", processedWavePath);
					var checkRelativeWaveFile = $"{parentPack.PackName}\\SCRIPTED_SPEECH\\";
					var relativeWavePath = parentNode.GetObjectPath().ToUpper().Replace(checkRelativeWaveFile, string.Empty);
					if (!File.Exists(reaperSourceWavesFilePath))
					{
						reaperSourceWavesFilePath = Path.Combine(Path.GetTempPath(), "RaveReaperDestWaves", relativeWavePath, processedWaveName);
					}

					if (!File.Exists(reaperSourceWavesFilePath) && relativeWavePath.Contains("\\"))
					{
						var checkRelativePath = relativeWavePath.Substring(relativeWavePath.IndexOf('\\') + 1);
						reaperSourceWavesFilePath = Path.Combine(Path.GetTempPath(), "RaveReaperDestWaves", checkRelativePath, processedWaveName);
					}

					if (!File.Exists(reaperSourceWavesFilePath))
					{
						reaperSourceWavesFilePath = Path.Combine(Path.GetTempPath(), "RaveReaperDestWaves", bankNode.GetObjectName(), processedWaveName);
					}

					if (!File.Exists(reaperSourceWavesFilePath))
					{
						reaperSourceWavesFilePath = Path.Combine(Path.GetTempPath(), "RaveReaperDestWaves", processedWaveName);
					}

					if (!File.Exists(reaperSourceWavesFilePath))
					{
						// Caught below, which reverts and deletes the processed files for every
						// selected wave, not just this one.
						throw new Exception("Failed to find processed wave: " + reaperSourceWavesFilePath);
					}

					ActionType waveImportActionType = processedWaveExists ? ActionType.ChangeWave : ActionType.AddWave;
					if (processedWaveExists)
					{
						waveImportActionType = ActionType.ChangeWave;
						string existingProcessedWave;
						// The map is keyed by object path and filled by CheckOutWave. The rendered
						// file overwrites the checked-out processed copy, and the read-only flag
						// is cleared.
						existingProcessedWaves.TryGetValue(wavePath, out existingProcessedWave);
						if (null != existingProcessedWave)
						{
							File.Copy(reaperSourceWavesFilePath, existingProcessedWave, true /*overrite*/);
							File.SetAttributes(existingProcessedWave, FileAttributes.Normal);
						}
						else
						{
							ErrorManager.HandleError("Failed to lookup path for existing processed wave: " + waveName);
						}
					}

					// The import targets the source wave's parent folder, using the rendered file
					// in the temp output folder.
					ActionParams importProcessedWaveParams = new ActionParams(waveBrowser, (EditorTreeNode)waveNode.Parent, null, reaperSourceWavesFilePath, null, null, null, waveNode.GetPlatforms(), null, null, null);
					IUserAction importedProcessedWaveAction = waveBrowser.CreateAction(waveImportActionType, importProcessedWaveParams);
					if (importedProcessedWaveAction.Action())
					{
						waveBrowser.GetActionLog().AddAction(importedProcessedWaveAction);
					}

					EditorTreeNode processedWaveNode = FindProcessedWaveNode(waveNode);

					// The rename tag is placed on the processed node, and its value per platform
					// is the source wave's name.
					currentValues = waveNode.GetPlatforms().ToDictionary(platform => platform, platform => waveNode.GetObjectName());
					ActionParams renameWaveParams = new ActionParams(waveBrowser, processedWaveNode, null, reaperSourceWavesFilePath, null, null, "rename", waveNode.GetPlatforms(), currentValues, null, null);
					IUserAction renameWaveAction = waveBrowser.CreateAction(ActionType.AddTag, renameWaveParams);
					if (renameWaveAction.Action())
					{
						waveBrowser.GetActionLog().AddAction(renameWaveAction);
					}
				}
			}
			catch (Exception ex)
			{
				// The revert runs only while a change list still exists.
				ErrorManager.HandleError("Failed to add pending changes: " + ex.Message);
				if (null != RaveInstance.RaveAssetManager.WaveChangeList)
				{
					RevertWaves(busyFrm);
				}
				DeleteProcessedWaves(selectedWaveNodes);
			}
		}

		/// <summary>
		/// Creates the plugin's change list only when none exists. A failure is reported and makes
		/// Process stop before any checkout.
		/// </summary>
		private bool InitChangeList()
		{
			if (null == RaveInstance.RaveAssetManager.WaveChangeList)
			{
				try
				{
					RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] - Reaper Wave Changes");
				}
				catch (Exception ex)
				{
					ErrorManager.HandleError(ex);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Progress is the share of waves already handled, so the wave at index 3 of 12 shows 25%.
		/// Per-wave failures are gathered into one message instead of stopping the loop.
		/// </summary>
		private bool CheckOutWaves(IBusy busyFrm)
		{
			busyFrm.SetProgress(0);
			busyFrm.SetStatusText("Checking out Waves");
			busyFrm.Show();

			var errors = new System.Text.StringBuilder();
			for (int i = 0; i < selectedWaveNodes.Count; i++)
			{
				busyFrm.SetProgress((int)(((float)i / (float)selectedWaveNodes.Count) * 100));
				WaveNode waveNode = selectedWaveNodes[i];
				if (!CheckOutWave(waveNode, busyFrm, errors))
				{
					return false;
				}
				Application.DoEvents();
			}

			busyFrm.Hide();
			if (errors.Length != 0)
			{
				// Default answer is No, which reverts everything checked out so far and ends the
				// run.
				if (ErrorManager.HandleQuestion($"Rave Encountered the following errors during check out. Do you wish to continue?{Environment.NewLine}{Environment.NewLine}{errors}", MessageBoxButtons.YesNo, DialogResult.No, false) == DialogResult.No)
				{
					RevertWaves(busyFrm);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Syncs the source wave and, if it is in the depot, its processed copy. The processed file
		/// is checked out when it exists as an asset and marked for add otherwise. Then the
		/// processed file is replaced with a fresh copy of the source. Exceptions are appended to
		/// errors, not thrown.
		/// </summary>
		private bool CheckOutWave(WaveNode waveNode, IBusy busyFrm, System.Text.StringBuilder errors)
		{
			string wavePath = waveNode.GetObjectPath();
			string waveFile = Path.Combine(Configuration.PlatformWavePath, wavePath.ToUpper());
			waveFile = waveFile.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			string processedWaveFile = waveFile.Replace(".WAV", ".PROCESSED.WAV");

			busyFrm.SetStatusText("Checking out " + wavePath);
			try
			{
				RaveInstance.AssetManager.GetLatest(waveFile, true);

				if (RaveInstance.AssetManager.ExistsAsAsset(processedWaveFile, true))
				{
					RaveInstance.AssetManager.GetLatest(processedWaveFile, true);
				}

				IAsset asset;
				if (RaveInstance.AssetManager.ExistsAsAsset(processedWaveFile, false))
				{
					asset = RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(processedWaveFile, true);
					File.SetAttributes(processedWaveFile, FileAttributes.Normal);
					// Add throws on a repeated object path, and that exception is caught and
					// recorded as an error.
					existingProcessedWaves.Add(waveNode.GetObjectPath(), processedWaveFile);
				}
				else
				{
					asset = RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForAdd(processedWaveFile);
				}

				// Any old processed content is discarded so Reaper starts from the current source
				// wave.
				File.Delete(processedWaveFile);
				File.Copy(waveFile, processedWaveFile, true);
				File.SetAttributes(processedWaveFile, FileAttributes.Normal);

				// Lip-sync bytes are stashed in a side file before the chunks are stripped below,
				// so they can be written back onto the processed copy once the editor has rendered
				// it. A stale .lipsync file left from an earlier run is overwritten; any other
				// failure is recorded by the catch as an error, though the copy is already in
				// checkedOutWaves.
				checkedOutWaves.Add(processedWaveFile);

				// Stripping happens on the processed copy only, and the source wave is left
				// untouched.
				var waveFileInfo = new bwWaveFile(processedWaveFile, false);

				if (!removeVisemes)
				{
					// Lip-sync bytes are kept only when removeVisemes is false. Otherwise the
					// chunk is dropped and nothing is restored later.
					IRiffChunk chunk = waveFileInfo.GetChunk(Xarb);
					if (null != chunk)
					{
						bwRaveChunk raveChunk = chunk as bwRaveChunk;
						if (null != raveChunk)
						{
							using (var bw = new BinaryWriter(new FileStream(processedWaveFile + LipsyncExtension, FileMode.Create)))
							{
								checkedOutWavesWithLipsyncData.Add(processedWaveFile);
								bw.Write(raveChunk.Bytes);
								bw.Flush();
							}
						}
					}
				}

				// Remove the viseme data from the processed waves...
				waveFileInfo.RemoveRaveChunks();
				waveFileInfo.Save();

				// Recorded so RevertWaves can undo this checkout or add.
				if (null != asset)
				{
					assets.Add(asset);
				}
			}
			catch (Exception ex)
			{
				errors.AppendLine(ex.Message);
			}

			return true;
		}

		/// <summary>
		/// Starts Reaper with the quoted project path and "-close:nosave", then pumps UI messages
		/// every 20 ms until the Finished callback clears reaperIsExecuting. The handler is
		/// detached afterwards so later runs do not share it.
		/// </summary>
		private void ExecuteReaper(IBusy busyFrm, string projectFileName)
		{
			busyFrm.SetUnknownDuration(true);
			busyFrm.SetStatusText("Waiting for Reaper to terminate...");
			busyFrm.Show();

			var executor = new NoOutputAsyncCommandExecutor();
			executor.Finished += OnReaperExecutionFinished;
			reaperIsExecuting = true;
			executor.Execute(reaperPath, $"\"{projectFileName}\" -close:nosave");
			while (reaperIsExecuting)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			executor.Finished -= OnReaperExecutionFinished;

			busyFrm.Hide();
		}

		/// <summary>
		/// The success flag is ignored; any finish ends the wait loop.
		/// </summary>
		private void OnReaperExecutionFinished(bool success)
		{
			reaperIsExecuting = false;
		}

		/// <summary>
		/// Reverts each recorded asset. The change list is deleted only when it has no assets left,
		/// and the field is nulled so InitChangeList creates a new one next time. Errors are
		/// reported, not rethrown.
		/// </summary>
		private void RevertWaves(IBusy busyFrm)
		{
			busyFrm.SetStatusText("Reverting pending wave changes...");
			busyFrm.SetUnknownDuration(true);
			busyFrm.Show();
			Application.DoEvents();

			try
			{
				foreach (IAsset asset in assets)
				{
					asset.Revert(true);
				}

				if (null != RaveInstance.RaveAssetManager.WaveChangeList && !RaveInstance.RaveAssetManager.WaveChangeList.Assets.Any())
				{
					RaveInstance.RaveAssetManager.WaveChangeList.Delete();
					RaveInstance.RaveAssetManager.WaveChangeList = null;
				}
			}
			catch (Exception ex)
			{
				ErrorManager.HandleError(ex);
			}

			busyFrm.Hide();
		}

		#endregion

		
		#region Member Data

		private const string LipsyncExtension = ".lipsync";
		/// <summary>
		/// RIFF chunk id under which the lip-sync data is read and written back.
		/// </summary>
		private const string Xarb = "XARB";

		private IList<IAsset> assets;
		/// <summary>
		/// Object path of a source wave mapped to its local processed file, holding only waves
		/// whose processed copy already existed as an asset.
		/// </summary>
		private Dictionary<string, string> existingProcessedWaves;
		private bool isX64;
		private string name;
		/// <summary>
		/// Set by ExecuteReaper, cleared by the Finished callback, and checked by Process to refuse
		/// re-entry.
		/// </summary>
		private bool reaperIsExecuting;

		private string reaperPath;
		private bool removeVisemes;

		private bool skipCustomMetadata;

		private IList<string> checkedOutWaves;
		/// <summary>
		/// The subset of checkedOutWaves that has a lip-sync side file to restore.
		/// </summary>
		private IList<string> checkedOutWavesWithLipsyncData;

		private IList<WaveNode> selectedWaveNodes;

		#endregion
	}
} // namespace Rave.ReaperSpeechExport

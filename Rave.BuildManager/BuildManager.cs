/*
 * Runs audio builds and commits their output to the asset store. Build takes a build set and turns
 * its wave and metadata elements into queued entries, one changelist per platform and pack.
 * Another Build overload queues a single metadata type as data or code. BuildQueueAndCheckin shows
 * a busy form and pumps UI messages while a worker thread runs ProcessBuildQueue, which calls the
 * external wave builder or metadata compiler for each entry. Then it shows compiler output, and
 * either checks the changelist in or offers to revert it. m_building, m_succeeded, m_buildQueue
 * and m_buildInfo are shared between the UI thread and the worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;

using rage;
using rage.Compiler;
using rage.ToolLib;

using Rave.BuildManager.Infrastructure.Enums;
using Rave.BuildManager.Infrastructure.Interfaces;
using Rave.BuildManager.Infrastructure.Types;
using Rave.BuildManager.Popups;
using Rave.BuildManager.WaveSlots;
using Rave.Instance;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.Utils.Popups;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.BuildManager
{
	public class BuildManager : IBuildManager
	{
		/// <summary>
		/// Raised before any metadata build so that edited banks are on disk before the compiler
		/// reads them.
		/// </summary>
		public event Action SaveAllBanks;

		#region Protected Types

		/// <summary>
		/// One unit of work for the worker thread. For wave entries MetadataBuildType keeps its
		/// default value and is not read; PackName is null unless packs were requested.
		/// </summary>
		private struct BuildQueueEntry
		{
			public audBuildElement BuildElement
			{
				get; set;
			}

			public IChangeList Changelist
			{
				get; set;
			}

			public MetadataBuildType MetadataBuildType
			{
				get; set;
			}

			public string PackName
			{
				get; set;
			}

			public string PlatformTag
			{
				get; set;
			}

			public string SyncChangelistNumber
			{
				get; set;
			}
		}

		#endregion

		#region Constructor

		public BuildManager(IWaveBrowser waveBrowser)
		{
			if (waveBrowser == null)
			{
				throw new ArgumentNullException("waveBrowser");
			}

			m_waveBrowser = waveBrowser;
			waveSlotChecker = new WaveSlotChecker();
			m_buildQueue = new List<BuildQueueEntry>();
			m_buildInfo = new List<KeyValuePair<string, KeyValuePair<List<BuildOutputElement>, XElement>>>();
		}

		#endregion

		/// <summary>
		/// The lock is reentrant for the UI thread, and BuildQueue pumps messages while holding it,
		/// so m_building is what turns away a second Build started from the UI during a build. The
		/// steps are: check for uncommitted wave edits, sync tools, ask about auto-submit, build
		/// each platform in turn, then compare wave slot sizes from before and after the build.
		/// </summary>
		public void Build(audBuildSet buildSet, string platformTag, ISet<string> packNames = null)
		{
			lock (this)
			{
				if (m_building)
				{
					ErrorManager.HandleInfo("A build is already in progress. Wait until it has finished...");
					return;
				}

				// Build results from the previous call are dropped here and only here, so all
				// queues run by this call add to one list.
				m_buildInfo.Clear();

				// We only GetLatest the wavebuildtools when we have Wave elements.
				bool includesWaveBuild =
					buildSet.BuildElements.Any(
						element => element.Type == audBuildElementType.Waves);
				if (includesWaveBuild)
				{
					if (m_waveBrowser.GetActionLog().GetCommitLogCount() > 0)
					{
						ErrorManager.HandleError("There are uncommitted wave browser changes - please commit these before building");
						return;
					}

					GetLatestWaveBuildTools();

					// Only packs listed in packsSyncAwc have their SFX output folder synced first,
					// and the match is case-insensitive because of ToUpper. A failed sync is only
					// reported, and the build goes on.
					if (packNames != null)
					{
						foreach (var packName in packNames)
						{
							if (packName != null && packsSyncAwc.Contains(packName.ToUpper()))
							{
								foreach (var ps in Configuration.ActivePlatformSettings)
								{
									// This sync covers every active platform when all platforms
									// are requested, whether or not BuildEnabled is set. The build
									// loop below skips platforms that are not enabled.
									if (platformTag == ALL_PLATFORMS || ps.PlatformTag == platformTag)
									{
										string pathToBigBlockFile = Path.Combine(ps.BuildOutput, "SFX", packName) + "\\";
										if (!RaveInstance.AssetManager.GetLatest(pathToBigBlockFile, true))
										{
											ErrorManager.HandleInfo("Failed to grab latest on " + pathToBigBlockFile);
										}
									}
								}
							}

						}
					}
				}

				bool includesMetadataBuild =
					buildSet.BuildElements.Any(
						element => element.Type == audBuildElementType.Metadata);

				if (includesMetadataBuild)
				{
					SaveAllBanks.Raise();
					GetLatestMetadataCompiler();
				}

				// Cancel stops the build before anything is queued or any changelist is created.
				DialogResult dlgResult = CheckForAutoSubmit();
				if (DialogResult.Cancel == dlgResult)
				{
					return;
				}

				m_autoSubmit = (DialogResult.Yes == dlgResult);

				var platformsTags = Configuration.ActivePlatformSettings.Select(ps => ps.PlatformTag).ToList();
				// Sizes are taken before any wave build so CheckWaveSlotLimits can compare them
				// with the sizes after the build.
				IList<WaveSlotSizes> preWaveSlotSizes = null;
				if (includesWaveBuild)
				{
					preWaveSlotSizes = waveSlotChecker.GetWaveSlotSizes(platformsTags);
				}

				foreach (var ps in Configuration.ActivePlatformSettings)
				{
					// A platform is built if its tag matches exactly, or if all platforms were
					// requested and it is build-enabled. For example, with tag "All Platforms", an
					// active platform that has BuildEnabled false is skipped.
					if (ps.PlatformTag != platformTag &&
						(platformTag != ALL_PLATFORMS || !ps.BuildEnabled)) continue;

					var waveElements = new List<audBuildElement>();
					var metadataElements = new List<audBuildElement>();

					foreach (audBuildElement element in buildSet.BuildElements)
					{
						if (element.Type == audBuildElementType.Waves)
						{
							waveElements.Add(element);
						}
						else
						{
							metadataElements.Add(element);
						}
					}

					if (packNames == null)
					{
						// includesMetadataBuild controls whether output windows are shown, so a
						// wave-only set shows none. Any failed platform ends the whole Build call,
						// and later platforms are not attempted.
						if (waveElements.Any() && !BuildElements(waveElements, $"{buildSet.Name} - Waves", ps.PlatformTag, null, includesMetadataBuild))
						{
							return;
						}
					}
					else
					{
						// Any stops at the first pack whose build fails, so later packs are not
						// built. Each pack gets its own changelist, with the pack name in its
						// description.
						if (packNames.Any(packName => waveElements.Any() && !BuildElements(waveElements, $"{buildSet.Name} - Waves", ps.PlatformTag, packName, includesMetadataBuild)))
						{
							return;
						}
					}

					if (packNames == null)
					{
						if (metadataElements.Any() && !BuildElements(metadataElements, $"{buildSet.Name} - Metadata", ps.PlatformTag, null, includesMetadataBuild, MetadataBuildType.Data))
						{
							return;
						}
					}
					else
					{
						if (packNames.Any(packName => metadataElements.Any() && !BuildElements(metadataElements, $"{buildSet.Name} - Metadata", ps.PlatformTag, packName, includesMetadataBuild, MetadataBuildType.Data)))
						{
							return;
						}
					}
				}

				// Wave lists are reloaded so that the slot sizes taken after the build reflect the
				// new output.
				if (includesWaveBuild)
				{
					m_waveBrowser.LoadWaveLists(true);
					IList<WaveSlotSizes> postWaveSlotSizes = waveSlotChecker.GetWaveSlotSizes(platformsTags);
					waveSlotChecker.CheckWaveSlotLimits(preWaveSlotSizes, postWaveSlotSizes);
				}

				ErrorManager.HandleInfo("Build finished");
			}
		}

		/// <summary>
		/// Builds one metadata type. A data build queues and commits one changelist per active
		/// platform, whatever BuildEnabled says. A code build queues one entry with no platform.
		/// </summary>
		public void Build(MetadataBuildType metadataBuildType, audMetadataType metadataType)
		{
			lock (this)
			{
				if (m_building)
				{
					ErrorManager.HandleInfo("A build is already in progress. Wait until it has finished...");
					return;
				}

				m_buildInfo.Clear();

				// Reset here so that a code build that skips the prompt, because
				// DisableAutoCheckOut is set, never auto-submits.
				m_autoSubmit = false;
				SaveAllBanks.Raise();
				GetLatestMetadataCompiler();

				string title;
				DialogResult dlgResult;
				switch (metadataBuildType)
				{
					case MetadataBuildType.Data:
						title = "Metadata Build";

						dlgResult = CheckForAutoSubmit();
						if (DialogResult.Cancel == dlgResult)
						{
							return;
						}

						m_autoSubmit = (DialogResult.Yes == dlgResult);

						title += $" ({metadataType.Type})";

						// The result of BuildQueueAndCheckin is not checked here, so a failure on
						// one platform does not stop the next one.
						foreach (var ps in Configuration.ActivePlatformSettings)
						{
							string syncChangelistNumber;
							var cl = CreateChangelist(title, ps.PlatformTag, metadataType.Type, out syncChangelistNumber);
							var queueEntry = new BuildQueueEntry
											 {
												 BuildElement = new audBuildElement(audBuildElementType.Metadata, metadataType.Type),
												 PlatformTag = ps.PlatformTag,
												 Changelist = cl,
												 SyncChangelistNumber = syncChangelistNumber,
												 PackName = null,
												 MetadataBuildType = metadataBuildType
											 };

							m_buildQueue.Add(queueEntry);
							BuildQueueAndCheckin(cl, title, true);
						}
						break;
					case MetadataBuildType.Code:
					{
						title = "Metadata Code Build";
						IChangeList cl = null;
						string syncChangelistNumber = null;
						if (!metadataType.DisableAutoCheckOut)
						{
							dlgResult = CheckForAutoSubmit();
							if (DialogResult.Cancel == dlgResult)
							{
								return;
							}

							m_autoSubmit = (DialogResult.Yes == dlgResult);

							// Code builds record no sync number, so their changelist description
							// has no "@ CL" part and the compiler gets no -cl argument.
							cl = CreateChangelist(title, null, metadataType.Type, out syncChangelistNumber, false);
						}

						title += $" ({metadataType.Type})";

						// An empty PlatformTag is replaced by the first active platform when the
						// compiler command line is built. When DisableAutoCheckOut is set,
						// Changelist stays null: nothing is checked out, CheckIn returns at once,
						// and a failure reverts nothing.
						m_buildQueue.Add(
							new BuildQueueEntry
							{
								BuildElement = new audBuildElement(audBuildElementType.Metadata, metadataType.Type),
								PlatformTag = string.Empty,
								Changelist = cl,
								SyncChangelistNumber = syncChangelistNumber,
								PackName = null,
								MetadataBuildType = metadataBuildType
							});

						BuildQueueAndCheckin(cl, title);
					} break;
				}
			}
		}

		private static DialogResult CheckForAutoSubmit()
		{
			return MessageBox.Show(RaveInstance.ActiveWindow,
								   "Would you like to automatically submit when the build completes?",
								   "Build",
								   MessageBoxButtons.YesNoCancel);
		}

		private static ResolveAction ConvertToAssetManagerResolveType(ResolveType resolve)
		{
			switch (resolve)
			{
				case ResolveType.Merge:
					return ResolveAction.Merge;
				case ResolveType.Yours:
					return ResolveAction.Yours;
				case ResolveType.Theirs:
					return ResolveAction.Theirs;
				default:
					return ResolveAction.Unknown;
			}
		}

		/// <summary>
		/// Builds a changelist description from the parts that are present. For example, title "Set
		/// - Waves", platform "PLAT", extra "RESIDENT" and sync number 1234 give "Set - Waves -
		/// PLAT (RESIDENT) @ CL 1234". The sync number comes from the asset manager's latest
		/// changelist number and is also passed to the build tools.
		/// </summary>
		private static IChangeList CreateChangelist(string title, string platformTag, string extra, out string syncChangelistNumber, bool useSyncChangelistNumber = true)
		{
			var assetManager = RaveInstance.AssetManager;
			syncChangelistNumber = useSyncChangelistNumber ? assetManager.GetLatestChangeListNumber().ToString(CultureInfo.InvariantCulture) : null;

			var description = new StringBuilder();
			description.Append(title);

			if (!string.IsNullOrEmpty(platformTag))
			{
				description.Append(" - ");
				description.Append(platformTag);
			}

			if (!string.IsNullOrEmpty(extra))
			{
				description.Append(" (");
				description.Append(extra);
				description.Append(")");
			}

			if (!string.IsNullOrEmpty(syncChangelistNumber))
			{
				description.Append(" @ CL ");
				description.Append(syncChangelistNumber);
			}

			return assetManager.CreateChangeList(description.ToString());
		}

		/// <summary>
		/// Syncs the whole folder that holds the compiler, and only when the compiler is stored as
		/// an asset. A failure is reported, but the build goes on with the local copy.
		/// </summary>
		private static void GetLatestMetadataCompiler()
		{
			string metadataCompilerPath = Configuration.MetadataCompilerPath;
			IAssetManager assetManager = RaveInstance.AssetManager;
			if (assetManager.ExistsAsAsset(metadataCompilerPath, false))
			{
				string folder = Path.GetDirectoryName(metadataCompilerPath) + "\\";
				try
				{
					assetManager.GetLatestForceErrors(folder);
				}
				catch (Exception ex)
				{
					ErrorManager.HandleError("Failed to get latest metadata compiler: " + ex.Message);
				}
			}
		}

		private static void GetLatestWaveBuildTools()
		{
			RaveInstance.AssetManager.GetLatest(Configuration.WaveBuildToolsPath, false);
		}

		/// <summary>
		/// Each argument starts with a space, so the result can follow the executable path
		/// directly. For example, a code build adds "-codeoutput true", and "-softroot" and
		/// "-nameSpace" only when those values are set.
		/// </summary>
		private static string GetMetadataCompilerCommandLine(audMetadataType metadataType, string platformTag, bool buildCode, string syncChangelistNumber, string runtimeMode = null)
		{
			var result = new StringBuilder();
			result.Append(" -project ");
			result.Append(Configuration.ProjectSettingsAssetPath);
			result.Append(" -metadata ");
			result.Append(metadataType.Type);
			result.Append(" -platform ");
			result.Append(platformTag);
			result.Append(" -workingpath ");
			result.Append(Configuration.WorkingPath);
			result.Append(" -logformat XML");
			if (buildCode)
			{
				result.Append(" -codeoutput true");
				if (!string.IsNullOrEmpty(Configuration.SoftRoot))
				{
					result.Append(" -softroot ");
					result.Append(Configuration.SoftRoot);
				}

				if (!string.IsNullOrEmpty(metadataType.NameSpaceName))
				{
					result.Append(" -nameSpace ");
					result.Append(metadataType.NameSpaceName);
				}
			}

			if (!string.IsNullOrEmpty(syncChangelistNumber))
			{
				result.Append(" -cl ");
				result.Append(syncChangelistNumber);
			}

			// Only a null mode leaves the flag out; an empty string would still add the flag with
			// no value.
			if (null != runtimeMode)
			{
				result.Append(" -runtimemode " + runtimeMode);
			}

			return result.ToString();
		}

		/// <summary>
		/// Code builds are queued with an empty tag. Those entries fall back to the first active
		/// platform.
		/// </summary>
		private static string GetValidPlatformTag(string platformTag)
		{
			if (string.IsNullOrEmpty(platformTag))
			{
				platformTag = Configuration.ActivePlatformSettings[0].PlatformTag;
			}

			return platformTag;
		}

		/// <summary>
		/// When programmer support is off, the user is not asked and the changelist is always
		/// reverted. When the answer is No, the changelist is left open and no message is shown.
		/// </summary>
		private static void InformUserOfFailure(IChangeList cl)
		{
			bool revertChangelist = true;

			if (Configuration.IsProgrammerSupportEnabled)
			{
				revertChangelist = MessageBox.Show(RaveInstance.ActiveWindow,
												   $"Error in build. Should I revert this changelist?. {Environment.NewLine}Please see build monitor errors first!",
												   "Build Error!", MessageBoxButtons.YesNo)
								.Equals(DialogResult.Yes);
			}

			if (revertChangelist)
			{
				if (cl != null)
				{
					cl.Revert(true, false);
				}

				MessageBox.Show(RaveInstance.ActiveWindow,
								$"There were one or more errors in build. {Environment.NewLine}All changes have been reverted.",
								"Build Error!");
			}
		}

		/// <summary>
		/// For each output file a build module marks for checkout without a lock, the file's path
		/// is resolved for every active platform. Any copy that is checked out but unresolved is
		/// then resolved with the file's resolve type. A separate project settings object is used
		/// so the platform can be switched for each path. The first resolve that throws stops the
		/// loop and returns false.
		/// </summary>
		private static bool TryResolveOutputFiles(IEnumerable<XmlNode> buildModuleNodes)
		{
			var assetManager = RaveInstance.AssetManager;
			var projectSettingsLocal = new audProjectSettings(assetManager.GetLocalPath(Configuration.ProjectSettingsAssetPath));

			foreach (XmlNode moduleNode in buildModuleNodes)
			{
				var outputFiles = moduleNode.ChildNodes.Cast<XmlNode>().Where(x => string.Compare(x.Name, "OutputFile", true) == 0).Select(x => new BuildFile(x)).ToList();
				foreach (var outputFile in outputFiles)
				{
					if (outputFile.Checkout && !outputFile.Lock)
					{
						foreach (var enabledPlatformSetting in Configuration.ActivePlatformSettings)
						{
							projectSettingsLocal.SetCurrentPlatformByTag(enabledPlatformSetting.PlatformTag);
							var localPath = assetManager.GetLocalPath(projectSettingsLocal.ResolvePath(outputFile.File));
							if (assetManager.IsCheckedOut(localPath, false) && !assetManager.IsResolved(localPath))
							{
								var resolve = ConvertToAssetManagerResolveType(outputFile.Resolve);
								try
								{
									assetManager.Resolve(localPath, resolve);
								}
								catch (Exception ex)
								{
									ErrorManager.HandleError(ex);
									return false;
								}
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// All elements share one changelist and one sync number. The method returns false if the
		/// queue failed; in that case the changelist has been reverted or left for the user by
		/// InformUserOfFailure.
		/// </summary>
		private bool BuildElements(IEnumerable<audBuildElement> elements, string buildName, string platformTag, string packName, bool includesMetadataBuild, MetadataBuildType? metadataBuildType = null)
		{
			string syncChangelistNumber;
			var cl = CreateChangelist(buildName, platformTag, packName, out syncChangelistNumber);
			foreach (var element in elements)
			{
				var queueEntry = new BuildQueueEntry
								 {
									 Changelist = cl,
									 BuildElement = element,
									 PlatformTag = platformTag,
									 SyncChangelistNumber = syncChangelistNumber,
									 PackName = packName
								 };

				if (metadataBuildType.HasValue)
				{
					queueEntry.MetadataBuildType = metadataBuildType.Value;
				}

				m_buildQueue.Add(queueEntry);
			}

			return BuildQueueAndCheckin(cl, buildName, includesMetadataBuild);
		}

		private bool BuildMetadataCode(audMetadataType metadataType, string platformTag, IChangeList cl, string syncChangelistNumber)
		{
			try
			{
				// Code only build
				// Need to check out the header, the source, and the class factory if it's there
				if (!metadataType.DisableAutoCheckOut)
				{
					var assetManager = RaveInstance.AssetManager;
					try
					{
						// The .cpp path comes from upper-casing the header's local path and
						// replacing ".H". For example, "c:\src\foo.h" becomes "C:\SRC\FOO.CPP".
						string codeFilePath = assetManager.GetLocalPath(Configuration.SoftRoot + metadataType.CodePath);
						string cppFilePath = codeFilePath.ToUpper().Replace(".H", ".CPP");
						var files = new List<string>()
						{
							codeFilePath,
							cppFilePath,
						};
						if (!string.IsNullOrEmpty(metadataType.ClassFactoryCodePath))
						{
							files.Add(assetManager.GetLocalPath(Configuration.SoftRoot + metadataType.ClassFactoryCodePath));
						}

						foreach (var file in files)
						{
							// Files that are not assets yet, or are already checked out, are
							// skipped. A checkout failure ends the build as a failure.
							if (assetManager.ExistsAsAsset(file, false) && !assetManager.IsCheckedOut(file, false))
							{
								cl.CheckoutAsset(file, false);
							}
						}
					}
					catch (Exception ex)
					{
						ErrorManager.HandleError(ex);
						return false;
					}
				}

				// Code output is generated only in "dev" runtime mode.
				return ProcessMetadataBuild(metadataType, platformTag, true, syncChangelistNumber, "dev");
			}
			catch (Exception ex)
			{
				ErrorManager.HandleError(ex);
				return false;
			}
		}

		/// <summary>
		/// Each output file named for this type gets three files: the file itself with the compiler
		/// version appended, plus ".nametable" and ".rel" versions. Files that already exist are
		/// checked out, and files that are missing are remembered. The compiler then runs in "dev"
		/// and "release" modes, and any remembered file it created is marked for add as binary.
		/// </summary>
		private bool BuildMetadataData(audMetadataType metadataType, string platformTag, IChangeList cl, string syncChangelistNumber)
		{
			try
			{
				IMetaDataCompiler metadataCompiler = RaveInstance.XmlBankCompiler.MetadataManagers[metadataType.Type].Compiler;
				var version = metadataCompiler.Version;
				var assetManager = RaveInstance.AssetManager;
				var newFiles = new List<string>();
				foreach (var metadataFile in Configuration.MetadataFiles)
				{
					// Only the configured type is upper-cased, so a match needs metadataType.Type
					// to be upper case.
					if (metadataFile.Type.ToUpper() == metadataType.Type)
					{
						// This changes the current platform on the shared Configuration, and
						// ResolvePath on the next line depends on it.
						Configuration.SetCurrentPlatformByTag(platformTag);
						var serverFile = assetManager.GetLocalPath(Configuration.ResolvePath(metadataFile.OutputFile)) + version;
						if (assetManager.ExistsAsAsset(serverFile, false))
						{
							if (!assetManager.IsCheckedOut(serverFile, false))
							{
								cl.CheckoutAsset(serverFile, false);
							}
						}
						else
						{
							newFiles.Add(serverFile);
						}

						var serverFileNameTable = serverFile + ".nametable";
						if (assetManager.ExistsAsAsset(serverFileNameTable, false))
						{
							if (!assetManager.IsCheckedOut(serverFileNameTable, false))
							{
								cl.CheckoutAsset(serverFileNameTable, false);
							}
						}
						else
						{
							newFiles.Add(serverFileNameTable);
						}

						var serverFileBankRel = serverFile + ".rel";
						if (assetManager.ExistsAsAsset(serverFileBankRel, false))
						{
							if (!assetManager.IsCheckedOut(serverFileBankRel, false))
							{
								cl.CheckoutAsset(serverFileBankRel, false);
							}
						}
						else
						{
							newFiles.Add(serverFileBankRel);
						}
					}
				}

				// Release runs only if dev succeeds. If either fails, files checked out above stay
				// in the changelist and nothing is marked for add.
				if (!ProcessMetadataBuild(metadataType, platformTag, false, syncChangelistNumber, "dev"))
				{
					return false;
				}
				if (!ProcessMetadataBuild(metadataType, platformTag, false, syncChangelistNumber, "release"))
				{
					return false;
				}

				foreach (var newFile in newFiles)
				{
					if (File.Exists(newFile) && !assetManager.IsMarkedForAdd(newFile))
					{
						cl.MarkAssetForAdd(newFile, "binary");
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorManager.HandleError(ex);
				return false;
			}
		}

		/// <summary>
		/// Blocks the caller until the worker thread clears m_building in its finally block. While
		/// it waits, it pumps UI messages every 50 ms so that the busy form, which the worker
		/// updates, keeps redrawing.
		/// </summary>
		private void BuildQueue()
		{
			using (var busyForm = new frmBusy(false))
			{
				busyForm.SetStatusText("Building ...");
				busyForm.SetUnknownDuration(false);
				busyForm.SetProgress(0);
				busyForm.Show();

				m_building = true;
				var buildThread = new Thread(ProcessBuildQueue);

				buildThread.Start(busyForm);

				while (m_building)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
			}
		}

		private bool BuildQueueAndCheckin(IChangeList cl, string name, bool includesMetadataBuild = true)
		{
			// Metadata compiler results collect in m_buildInfo during the queue. They are grouped
			// by key, which is the platform tag passed to ProcessMetadataBuild, and each distinct
			// key gets one output window. An empty key, as from a code build, shows only the build
			// name.
			BuildQueue();

			// Bring up the build monitor for triggered build at the end of our queue
			if (includesMetadataBuild)
			{
				var listPacks = new List<string>();

				foreach (var buildInfoItem in m_buildInfo)
				{
					if (!listPacks.Contains(buildInfoItem.Key))
						listPacks.Add(buildInfoItem.Key);
				}

				foreach (var packName in listPacks)
				{
					var buildOutput =
						new frmBuildOutput((String.IsNullOrEmpty(packName) ?
													$"{name}"
													:
													$"{name} - {packName}"
											) );

					foreach (var buildInfoItem in m_buildInfo)
					{
						if (buildInfoItem.Key == packName)
							buildOutput.Add(buildInfoItem.Value.Key, buildInfoItem.Value.Value);
					}

					buildOutput.Show(RaveInstance.ActiveWindow);
				}
			}

			// m_succeeded is set by the worker for this queue, so the commit or revert decision
			// covers only this changelist.
			if (!m_succeeded)
			{
				InformUserOfFailure(cl);
				return false;
			}
			else
			{
				CheckIn(cl);
				return true;
			}

		}

		/// <summary>
		/// Returns false without any message when wave browser edits are still uncommitted. The
		/// builder is run with its window visible, and the call waits for it to exit. If no process
		/// starts, or the exit code is non-zero, the build fails; on exit code 0 the output files
		/// still have to resolve.
		/// </summary>
		private bool BuildWaves(IChangeList cl, string platformTag, string syncChangelistNumber, string packName)
		{
			if (m_waveBrowser.GetActionLog().GetCommitLogCount() > 0)
			{
				return false;
			}

			try
			{
				string commandLine = GetWaveBuildCommandLine(cl.NumberAsString, platformTag, syncChangelistNumber, packName);
				var proc = Process.Start(new ProcessStartInfo(Configuration.WaveBuildPath, commandLine)
				{
					UseShellExecute = false,
					CreateNoWindow = false,
					RedirectStandardOutput = false,
					WorkingDirectory = Path.GetDirectoryName(Configuration.WaveBuildPath)
				});

				proc?.WaitForExit();

				bool succeeded = proc?.ExitCode == 0;

				if (succeeded)
				{
					if (!TryResolveOutputFiles(Configuration.ProjectSettings.BuildModules))
					{
						succeeded = false;
					}
				}

				return succeeded;
			}
			catch (Exception ex)
			{
				ErrorManager.HandleError(ex);
				return false;
			}
		}

		/// <summary>
		/// Unchanged files are reverted first. A changelist left empty is deleted, and a non-empty
		/// one is submitted only when auto-submit was chosen; otherwise it stays pending for the
		/// user. Errors are reported, not thrown.
		/// </summary>
		private void CheckIn(IChangeList cl)
		{
			try
			{
				if (cl == null)
				{
					return;
				}

				cl.RevertUnchanged();
				if (cl.Assets.Count == 0)
				{
					cl.Delete();
					MessageBox.Show(RaveInstance.ActiveWindow, "All files in this changelist are identical to the server. \r\nThere's no need to commit them.", "Changelist deleted");
				}
				else if (m_autoSubmit)
				{
					var number = cl.NumberAsString;
					if (!cl.Submit())
					{
						ErrorManager.HandleError(string.Format("Failed to submit change list {0} - please check P4V and submit manually", number));
					}
				}
			}
			catch (Exception ex)
			{
				ErrorManager.HandleException("Failed to check in build. Check P4V.", ex);
			}
		}

		/// <summary>
		/// Clearing the queue keeps leftover entries from running in the next queue.
		/// </summary>
		private void Failed()
		{
			m_buildQueue.Clear();
			m_succeeded = false;
		}

		/// <summary>
		/// The password is added only when it is set, and the pack only when it is not blank. The
		/// sync number is always added, even when it is null.
		/// </summary>
		private string GetWaveBuildCommandLine(string changelistNumber, string platformTag, string syncChangelistNumber, string packName)
		{
			var result = new StringBuilder();
			result.Append("-ASSETSERVER ");
			result.Append(Configuration.AssetServer);
			result.Append(" -ASSETPROJECT ");
			result.Append(Configuration.AssetProject);
			result.Append(" -ASSETUSERNAME ");
			result.Append(Configuration.AssetUser);
			if (!string.IsNullOrEmpty(Configuration.AssetPassword))
			{
				result.Append(" -ASSETPASSWORD ");
				result.Append(Configuration.AssetPassword);
			}
			result.Append(" -DEPOTROOT ");
			result.Append(Configuration.DepotRoot);
			result.Append(" -PROJECTSETTINGS ");
			result.Append(RaveInstance.AssetManager.GetLocalPath(Configuration.ProjectSettingsAssetPath));
			result.Append(" -PLATFORM ");
			result.Append(platformTag);
			result.Append(" -CHANGE ");
			result.Append(changelistNumber);
			result.Append(" -SYNCNUMBER ");
			result.Append(syncChangelistNumber);
			result.Append(" -STAY_OPEN_ON_ERROR true");
			if (!string.IsNullOrWhiteSpace(packName))
			{
				result.Append(" -PACK ");
				result.Append(packName);
			}

			return result.ToString();
		}

		/// <summary>
		/// Runs on the worker thread, with the busy form passed in as its parameter. It takes
		/// entries from the front of the queue, and the first failure stops the loop through
		/// Failed. The finally block always clears m_building, and that is what releases the wait
		/// loop in BuildQueue.
		/// </summary>
		private void ProcessBuildQueue(object parameter)
		{
			try
			{
				var busy = parameter as IBusy;
				int total = m_buildQueue.Count;
				m_succeeded = true;

				int count = total;
				while (count > 0)
				{
					var buildQueueEntry = m_buildQueue[0];
					m_buildQueue.RemoveAt(0);

					// Progress is reported when an entry starts. For example, with 4 entries the
					// first shows (4 - 4 + 1) / 4 * 100 = 25 and the last shows 100.
					float progress = ((float)(total - count + 1) / (float)total) * 100;
					busy.SetProgress((int)progress);

					busy.SetStatusText(string.Format("{0} {1} ({2})", buildQueueEntry.BuildElement.Type, buildQueueEntry.BuildElement.Name, buildQueueEntry.PlatformTag));

					switch (buildQueueEntry.BuildElement.Type)
					{
						case audBuildElementType.Metadata:
						{
							var metadataType = RaveUtils.FindMetadataTypeFromName(buildQueueEntry.BuildElement.Name);
							switch (buildQueueEntry.MetadataBuildType)
							{
								case MetadataBuildType.Code:
									if (!BuildMetadataCode(metadataType, buildQueueEntry.PlatformTag, buildQueueEntry.Changelist, buildQueueEntry.SyncChangelistNumber))
									{
										Failed();
										return;
									}
									break;
								case MetadataBuildType.Data:
									if (!BuildMetadataData(metadataType, buildQueueEntry.PlatformTag, buildQueueEntry.Changelist, buildQueueEntry.SyncChangelistNumber))
									{
										Failed();
										return;
									}
									break;
							}
						} break;
						case audBuildElementType.Waves:
						{
							if (!BuildWaves(buildQueueEntry.Changelist, buildQueueEntry.PlatformTag, buildQueueEntry.SyncChangelistNumber, buildQueueEntry.PackName))
							{
								Failed();
								return;
							}
						} break;
					}

					count--;
				}
			}
			catch (Exception ex)
			{
				ErrorManager.HandleError(ex);
				Failed();
			}
			finally
			{
				m_building = false;
			}
		}

		/// <summary>
		/// The object XML is synced first: to head for code builds, and to the recorded sync
		/// changelist for data builds, so the output matches the number in the changelist
		/// description. Success means the compiler output has no Error or Exception element.
		/// </summary>
		private bool ProcessMetadataBuild(audMetadataType metadataType, string platformTag, bool buildCode, string syncChangelistNumber, string runtimeMode = null)
		{
			if (buildCode)
			{
				RaveInstance.AssetManager.GetLatest(Configuration.ObjectXmlPath, false);
			}
			else
			{
				RaveInstance.AssetManager.GetLatest(Configuration.ObjectXmlPath, false, syncChangelistNumber);
			}

			string commandLine = GetMetadataCompilerCommandLine(metadataType, GetValidPlatformTag(platformTag), buildCode, syncChangelistNumber, runtimeMode);
			var processStartInfo = new ProcessStartInfo(Configuration.MetadataCompilerPath, commandLine)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true
			};

			try
			{
				var proc = Process.Start(processStartInfo);
				// Standard output is read to the end before WaitForExit, so the compiler cannot
				// block on a full output pipe.
				string result = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();

				// Any text before the XML root is cut off so that LoadXml parses only the output
				// document. A root at index 0 needs no cut.
				int start = result.IndexOf("<MetadataCompilerOutput>");
				if (start > 0)
				{
					result = result.Substring(start);
				}

				// With a null resolver, external entities in the compiler output are not fetched.
				var doc = new XmlDocument { XmlResolver = null };
				doc.LoadXml(result);

				var xdoc = doc.ToXDoc();
				var allOutputElements = new List<BuildOutputElement>();
				XElement summaryOutput = null;
				// The Summary element is kept apart for the output window, Text elements are
				// ignored, and all other elements count as results.
				foreach (var outputElementNode in xdoc.Root.Elements())
				{
					if (outputElementNode.Name == "Summary")
					{
						summaryOutput = outputElementNode;
					}
					else if(outputElementNode.Name != "Text")
					{
						allOutputElements.Add(new BuildOutputElement(outputElementNode));
					}
				}

				var metadataBuildInfo = new KeyValuePair<List<BuildOutputElement>, XElement>(allOutputElements, summaryOutput);
				// Stored under the tag as passed in, not the fallback tag, so code builds are
				// keyed by an empty string.
				var platformBuildInfo = new KeyValuePair<string, KeyValuePair<List<BuildOutputElement>, XElement>>(platformTag, metadataBuildInfo);
				m_buildInfo.Add(platformBuildInfo);

				return !allOutputElements.Any(x => x.OutputElementType == ElementType.Error || x.OutputElementType == ElementType.Exception);
			}
			catch (Exception ex)
			{
				ErrorManager.HandleError(ex.Message);
				return false;
			}
		}

		#region Private Members

		private const string ALL_PLATFORMS = "All Platforms";

		/// <summary>
		/// Compiler results for the current Build call, each keyed by platform tag and holding its
		/// output elements and summary. Entries are added on the worker thread and read on the UI
		/// thread after the queue ends.
		/// </summary>
		private readonly List<KeyValuePair<string, KeyValuePair<List<BuildOutputElement>, XElement>>> m_buildInfo;
		private readonly List<BuildQueueEntry> m_buildQueue;
		private readonly IWaveBrowser m_waveBrowser;
		private readonly WaveSlotChecker waveSlotChecker;
		/// <summary>
		/// Pack names whose SFX output is synced before a wave build, compared against upper-cased
		/// names.
		/// </summary>
		private readonly string[] packsSyncAwc = {"RESIDENT"};
		private bool m_autoSubmit;
		/// <summary>
		/// Set on the UI thread before the worker starts and cleared by the worker. The UI wait
		/// loop and the guard in Build both read it.
		/// </summary>
		private bool m_building;
		private bool m_succeeded;

		#endregion
	}
}

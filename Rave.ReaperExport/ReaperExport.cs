/*
 * Lets the user edit waves selected in the wave browser in Reaper, then either keep or revert the
 * result. Process first refuses to run while Reaper is running, while an unrelated wave change
 * list is open, or while any affected pack's pending wave list is in a pending change list.
 * CheckOutWaves then puts each wave into a shared change list, saves any XARB chunk to a sidecar
 * .lipsync file and strips the chunks. The waves are copied to a short temp folder, a
 * ReaperProject file is generated, and Reaper runs while the UI keeps pumping. Afterwards
 * AddPendingChanges restores the saved chunks and records the edits, or the sidecars are deleted
 * and the assets gathered in the assets field are reverted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using rage;
using rage.ToolLib.CmdLine;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.Instance;
using Rave.Utils;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Solvitra.AssetManager.Interfaces;
using Wavelib;

namespace Rave.ReaperExport
{
	/// <summary>
	/// State is kept in fields between calls: Process resets assets at its start, and RevertWaves
	/// reverts whatever that list holds for the current run.
	/// </summary>
	public class ReaperExport : IRAVEWaveBrowserPlugin
	{
		#region Member Variables
		private string name;
		/// <summary>
		/// Set only when an x64 entry names an existing file; Generate uses it to pick the project
		/// header.
		/// </summary>
		private bool isX64;
		private bool skipCustomMetadata;
		private bool removeVisemes;
		private IList<IAsset> assets;

		/// <summary>
		/// Set just before Reaper is launched and cleared by the Finished callback. ExecuteReaper
		/// polls it, and Process checks it to refuse a second run.
		/// </summary>
		private bool reaperIsExecuting;
		private string reaperPath;

		/// <summary>
		/// Appended to the full wave path, so X:\WAVES\A.WAV keeps its chunk bytes in
		/// X:\WAVES\A.WAV.lipsync.
		/// </summary>
		private const string LipsyncExtension = ".lipsync";
		private const string Xarb = "XARB";
		#endregion

		#region IRAVEPlugin interface methods
		public string GetName()
		{
			return name;
		}

		/// <summary>
		/// Later entries overwrite reaperPath, so if both x86 and x64 name existing files the last
		/// one wins, though isX64 stays true once an x64 entry has matched. Missing files are
		/// ignored, and a bad boolean makes bool.Parse throw. Returns false unless both a name and
		/// an existing Reaper path were found.
		/// </summary>
		public bool Init( XmlNode settings )
		{
			//parse the settings
			foreach( XmlNode child in settings.ChildNodes )
			{
				switch( child.Name )
				{
					case "Name":
						name = child.InnerText;
						break;

					case "x86":
						if( System.IO.File.Exists( child.InnerText ) )
						{
							reaperPath = child.InnerText;
						}
						break;

					case "x64":
						if( System.IO.File.Exists( child.InnerText ) )
						{
							reaperPath = child.InnerText;
							isX64 = true;
						}
						break;

					case "SkipCustomMetadata":
						skipCustomMetadata = bool.Parse(child.InnerText);
						break;

					case "RemoveVisemes":
						this.removeVisemes = bool.Parse(child.InnerText);
						break;
				}
			}

			return !string.IsNullOrEmpty( name ) && !string.IsNullOrEmpty( reaperPath );
		}

		public void Process( IWaveBrowser waveBrowser, IActionLog actionLog, ArrayList nodes, IBusy busyFrm )
		{
			assets = new List<IAsset>();

			// Also looks for any running process named reaper, so an instance the user started by
			// hand blocks the plugin too.
			if( reaperIsExecuting || System.Diagnostics.Process.GetProcessesByName( "reaper" ).Length != 0 )
			{
				ErrorManager.HandleInfo( "Reaper is currently executing - Please close Reaper before using this plugin" );
				return;
			}

			// An existing wave change list is reused only if its description matches the one
			// CheckOutWaves creates.
			if( null != RaveInstance.RaveAssetManager.WaveChangeList && !RaveInstance.RaveAssetManager.WaveChangeList.Description.Equals( "[Rave] - Reaper Wave Changes" ) )
			{
				ErrorManager.HandleInfo( "Please commit pending non-Reaper related wave changes before using this plugin" );
				return;
			}
			try
			{
				var packList = new HashSet<string>();
				var selectedWaveNodes = new List<WaveNode>();
				foreach (EditorTreeNode node in nodes)
				{
					// A set, so a pack shared by several selected nodes is checked only once.
					packList.Add(EditorTreeNode.FindParentPackNode(node).GetObjectName());
					waveBrowser.GetEditorTreeView().GetSelectedWaveNodes(node, this.skipCustomMetadata, selectedWaveNodes, false);
				}

				if( selectedWaveNodes.Count == 0 )
				{
					return;
				}
				 
				//get pendingWaveListPath from pack selection
				var projectSettings = Utils.Configuration.ProjectSettings;
				var pendingWaveListPaths = new HashSet<string>();

				// Builds one depot path for each platform and pack pair; pack FOO gives
				// <BuildInfo>\PendingWaves\FOO.XML for each platform.
				foreach (var platform in projectSettings.GetPlatformSettings())
				{
					foreach( string pack in packList )
					{
						string pendingWaveListName = pack + ".XML";
						string pendingWaveListPath = Path.Combine( platform.BuildInfo, "PendingWaves" );
						string pendingWaveList = Path.Combine( pendingWaveListPath, pendingWaveListName );
						string depotList = RaveInstance.AssetManager.GetDepotPath( pendingWaveList );
						pendingWaveListPaths.Add( depotList );
					}
				}

				//Check that Pending waves in none of the packs pending wave list
				foreach( var pendingWaveList in pendingWaveListPaths )
				{
					if( RaveInstance.AssetManager.ExistsInPendingChangeList( pendingWaveList ) )
					{
						//get pack name
						string packName = Path.GetFileNameWithoutExtension( pendingWaveList );
						ErrorManager.HandleInfo("Pending wave list for " + packName + " pack must be checked in/reverted before using this plugin");
						return;
					}
				}

				var checkedOutWaves = new List<string>();
				var checkedOutWavesWithLipsyncData = new List<string>();
				if( !CheckOutWaves( busyFrm, selectedWaveNodes, checkedOutWaves, checkedOutWavesWithLipsyncData ) )
				{
					return;
				}

				// Every checkout failed but the user chose to continue, so there is nothing to
				// edit.
				if( checkedOutWaves.Count == 0 )
				{
					return;
				}

				//create temporary directory
				var sourceTempPath = Path.GetTempPath() + @"RaveReaperSourceWaves\";

				//delete any existing temporary directory
				if( Directory.Exists( sourceTempPath ) )
				{
					// Cleared first so copies from an earlier run cannot mix in, and so File.Copy
					// below, which does not overwrite, finds no existing file.
					Directory.Delete( sourceTempPath, true );
				}

				//find render path
				var project = new ReaperProject( checkedOutWaves );

				//first move to small cropped temp dir to avoid REAPER path length limitation
				foreach( var wave in checkedOutWaves )
				{
					// RenderPath is the deepest shared directory with a trailing separator. With
					// RenderPath X:\WAVES\PACK\, the wave X:\WAVES\PACK\BANK\A.WAV is copied to
					// <temp>\RaveReaperSourceWaves\BANK\A.WAV.
					var newFilename = wave.Replace(project.RenderPath, sourceTempPath);

					string dir = Path.GetDirectoryName(newFilename);

					if(!Directory.Exists(dir))
						Directory.CreateDirectory(dir);

					File.Copy(wave, newFilename);
				}

				// create temp reaper project file
				string filename = project.Generate(isX64, sourceTempPath);
				if(string.IsNullOrEmpty(filename))
				{
					ErrorManager.HandleInfo("Failed to generate Reaper project file...");
					DeleteLipsyncFiles( checkedOutWavesWithLipsyncData );
					RevertWaves( busyFrm );
					return;
				}

				// execute reaper
				ExecuteReaper( busyFrm, filename );

				// query reverting waves
				if( ErrorManager.HandleQuestion( "Reaper has finished executing. Would you like to keep your pending changes? These must be submitted manually in RAVE. Select 'No' to revert your changes.", MessageBoxButtons.YesNo, DialogResult.Yes ) == DialogResult.Yes )
				{
					// submit pending changes to pending wave list
					AddPendingChanges( waveBrowser, busyFrm, checkedOutWaves, checkedOutWavesWithLipsyncData );
				}
				else
				{
					// Discarding removes the sidecars before reverting, so no .lipsync files are
					// left beside the restored waves.
					DeleteLipsyncFiles( checkedOutWavesWithLipsyncData );
					RevertWaves( busyFrm );
				}
			}
			finally
			{
				// Runs on every exit from the try block, early returns included, so the busy form
				// never stays open.
				busyFrm.Close();
			}
		}
		#endregion

		#region Private methods
		public override string ToString()
		{
			return GetName();
		}

		/// <summary>
		/// For each wave with saved lipsync data, reads the sidecar, deletes it and writes the
		/// bytes back as an XARB chunk; a wave that is not 16-bit throws. Each wave is then
		/// recorded as modified in every active platform's pending list and logged as a Dummy
		/// action. Any exception ends the loop, removes the remaining sidecars and reverts every
		/// asset from this run.
		/// </summary>
		private void AddPendingChanges( IWaveBrowser waveBrowser, IBusy busyFrm, IEnumerable<string> checkedOutWaves, ICollection<string> checkOutWavesWithLipsyncData )
		{
			busyFrm.SetUnknownDuration( true );
			busyFrm.SetStatusText( "Adding pending wave changes..." );

			// Upper-cased to match the wave paths, which CheckOutWaves builds in upper case.
			string basePath = Configuration.PlatformWavePath.ToUpper();
			try
			{
				foreach( string wave in checkedOutWaves )
				{
					if( checkOutWavesWithLipsyncData.Contains( wave ) )
					{
						byte[] lipsyncData;
						using( BinaryReader binR = new BinaryReader(new FileStream( wave + LipsyncExtension, FileMode.Open)))
						{
							lipsyncData = binR.ReadBytes( (int)binR.BaseStream.Length );
						}
						File.Delete( wave + LipsyncExtension );

						bwWaveFile waveFile = new bwWaveFile( wave );
						if( waveFile.Format.SignificantBitsPerSample != 16 )
							throw new Exception( string.Format( "Wave file {0} is not a 16Bit Wavefile", waveFile.FileName ) );

						bwRaveChunk raveChunk = new bwRaveChunk( Xarb, lipsyncData );
						waveFile.AddRaveChunk( raveChunk );
						waveFile.Save();
					}

					IPendingWaveLists pendingWaveLists = waveBrowser.GetPendingWaveLists();
					// With base X:\WAVES\ and wave X:\WAVES\PACK\A.WAV, the recorded path is
					// PACK\A.WAV.
					var localPath = wave.ToUpper().Replace( basePath, string.Empty );

					// need to add too all platforms due to how the tool works
					foreach( var activePlatform in Configuration.ActivePlatformSettings )
					{
						pendingWaveLists.GetPendingWaveList( activePlatform.PlatformTag ).RecordModifyWave( localPath );
						Application.DoEvents();
					}

					string waveFileName = Path.GetFileNameWithoutExtension( wave );
					ActionParams ap = new ActionParams( waveBrowser, null, null, wave,
														null, null,
														waveFileName,
														null, null, null, null );
					// The action is added to the log only when it reports success.
					IUserAction ua = waveBrowser.CreateAction( ActionType.Dummy, ap );
					if( ua.Action() )
					{
						waveBrowser.GetActionLog().AddAction( ua );
					}
				}
			}
			catch( Exception ex )
			{
				ErrorManager.HandleError( "Failed to add pending changes: " + ex.Message );
				DeleteLipsyncFiles( checkOutWavesWithLipsyncData );
				RevertWaves( busyFrm );
			}
		}

		/// <summary>
		/// Sidecars that no longer exist are skipped, so this can be called after some of them were
		/// already used or removed.
		/// </summary>
		private static void DeleteLipsyncFiles( IEnumerable<string> waves )
		{
			foreach( var wave in waves )
			{
				string lipsyncFile = wave + LipsyncExtension;
				if( File.Exists( lipsyncFile ) )
				{
					File.Delete( lipsyncFile );
				}
			}
		}

		/// <summary>
		/// Reverts every asset checked out in this run. If the change list is then empty, it is
		/// deleted and the reference cleared, so the next CheckOutWaves creates a new one. Errors
		/// are shown rather than thrown, and the busy form is hidden either way.
		/// </summary>
		private void RevertWaves( IBusy busyFrm )
		{
			busyFrm.SetStatusText( "Reverting pending wave changes..." );
			busyFrm.SetUnknownDuration( true );
			busyFrm.Show();
			Application.DoEvents();

			try
			{
				foreach( var a in assets )
				{
					a.Revert( true );
				}

				if( null != RaveInstance.RaveAssetManager.WaveChangeList &&
					!RaveInstance.RaveAssetManager.WaveChangeList.Assets.Any() )
				{
					RaveInstance.RaveAssetManager.WaveChangeList.Delete();
					RaveInstance.RaveAssetManager.WaveChangeList = null;
				}
			}
			catch( Exception ex )
			{
				ErrorManager.HandleError( ex );
			}
			busyFrm.Hide();
		}

		/// <summary>
		/// Returns false when Process must stop; by then the sidecars and checkouts have already
		/// been undone. The change list is created on first use. For each wave, it aborts if the
		/// wave is held in another change list; otherwise it checks the wave out, saves and strips
		/// its chunks, and records the asset and path. Errors for single waves are collected, and
		/// the user chooses whether to go on, with No as the default.
		/// </summary>
		private bool CheckOutWaves( IBusy busyFrm, IList<WaveNode> selectedWaveNodes, ICollection<string> checkedOutWaves, ICollection<string> checkedOutWavesWithLipsyncData )
		{
			if( null == RaveInstance.RaveAssetManager.WaveChangeList )
			{
				try
				{
					RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList( "[Rave] - Reaper Wave Changes" );
				}
				catch( Exception ex )
				{
					ErrorManager.HandleError( ex );
					return false;
				}
			}

			busyFrm.SetProgress( 0 );
			busyFrm.SetStatusText( "Checking out Waves" );
			busyFrm.Show();

			// build wave list
			StringBuilder sb = new StringBuilder();
			for( int i = 0; i < selectedWaveNodes.Count; i++ )
			{
				WaveNode wn = selectedWaveNodes[i];
				string waveName = wn.GetObjectPath();
				// The wave name is upper-cased, the separators normalised. Later Replace calls on
				// RenderPath and the base path rely on this exact form.
				string fullPath = ( Configuration.PlatformWavePath + waveName.ToUpper() ).Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar );
				// Percentage of waves done so far; the second of four waves (i = 1) shows 25.
				busyFrm.SetProgress( (int)( ( (float)i / (float)selectedWaveNodes.Count ) * 100 ) );
				busyFrm.SetStatusText( "Checking out " + waveName );

				IAsset asset = RaveInstance.AssetManager.GetCheckedOutAsset( fullPath );
				if( null != asset )
				{
					// A wave already checked out in this plugin's own list is allowed and checked
					// out again.
					if( asset.ChangeList != RaveInstance.RaveAssetManager.WaveChangeList )
					{
						ErrorManager.HandleInfo( "Asset is already checked out in another change list; unable to edit: " + fullPath );
						DeleteLipsyncFiles( checkedOutWavesWithLipsyncData );
						RevertWaves( busyFrm );
						return false;
					}
				}

				try
				{
					asset = RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset( fullPath, true );

					// update wav file
					bwWaveFile wave = new bwWaveFile( fullPath, false );

					if( !removeVisemes )
					{
						//if the lipsync data exists save it in case user changes his mind
						var lipSyncDataChunk = wave.GetChunk( Xarb );
						var lipSyncData = lipSyncDataChunk as bwRaveChunk;
						if( null != lipSyncData )
						{
							// CreateNew throws if the sidecar already exists; that error is
							// collected for this wave, which then goes unrecorded.
							using( BinaryWriter binW = new BinaryWriter( new FileStream( fullPath + LipsyncExtension, FileMode.CreateNew ) ) )
							{
								checkedOutWavesWithLipsyncData.Add( fullPath );
								binW.Write( lipSyncData.Bytes );
								binW.Flush();
							}
						}
					}
					//then remove it for reaper import
					wave.RemoveRaveChunks();
					wave.Save();

					// Only waves that reached this point are reverted, copied and edited later.
					assets.Add( asset );
					checkedOutWaves.Add( fullPath );
				}
				catch( Exception ex )
				{
					sb.AppendLine( ex.Message );
				}

				Application.DoEvents();
			}
			busyFrm.Hide();
			if( sb.Length != 0 )
			{
				var sbMessage = string.Format( "Rave Encountered the following errors during check out. Do you wish to continue?{0}{0}{1}", Environment.NewLine, sb );
				if( ErrorManager.HandleQuestion( sbMessage, MessageBoxButtons.YesNo, DialogResult.No ) == DialogResult.No )
				{
					DeleteLipsyncFiles( checkedOutWavesWithLipsyncData );
					RevertWaves( busyFrm );
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs Reaper asynchronously with the quoted project path, then polls every 20 ms while
		/// pumping messages until the Finished callback clears reaperIsExecuting.
		/// </summary>
		private void ExecuteReaper( IBusy busyFrm, string projectFileName )
		{
			busyFrm.SetUnknownDuration( true );
			busyFrm.SetStatusText( "Waiting for Reaper to terminate..." );
			busyFrm.Show();

			var cmdExecutor = new NoOutputAsyncCommandExecutor();
			cmdExecutor.Finished += OnReaperExecutionFinished;
			reaperIsExecuting = true;
			cmdExecutor.Execute( reaperPath, string.Format( "\"{0}\" -close:nosave", projectFileName ) );
			while( reaperIsExecuting )
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep( 20 );
			}
			// Unsubscribed so the short-lived executor keeps no reference to this plugin.
			cmdExecutor.Finished -= OnReaperExecutionFinished;

			busyFrm.Hide();
		}

		/// <summary>
		/// The success flag is ignored; any finish ends the wait in ExecuteReaper.
		/// </summary>
		private void OnReaperExecutionFinished( bool success )
		{
			reaperIsExecuting = false;
		}
		#endregion
	}
}

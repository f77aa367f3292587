using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Rave.WaveBrowser.Infrastructure.Enums;
using Wavelib;
using System.Xml;

namespace Rave.RadioImport
{
	/// <summary>
	///		Radio Specific Import logic
	/// </summary>
    public class RadioImport : IRAVEWaveImportPlugin
    {

		#region Public Constants
		/// <summary>
		///		Number of mono channels created for each imported wave
		/// </summary>
        public const int CHANNELS = 2;
		#endregion

		#region Private Constants
		
		private const string WAVE_EXTENSION = ".WAV";
		#endregion

		#region Private Fields

		/// <summary>
		/// The order is significant: index 0 is the left channel and gets the markers, and index i
		/// names the copy written for channel i.
		/// </summary>
		private static readonly string[] ms_channelExtension = {"_LEFT", "_RIGHT"};
		private string m_name;
		private ArrayList m_tagNodes;

		#endregion

		#region IRavePlugin Members
		/// <summary>
		/// Gets the plug-in's name.
		/// </summary>
		/// <returns>The name returned by the Name property.</returns>
		/// <remarks>The application should call this method to get the name of the MRU item to be displayed on the GUI.</remarks>
		public string GetName()
        {
            return m_name;
        }
		#endregion

		#region IRAVEPlugin Members

		/// <summary>
		/// Initializes the plug-in using its configuration file.
		/// </summary>
		/// <param name="settings">The plug-in configuration file.</param>
		/// <returns>true on success, false otherwise.</returns>
		/// <remarks>This method initializes the plug-in and is the equivalent to a constructor.</remarks>
        public bool Init(XmlNode settings)
        {
            m_tagNodes = new ArrayList();
            string name = null;

            // Only the listed child elements become tag templates. Other elements are ignored, and
            // a missing Name element makes initialisation fail.
            foreach(XmlNode subNode in settings.ChildNodes)
            {
                switch (subNode.Name)
                {
                    case "Name":
                        name = subNode.InnerText;
                        break;
                    case "streamingBlockBytes":
                    case "compression":
                    case "sampleRate":
                        m_tagNodes.Add(subNode);
                        break;
                    default:
                        break;
                }
            }

            if (name == null)
            {
                return false;
            }

            m_name = name;
            return true;
        }
		#endregion

		#region IWaveImportPlugin Members

		/// <summary>
		///		Handles the dragging and dropping of files onto the tree based on the extension
		/// </summary>
		/// <param name="waveBrowser">Instance of the Browser</param>
		/// <param name="selectedNode">Node being dropped onto</param>
		/// <param name="actionLog">ActionLog that keeps track of changes</param>
		/// <param name="files">Array of dropped files</param>
		public void HandleDroppedFiles(IWaveBrowser waveBrowser, EditorTreeNode selectedNode, IActionLog actionLog, string[] files)
		{
			try
			{
				// Auto-locking is enabled only for the length of the import. The finally block
				// turns it off again even if the import throws.
				EditorTreeNode.AllowAutoLock = true;
				ArrayList actions = new ArrayList();
				Import(waveBrowser,actionLog,selectedNode, files, actions);

				// All child actions have already run. They are wrapped in one group action and
				// recorded once, so one undo reverts the whole drop. Nothing is logged when no
				// action succeeded.
				if (actions.Count > 0)
				{
					IUserAction action = waveBrowser.CreateAction(ActionType.Bulk, new ActionParams(null, null, null, null, null, actionLog, null, null, null, actions, null));
					if (action.Action())
					{
						actionLog.AddAction(action);
					}
				}
			}
			finally
			{
				EditorTreeNode.AllowAutoLock = false;
			}
		}

		#endregion

		#region Object Overrides
		
		public override string ToString()
		{
			return m_name;
		}
		#endregion
		#region Private Methods

		/// <summary>
		///		Imports the specified files
		/// </summary>
		/// <param name="waveBrowser">Instance of the Browser</param>
		/// <param name="actionLog">ActionLog that keeps track of changes</param>
		/// <param name="parent">Node being dropped onto</param>
		/// <param name="files">Array of dropped files</param>
		/// <param name="actions">List of actions that have taken place</param>
		private void Import(IWaveBrowser waveBrowser, IActionLog actionLog, EditorTreeNode parent, IEnumerable<string> files, ArrayList actions)
		{

			foreach (string file in files)
			{
				// Upper-cases the last path segment, so the tests below ignore case. The name
				// holds a path to a wave if it contains ".WAV" anywhere, and a folder if it has no
				// dot at all. Names with some other dot are skipped without a message.
				string fileName = Path.GetFileName(file).ToUpper();
				if (fileName.ToUpper().Contains(WAVE_EXTENSION)) //Wave imported so we are ready to split it
				{
					// The exact type is compared, so subclasses of BankFolderNode or PackNode are
					// rejected.
					if (parent.GetType() == typeof(BankFolderNode) || parent.GetType() == typeof(PackNode))
					{
						ImportWave(waveBrowser, actionLog, parent, file, actions);
					}
					else
					{
						ErrorManager.HandleInfo("Waves can only be dropped onto a Bankfolder or Pack", false);
					}
				}
				else if (!fileName.Contains(".")) //Is a base folder, so add it and process it all in one go
				{
					if (parent.GetType() == typeof(PackNode))
					{
						//Add BankFolder
						BankFolderNode bankFolder = (BankFolderNode)GetChildNode(parent, fileName);
						// A new bank folder is given tag nodes only when it is first created.
						// Dropping a folder whose bank folder already exists reuses it without
						// adding tags again.
						if (bankFolder == null)
						{
							waveBrowser.GetEditorTreeView().SetText("Adding Bank Folder " + fileName);
							IUserAction action = waveBrowser.CreateAction(ActionType.AddBankFolder, new ActionParams(waveBrowser, parent, null, null, null, actionLog, fileName, parent.GetPlatforms(), null, null, null));
							if (action.Action())
							{
								actions.Add(action);
							}
							// The node is looked up again after the add action, because the action
							// creates the node itself. If the action failed, this returns null,
							// and the folder is skipped.
							bankFolder = (BankFolderNode)GetChildNode(parent, fileName);
							if (bankFolder == null)
							{
								continue;
							}
							CreateTags(waveBrowser, actionLog, bankFolder, actions);
						}

						//Import Waves
						var bankDirectory = new DirectoryInfo(file);
						// Only the top-level files are imported, and each goes through Import
						// again with the bank folder as parent. A subfolder is passed back too,
						// but a bank folder parent rejects it with a message.
						var waves = bankDirectory.GetFiles();
						var filePaths = new String[waves.Length];
						for (int j = 0; j < filePaths.Length; j++)
						{
							filePaths[j] = waves[j].FullName;
						}
						waveBrowser.GetEditorTreeView().SetText("Importing: " + fileName);
						Import(waveBrowser, actionLog, bankFolder, filePaths, actions);
					}
					else
					{
						ErrorManager.HandleInfo("Cannot add waveBank folder. Parent is not a Pack", false);
					}
				}
			}
		}


		/// <summary>
		///		Splits and imports the specified wave
		/// </summary>
		/// <param name="waveBrowser">Instance of the Browser</param>
		/// <param name="actionLog">ActionLog that keeps track of changes</param>
		/// <param name="parent">Node being dropped onto</param>
		/// <param name="file">Absolute File location</param>
		/// <param name="actions">List of actions that have taken place</param>
		private static void ImportWave(IWaveBrowser waveBrowser, IActionLog actionLog, EditorTreeNode parent, string file, IList actions)
		{

		    // Drops the last four characters, which assumes a ".wav" style extension. The bank is
		    // named after the upper-cased file name, so one bank is created per dropped wave.
		    string truncatedFileName = file.Substring(0, file.Length - WAVE_EXTENSION.Length);
            string bankName = Path.GetFileName(truncatedFileName).ToUpper();

			
			//Display import information
			waveBrowser.GetEditorTreeView().SetText("Importing: " + bankName + WAVE_EXTENSION);
			waveBrowser.GetEditorTreeView().SetText("Loading Wave File.....");
			//Load in the specified wave
			//Split wave into two mono waves
			var splitWave = new bwWaveFile(file, false);
            uint numOfChannels = splitWave.Format.NumChannels;
			string[] filePaths = new string[CHANNELS];
			string[] newWaveNames = new string[CHANNELS];
            bool created;
            switch (numOfChannels)
            {
                case 1: //Duplicate MONO into stereo
                    created = CreateMono(splitWave, file, filePaths, newWaveNames);
					break;
                case 2: //Split multi-channel wave into 2 mono waves.
                    waveBrowser.GetEditorTreeView().SetText("Splitting Wave...");
                    created = CreateMultiChannel(splitWave, numOfChannels, file, filePaths, newWaveNames);
					break;
                default:
                    ErrorManager.HandleInfo(numOfChannels + " waves not supported", false);
				    return;
            }

			// Returns with no tree change when the user declines the mono copy or a channel could
			// not be written. Temp files written before the failure are left behind.
			if (!created)
			{
				ErrorManager.HandleError("Could not import wave " + file, false);
				return;
			}

			//Get the bank this wave belongs to
			var bank = (BankNode)GetChildNode(parent, bankName);

			//Add a bank if it is new
			if (bank == null)
			{
				waveBrowser.GetEditorTreeView().SetText("Adding Bank " + bankName);
				IUserAction action = waveBrowser.CreateAction(ActionType.AddBank, new ActionParams(waveBrowser, parent, null, null, waveBrowser.GetEditorTreeView().GetTreeView(), actionLog, bankName, parent.GetPlatforms(), null, null, null));
				if (action.Action())
				{
					actions.Add(action);
				}
				// The node is looked up again after the add action. The code after this point
				// assumes the bank exists.
				bank = (BankNode)GetChildNode(parent, bankName);
				if (bank == null)
				{
					ErrorManager.HandleError("Could not import wave " + file, false);
					return;
				}
			}

			//Check to see if the waves already exist in the bank
			var existingWaves = new WaveNode[CHANNELS];
			// Compares the upper-cased object names with the generated names, which are already
			// upper case, so a re-import replaces the existing waves instead of adding copies.
			for (int i = 0; i < newWaveNames.Length; i++)
			{
				for (int j = 0; j < bank.Nodes.Count; j++)
				{
					if (bank.Nodes[j].GetType() == typeof(WaveNode))
					{
						if (((WaveNode)bank.Nodes[j]).GetObjectName().ToUpper() == newWaveNames[i])
						{
							existingWaves[i] = (WaveNode)bank.Nodes[j];
						}
					}
				}
			}

			//Add nodes to link up to the newly created waves
			for (int i = 0; i < existingWaves.Length; i++)
			{
				if (existingWaves[i] == null)
				{
					IUserAction action = waveBrowser.CreateAction(ActionType.AddWave, new ActionParams(waveBrowser, bank, null, filePaths[i], null, actionLog, null, bank.GetPlatforms(), null, null, null));
					if (action.Action())
					{
						actions.Add(action);
					}
				}
				else //Just replace the old wave with the new one
				{
					IUserAction action = waveBrowser.CreateAction(ActionType.ChangeWave, new ActionParams(waveBrowser, bank, existingWaves[i], filePaths[i], null, actionLog, null, existingWaves[i].GetPlatforms(), null, null, null));
					if (action.Action())
					{
						actions.Add(action);
					}
				}
			}
		}


		/// <summary>
		///		Splits the bwWaveFile into two MONO waves
		/// </summary>
		/// <param name="waveFile">Wave to split</param>
		/// <param name="numOfChannels">The number of channels on the wave</param>
		/// <param name="file">Absolute file location of the wave</param>
		/// <param name="filePaths">Output array of file paths to the newly created waves</param>
		/// <param name="newWaveNames">Output array of names to the newly created waves</param>
		/// <returns>True if the wave was split without error</returns>
		private static bool CreateMultiChannel(bwWaveFile waveFile, uint numOfChannels, string file, string[] filePaths, string[] newWaveNames)
		{
			bwMarkerList markers = waveFile.Markers;

            // This runs once per channel, and ImportWave only calls it with two channels. Each
            // index of filePaths and newWaveNames must line up with ms_channelExtension and
            // CHANNELS.
            for (int chan = 0; chan < numOfChannels; chan++)
		    {
				string fileName = Path.GetFileName(file.ToUpper()).Replace(" ", "_");

			    // Builds the temp wave name from the upper-cased file name with spaces replaced by
			    // underscores, the last four characters cut off, and a channel suffix added. For
			    // example, "my take.wav" becomes "MY_TAKE_LEFT.WAV" and "MY_TAKE_RIGHT.WAV". These
			    // upper-case names must match the upper-cased node names compared in ImportWave.
			    newWaveNames[chan] = fileName.Substring(0, fileName.Length - WAVE_EXTENSION.Length) + ms_channelExtension[chan] + WAVE_EXTENSION;
			    filePaths[chan] = Path.GetTempPath() + newWaveNames[chan];
				//Create a wave with a single channel
			    try
				{
				    //split the wave into mono waves and save them at temp
				    var waveFileTemp = new bwWaveFile();

				    foreach (IRiffChunk chunk in waveFile.Chunks)
				    {
				        bwFormatChunk formatChunk = chunk as bwFormatChunk;
				        bwDataChunk dataChunk = chunk as bwDataChunk;
				        if (formatChunk != null)
				        {
				            // The mono format keeps the rate and bit depth but halves the byte
				            // rate and block align. For example, 44100 Hz 16-bit stereo (176400
				            // bytes/s, align 4) becomes 88200 bytes/s with align 2.
				            var newFormat = new bwFormatChunk(formatChunk.CompressionCode, 1,
				                formatChunk.SampleRate, formatChunk.AverageBytesPerSecond / 2u,
				                (ushort)(formatChunk.BlockAlign / 2), formatChunk.SignificantBitsPerSample,
				                formatChunk.ExtraFormatBytes);
				            waveFileTemp.AddChunk(newFormat);
				            waveFileTemp.Format = newFormat;
				        }
				        else if (dataChunk != null)
				        {
				            // The mono buffer is half the interleaved data. For example, 4000
				            // bytes of stereo data (1000 frames) give a 2000-byte buffer for each
				            // channel.
				            var samples = new byte[(uint)(0.5 * dataChunk.RawData.Length)];
				            int newIndex = 0;
				            // Copies the sample of this channel from every interleaved frame, using
				            // the block align of the source format as the frame size, so chan 0
				            // takes the left channel and chan 1 the right.
				            int frameBytes = (int)waveFile.Format.BlockAlign;
				            int sampleBytes = frameBytes / 2;
				            for (int index = chan * sampleBytes; index < dataChunk.RawData.Length; index += frameBytes)
				            {
				                for (int b = 0; b < sampleBytes; b++)
				                {
				                    samples[newIndex + b] = dataChunk.RawData[index + b];
				                }
				                newIndex += sampleBytes;
				            }
				            var newChunk = new bwDataChunk(samples, dataChunk.NumSamples,
									bwDataChunk.DataFormat.PCM_Standard);
							waveFileTemp.AddChunk(newChunk);
				            waveFileTemp.Data = newChunk;

				        }
				        else
				        {
				            waveFileTemp.AddChunk(chunk);
				        }
				    }


					//Save the Markers to the left wave
                    waveFileTemp.FileName = filePaths[chan];
					// Only the _LEFT copy gets the original markers, so markers are not duplicated
					// on the right channel.
					if (waveFileTemp.FileName.ToUpper().EndsWith(ms_channelExtension[0]+WAVE_EXTENSION))
					{
						waveFileTemp.Markers = markers;
					}
					waveFileTemp.Save();

				}
				catch (Exception)
				{
					ErrorManager.HandleInfo("Invalid wave file - only 16bit waves are supported", false);
					return false;
				}
		    }
			//All went well :D

			return true;
		}


		/// <summary>
		///		Duplicates a Mono wave into two separate Mono waves
		/// </summary>
		/// <param name="waveFile">Wave to split</param>
		/// <param name="file">Absolute file location of the wave</param>
		/// <param name="filePaths">Output array of file paths to the newly created waves</param>
		/// <param name="newWaveNames">Output array of names to the newly created waves</param>
		/// <returns>True if the wave was successfully duplicated</returns>
		private static bool CreateMono(bwWaveFile waveFile, string file, string[] filePaths, string[] newWaveNames)
		{
			// Declining returns false, which ImportWave then also reports as an import error.
			if (ErrorManager.HandleQuestion(file + " is a mono wave, create two copies?", MessageBoxButtons.YesNo, DialogResult.No, false)==DialogResult.No)
			{
				return false;
			}

			bwMarkerList markers = waveFile.Markers;

			for (int chan = 0; chan < CHANNELS; chan++)
			{
				string fileName = Path.GetFileName(file.ToUpper()).Replace(" ", "_");

				newWaveNames[chan] = fileName.Substring(0, fileName.Length - WAVE_EXTENSION.Length) + ms_channelExtension[chan] + WAVE_EXTENSION;
				filePaths[chan] = Path.GetTempPath() + newWaveNames[chan];
				//Create a wave with a single channel
				try
				{
					//split the wave into mono waves and save them at temp
					var waveFileTemp = new bwWaveFile();

					foreach (IRiffChunk chunk in waveFile.Chunks)
					{
						bwFormatChunk formatChunk = chunk as bwFormatChunk;
						bwDataChunk dataChunk = chunk as bwDataChunk;
						if (formatChunk != null)
						{
							// The source format and data chunks are reused unchanged. Both copies
							// are therefore identical mono files, apart from their names and the
							// markers.
							waveFileTemp.AddChunk(formatChunk);
							waveFileTemp.Format = formatChunk;
						}
						else if (dataChunk != null)
						{
							waveFileTemp.AddChunk(dataChunk);
							waveFileTemp.Data = dataChunk;

						}
						else
						{
							waveFileTemp.AddChunk(chunk);
						}
					}


					//Save the Markers to the left wave
					waveFileTemp.FileName = filePaths[chan];
					if (waveFileTemp.FileName.ToUpper().EndsWith(ms_channelExtension[0] + WAVE_EXTENSION))
					{
						waveFileTemp.Markers = markers;
					}
					waveFileTemp.Save();

				}
				catch (Exception)
				{
					ErrorManager.HandleInfo("Invalid wave file - only 16bit waves are supported", false);
					return false;
				}
			}
			//All went well :D

			return true;
		}
		
		/// <summary>
		/// Create custom tag Node
		/// </summary>
		/// <param name="waveBrowser"></param>
		/// <param name="actionLog"></param>
		/// <param name="parent"></param>
		/// <param name="actions"></param>
		private void CreateTags(IWaveBrowser waveBrowser, IActionLog actionLog, BankFolderNode parent, IList actions)
		{
			foreach (XmlNode node in m_tagNodes)
			{
				var tagNode = new TagNode(actionLog, node.Name, waveBrowser);
				// Tag nodes are added straight to the tree and not through an action. Only the
				// bank folder add is recorded in the undo group.
				parent.Nodes.Add(tagNode);
				foreach (XmlNode subNode in node.ChildNodes)
				{

					tagNode.AddPlatform(subNode.Name, EditorTreeNode.NodeDisplayState.PlatformDefault);
					tagNode.SetValue(subNode.Name, subNode.InnerText);
				}
			}
		}
		#endregion

		#region Static Methods
		/// <summary>
		///		Find a child of a node with a specified name
		/// </summary>
		/// <param name="parentNode">Node to check against</param>
		/// <param name="name">The name of the child node</param>
		/// <returns>The child node (or null)</returns>
		public static EditorTreeNode GetChildNode(EditorTreeNode parentNode, string name)
		{
		    // The match is exact and case-sensitive. Callers pass upper-cased names, so existing
		    // nodes with other casing are not found.
		    return parentNode.Nodes.Cast<EditorTreeNode>().FirstOrDefault(node => node.GetObjectName() == name);
		}
		#endregion
	}
}

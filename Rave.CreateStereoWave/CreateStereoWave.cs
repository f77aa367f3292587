/*
 * A wave browser plugin that takes exactly two selected wave nodes, one whose name ends in
 * LEFT.WAV and one ending in RIGHT.WAV. It writes both full platform paths as one comma-separated
 * line to a temp file, then runs the configured external command with the quoted temp file path
 * appended to the configured parameters. Init must succeed first, because GetName and Process rely
 * on the name, command and parameters it reads from the settings XML. A pending add-wave action in
 * the action log for either wave stops the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using rageUsefulCSharpToolClasses;

namespace Rave.CreateStereoWave
{
    public class CreateStereoWave : IRAVEWaveBrowserPlugin
    {
        private string m_command;
        private string m_delimiter;
        private string m_name;
        private string m_parameters;

        public string GetName()
        {
            return m_name;
        }

        public bool Init(XmlNode settings)
        {
            // Resetting the fields means a later Init with a missing element fails instead of
            // keeping values from an earlier call.
            m_name = m_command = m_parameters = null;

            // process the settings
            foreach (XmlNode setting in settings.ChildNodes)
            {
                // Unknown element names are ignored, and a repeated element overwrites the earlier
                // one, so the last occurrence wins.
                switch (setting.Name)
                {
                    case "Name":
                        m_name = setting.InnerText;
                        break;
                    case "Command":
                        m_command = setting.InnerText;
                        break;
					case "Parameters":
						m_parameters = setting.InnerText;
						break;
                }
            }

            // make sure we've got everything we need
            if (m_name == null || m_command == null || m_parameters == null)
            {
                return false;
            }

            return true;
        }
		
		public void Process(IWaveBrowser waveBrowser, IActionLog actionLog, ArrayList nodesList, IBusy busyFrm)
        {
			// Filled by GetSelectedWaveNodes for every selected tree node, so selecting one folder
			// that holds two waves also counts as two.
			List<WaveNode> selectedWaves = new List<WaveNode>();
            foreach (EditorTreeNode node in nodesList)
            {
                waveBrowser.GetEditorTreeView().GetSelectedWaveNodes(node, false, selectedWaves, false);
            }
            // The exact type comparison rejects instances of any class derived from WaveNode.
            if (selectedWaves.Count == 2 && selectedWaves[0].GetType() == typeof(WaveNode) && selectedWaves[1].GetType() == typeof(WaveNode))
            {
                WaveNode leftWave = selectedWaves[0];               
                WaveNode rightWave = selectedWaves[1];
                // Either selection order is accepted. The suffix match is case-sensitive, so a
                // name ending in "left.wav" is not accepted.
                if ((leftWave.GetObjectName().EndsWith("LEFT.WAV") && rightWave.GetObjectName().EndsWith("RIGHT.WAV")) ||
                (rightWave.GetObjectName().EndsWith("LEFT.WAV") && leftWave.GetObjectName().EndsWith("RIGHT.WAV")))
                {

                    int pendingNodeEditCount = 0;
                    foreach (WaveNode node in selectedWaves)
                    {
                        // A wave with a pending add is counted, and any such wave blocks the
                        // command.
                        if (actionLog.SearchForWaveAdd(node.GetObjectPath()) != null)
                        {
                            pendingNodeEditCount++;
                        }
                    }
                    if (pendingNodeEditCount > 0)
                    {
                        ErrorManager.HandleInfo("There is one or more pending add wave action for the selected waves - you must commit before you can edit the wave");
                    }
                    else
                    {
                        m_delimiter = ",";
                        string basepath = Configuration.PlatformWavePath;

                        // Count is always 2 here, so the result is "base+path0,base+path1".
                        string listItem = basepath + selectedWaves[0].GetObjectPath();
                        if (selectedWaves.Count > 1)
                        {
                            listItem += m_delimiter;
                        }
                        for (int i = 1; i < selectedWaves.Count; i++)
                        {
                            if (i < (selectedWaves.Count - 1))
                            {
                                listItem = listItem + basepath + selectedWaves[i].GetObjectPath() + m_delimiter;
                            }
                            else
                            {
                                listItem = listItem + basepath + selectedWaves[i].GetObjectPath();
                            }
                        }                        
                        
                        // The paths are normalised by switching to forward slashes and collapsing
                        // doubled slashes twice, so runs of up to four slashes become one. For
                        // example, "a\\\\b" becomes "a/b". The separators are then switched back
                        // to backslashes.
                        listItem = listItem.Replace(@"\", @"/");
                        listItem = listItem.Replace(@"//", @"/");
                        listItem = listItem.Replace(@"//", @"/");
                        listItem = listItem.Replace('/', '\\');

                        //Generate a temp file containing all the wav paths and add the path to this file to the parameters
                        string tempName = System.IO.Path.GetTempFileName();                       
                        FileStream listFile = new FileStream(tempName, FileMode.Create, FileAccess.Write);
                        StreamWriter listFileWriter = new StreamWriter(listFile);

                        try
                        {
                            // A write failure is only logged to debug output; the command still
                            // runs against whatever the file then holds.
                            listFileWriter.WriteLine(listItem);
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine(e.ToString());
                        }
                        finally
                        {
                            listFileWriter.Close();
                        }

                        // The writer has already been closed in the finally block; disposing the
                        // stream afterwards releases the file handle before the command reads the
                        // file.
                        listFile.Dispose();
                        // The quotes keep a temp path that contains spaces together as one
                        // argument.
                        listItem = "\"" + tempName + "\"";

                        rageStatus status;
                        // The quoted path is appended with no separator, so the configured
                        // parameters must end with whatever the command expects before the file
                        // name.
                        new rageExecuteCommand(m_command, m_parameters + listItem, out status);

                        // don't delete the file!  it is being readin and processed by the plugin!  the plugin
                        // in response to RWB is what will do the actual cleanup, then.
                    }
                }
                else
                {
                    ErrorManager.HandleInfo("Selection does not contain a left and right channel");
                }
            }
            else
            {
                // Shown when the selection does not hold exactly two waves or when either one is
                // not exactly a WaveNode.
                ErrorManager.HandleInfo("Two wave nodes need to be in selection");
            }
        }

        public void Shutdown()
        {
        } 
    }
}

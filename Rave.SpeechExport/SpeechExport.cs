/*
 * Runs a configured external command over the wave files selected in the wave browser, wrapping
 * the run in asset check-out and check-in. Process gathers the selected wave nodes and refuses to
 * start while uncommitted actions exist. CheckOutWaves then checks each file into a shared change
 * list, copies any lipsync chunk bytes to a side file and strips the rave chunks. The checked-out
 * paths, joined by the delimiter, go to the command, either directly or through a temporary list
 * file. On success and user approval, CheckIn restores the saved chunks and commits; otherwise
 * UndoCheckOut reverts, and the side files are deleted at the end.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using rage;
using Solvitra.AssetManager.Interfaces;

using Rave.Utils;
using Rave.Instance;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Nodes;

using rageUsefulCSharpToolClasses;
using Wavelib;


namespace Rave.SpeechExport
{
    public class SpeechExport : IRAVEWaveBrowserPlugin
    {
        /// <summary>
        /// Set from the Name setting; GetName and ToString both return it.
        /// </summary>
        private string m_Name;
        private string m_Command; // external command
        private string m_Parameters; // external command parameters
        private string m_Delimiter;
        /// <summary>
        /// When true, the file list reaches the command as the quoted path of a temporary file
        /// holding the list instead of inline text.
        /// </summary>
        private bool m_WriteToFile;
        /// <summary>
        /// Passed to GetSelectedWaveNodes as its second argument when selected nodes are expanded
        /// into wave nodes.
        /// </summary>
        private bool m_Skip;
        /// <summary>
        /// When true, lipsync chunks are not saved before the rave chunks are stripped, so they are
        /// not restored on check-in.
        /// </summary>
        private bool m_RemoveVisemes;

        private IList<WaveNode> m_Nodes;

        private IBusy m_Busy;
        private IActionLog m_ActionLog;
        private IWaveBrowser m_WaveBrowser;

        private string m_Root;
        /// <summary>
        /// Full paths that were checked out; this is the list given to the command and later
        /// checked in.
        /// </summary>
        private List<string> m_CheckedOut;
        /// <summary>
        /// Full paths whose lipsync chunk was copied to a side file with the .lipsync suffix;
        /// CheckIn and CleanupTemporaryFiles both key on this list.
        /// </summary>
        private List<string> m_WavesWithLipsyncData;

        #region IRAVEPlugin Members

        public string GetName()
        {
            return m_Name;
        }

        public override string ToString()
        {
            return m_Name;
        }

        /// <summary>
        /// Settings are matched by child element name, and unknown elements are ignored; the
        /// boolean flags are true only for the exact text True.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            m_WavesWithLipsyncData = new List<string>();

            foreach (XmlNode NodeSetting in settings.ChildNodes)
            {
                switch (NodeSetting.Name)
                {
                case "Name":
                    m_Name = NodeSetting.InnerText;
                    break;
                case "Command":
                    m_Command = NodeSetting.InnerText;
                    break;
                case "Parameters":
                    m_Parameters = NodeSetting.InnerText;
                    break;
                case "Delimiter":
                    m_Delimiter = NodeSetting.InnerText;
                    // An empty Delimiter setting falls back to a single space so the joined file
                    // names stay separated.
                    if ("" == m_Delimiter )
                        m_Delimiter = " ";
                    break;
                case "WriteToFile":
                    m_WriteToFile = (NodeSetting.InnerText == "True");
                    break;
                case "SkipCustomMetadata":
                    m_Skip = (NodeSetting.InnerText == "True");
                    break;
                case "RemoveVisemes":
                    m_RemoveVisemes = (NodeSetting.InnerText == "True");
                    break;
                }
            }
            if ("" == m_Name || "" == m_Command)
                return false;
            
            return true;
        }

        public void Shutdown()
        {

        }

        #endregion

       #region IRAVEWaveBrowserPlugin Members

        public void Process(IWaveBrowser waveBrowser, IActionLog actionLog, ArrayList nodes, IBusy busyFrm)
        {
            FileStream fs;
            StreamWriter sw;

            m_Busy = busyFrm;
            m_WaveBrowser = waveBrowser;
            m_ActionLog = actionLog;
            m_CheckedOut = new List<string>();
            m_Root = Rave.Utils.Configuration.PlatformWavePath;

            //
            // get all selected waves
            //
            m_Nodes = new List<WaveNode>();
            foreach (EditorTreeNode node in nodes)
            {
                // Each selected tree node is expanded into its wave nodes, which are appended to
                // the shared m_Nodes list.
                waveBrowser.GetEditorTreeView().GetSelectedWaveNodes(node, m_Skip, m_Nodes, false);
            }
            if (null == m_Nodes || 0 == m_Nodes.Count)
            {
                m_Busy.Close();
                return;
            }

            // Pending actions in the log must be committed first, because CheckIn commits through
            // the same browser action log.
            if (m_ActionLog.GetCommitLogCount() > 0)
            {
                ErrorManager.HandleInfo("Please commit previous changes before editing waves", false);
                return;
            }
            // If no file was checked out, there is nothing to pass to the command, so the run
            // stops here after the side files are removed.
            if (!CheckOutWaves() || 0 == m_CheckedOut.Count)
            {
                CleanupTemporaryFiles();
                return;
            }
                        
            string fileList = CreateFileList();

            string tempfile = Path.GetTempFileName();
            // The list is written to the temp file and its quoted path replaces the list, which
            // keeps long selections out of the command line.
            if (m_WriteToFile)
            {
                fs = new FileStream(tempfile, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs);
                try
                {
                    sw.WriteLine(fileList);
                }
                catch (Exception) { }
                finally
                {
                    sw.Close();
                }
                fs.Dispose();
                fileList = "\"" + tempfile + "\"";
            }

            rageStatus status;
            // Parameters and the file list are joined with no separator, so any space between them
            // has to be part of the configured Parameters text.
            rageExecuteCommand command = new rageExecuteCommand(m_Command, m_Parameters + fileList, out status);
            // The temp list file is deleted after the command call, whether or not the command
            // succeeded.
            if (m_WriteToFile && File.Exists(tempfile))
                File.Delete(tempfile);

            if (status.Success())
            {
                if (ErrorManager.HandleQuestion("The Speech Export plugin successfully completed. Would you like to commit your changes?", MessageBoxButtons.YesNo, DialogResult.Yes, false) == DialogResult.Yes)
                {
                    CheckIn();
                }
                else
                {
                    UndoCheckOut();
                }
            }
            else
            {
                UndoCheckOut();
                string error = "The external script failed - please check the log file (" + command.GetLogFilename() + ") for details.";
                ErrorManager.HandleError(error, false);
            }
            CleanupTemporaryFiles();
        }
        #endregion

        /// <summary>
        /// Joins m_CheckedOut with m_Delimiter and no trailing delimiter; for example, a, b and c
        /// with a comma give a,b,c, and a single path is returned alone. The caller makes sure the
        /// list is not empty.
        /// </summary>
        string CreateFileList()
        {
            string rtnStr = m_CheckedOut[0];

            if (m_CheckedOut.Count > 1)
                rtnStr += m_Delimiter;
            for (int a = 1; a < m_CheckedOut.Count; ++a)
            {
                if (a >= m_CheckedOut.Count - 1)
                    rtnStr += m_CheckedOut[a];
                else
                    rtnStr += m_CheckedOut[a] + m_Delimiter;
            }

            return rtnStr;
        }

        //
        // name: CheckOutWaves
        // description: prepare to load in waves, check out, remove all rave chunks and save
        //
        bool CheckOutWaves()
        {
            // A single change list is created on demand and reused, so all the waves checked out
            // in this run share it with later check-in or revert.
            if (null == RaveInstance.RaveAssetManager.WaveChangeList)
            {
                try
                {
                    RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Batch Wave Change");
                }
                catch (Exception e)
                {
                    ErrorManager.HandleError(e, false);
                    return false;
                }
            }

            StringBuilder errors = new StringBuilder();
            m_Busy.SetProgress(0);
            m_Busy.SetStatusText("Checking out Waves");

            int nodeCount = 0;

            m_Busy.Show();
            foreach (WaveNode node in m_Nodes)
            {
                // Progress is taken before the counter increments, so with four waves the bar
                // shows 0, 25, 50 and 75.
                m_Busy.SetProgress((int)((float)nodeCount++ / (float)m_Nodes.Count * 100.0f));
                m_Busy.SetStatusText("Checking out " + node.GetObjectPath());

                string filepath = Rave.Utils.Configuration.PlatformWavePath + node.GetObjectPath();
                try
                {
                    RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(filepath, true);
                    // The path is recorded as soon as check-out succeeds, so a later failure on
                    // this file still leaves it in the list for the command and for check-in.
                    m_CheckedOut.Add(filepath);
                    bwWaveFile wave = new bwWaveFile(filepath, false);

                    if (!m_RemoveVisemes)
                    {
                        IRiffChunk riffChunk = wave.GetChunk("XARB");
                        if (null != riffChunk)
                        {
                            bwRaveChunk raveChunk = riffChunk as bwRaveChunk;
                            if (null != raveChunk)
                            {
                                // CreateNew throws if a side file already exists; that exception
                                // is caught below and reported as a check-out error for this wave.
                                BinaryWriter bw = new BinaryWriter(new FileStream(filepath + ".lipsync", FileMode.CreateNew));
                                m_WavesWithLipsyncData.Add(filepath);
                                bw.Write(raveChunk.Bytes);
                                bw.Close();
                            }
                        }
                    }

                    // Every rave chunk is removed and the file is saved before the external
                    // command runs, so the command sees the waves without them.
                    wave.RemoveRaveChunks();
                    wave.Save();
                }
                catch (Exception e)
                {
                    errors.AppendLine(e.Message);
                }
                Application.DoEvents();
            }
            m_Busy.Hide();

            if (0 != errors.Length)
            {                
                // The prompt defaults to No; answering No reverts the whole change list, which
                // drops even the waves that checked out cleanly.
                if (ErrorManager.HandleQuestion("Rave Encountered the following errors during check out. Do you wish to continue\r\n" + errors.ToString(),
                    MessageBoxButtons.YesNo, DialogResult.No, false) == DialogResult.No)
                {
                    try
                    {
                        RaveInstance.RaveAssetManager.WaveChangeList.Revert(false, false);
                    }
                    catch (Exception e)
                    {
                        ErrorManager.HandleError(e, false);
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the .lipsync side file of every path in m_WavesWithLipsyncData that still has
        /// one.
        /// </summary>
        void CleanupTemporaryFiles()
        {
            foreach (string filepath in m_WavesWithLipsyncData)
            {
                if (File.Exists(filepath + ".lipsync"))
                {
                    File.Delete(filepath + ".lipsync");
                }
            }
        }

         //
        // name: CheckIn
        // description: check in the waves we have checked out
        //
        void CheckIn()
        {
            m_Busy.SetUnknownDuration(true);
            m_Busy.SetStatusText("Checking in Waves");

            try
            {
                foreach (string filepath in m_CheckedOut)
                {
                    // The saved chunk bytes are read back and attached as a new rave chunk, so
                    // lipsync data survives the command's processing of the wave.
                    if (m_WavesWithLipsyncData.Contains(filepath))
                    {
                        BinaryReader br = new BinaryReader(new FileStream(filepath + ".lipsync", FileMode.Open));
                        byte[] lipsyncData = br.ReadBytes((int)br.BaseStream.Length);
                        br.Close();
                        bwWaveFile wave = new bwWaveFile(filepath);
                        bwRaveChunk raveChunk = new bwRaveChunk("XARB", lipsyncData);
                        wave.AddRaveChunk(raveChunk);
                        wave.Save();
                    }
                    // The upper-cased root is removed from the upper-cased path, so a file under
                    // the wave root is recorded by its upper-case relative path.
                    string relativePath = filepath.ToUpper().Replace(m_Root.ToUpper(), "");
                    // The modification is recorded in the pending list of every configured
                    // platform, not only the current one.
                    foreach (PlatformSetting ps in Rave.Utils.Configuration.PlatformSettings)
                    {
                        m_WaveBrowser.GetPendingWaveLists().GetPendingWaveList(ps.PlatformTag).RecordModifyWave(relativePath);
                        Application.DoEvents();
                    }
                }

                // A dummy action is logged so the action log is not empty when the changes are
                // committed.
                IUserAction batchAction = m_WaveBrowser.CreateAction(ActionType.Dummy, null);
                batchAction.Action();
                m_WaveBrowser.GetActionLog().AddAction(batchAction);
                // If the commit is declined or fails without an exception, the method returns
                // without the success message.
                if (!m_WaveBrowser.CommitChanges(false))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError("Commit Failed! " + e.Message, false);
                // Any exception during check-in or commit reverts the entire change list.
                RaveInstance.RaveAssetManager.WaveChangeList.Revert(false, false);
                return;
            }
            ErrorManager.HandleInfo("Commit Successful", false);
        }

        //
        // name: UndoCheckOut
        // description: undo the checkout and clean up
        //
        void UndoCheckOut()
        {
            m_Busy.Show();
            m_Busy.SetProgress(-1);
            m_Busy.SetStatusText("Undo Checkout of Waves");

            Application.DoEvents();
            try
            {
                // Reverting the shared change list undoes every check-out made in this run; a
                // revert failure is only reported.
                RaveInstance.RaveAssetManager.WaveChangeList.Revert(false, false);
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
            }
            m_Busy.Close();
        }
    }
}

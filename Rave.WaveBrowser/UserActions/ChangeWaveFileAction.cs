/*
 * Replaces a wave file in the tree with a chosen file from disk, along with any sibling files that
 * share its base name and carry one of the selected extra extensions. The constructor works out
 * every source and destination path once. doAction only checks the action log and the parent lock,
 * then marks the node as changed locally on each platform and saves the old display states that
 * doUndo restores. doCommit and doApply run the same checkout-and-copy sequence on the shared wave
 * changelist. doCommit then records the modification in each platform's pending wave list, while
 * doApply records it only in a temporary list it is given. Validate warns when copying a gesture
 * file would drop markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Rave.WaveBrowser.UserActions
{
    public class ChangeWaveFileAction : UserAction
    {
        /// <summary>
        /// Base file name of the source with no extension; each extra extension is appended to it
        /// to build the sibling source and destination file names.
        /// </summary>
        private readonly string fileNameNoExt;
        private readonly string sourceDirPath;
        private readonly string destDirPath;
        private readonly string sourceWavePath;
        private readonly string destWavePath;
        private readonly string parentPath;
        /// <summary>
        /// Upper-cased source file name with spaces turned into underscores, used for the pending
        /// wave list entry and the summary; e.g. source D:\rec\my hit.wav gives MY_HIT.WAV, while
        /// destWavePath keeps the name my hit.wav.
        /// </summary>
        private readonly string waveName;
        /// <summary>
        /// Display state of the node per platform before doAction ran, keyed by platform name;
        /// doAction fills it and doUndo empties it entry by entry.
        /// </summary>
        private readonly IDictionary<string, EditorTreeNode.NodeDisplayState> previousStates;

        public ChangeWaveFileAction(IActionParams parameters)
        {
            ActionParameters = parameters;

            // source dir, filenameNoExt.wav
            this.fileNameNoExt = Path.GetFileName(Path.GetFileNameWithoutExtension(ActionParameters.SourcePath));
            // Every path is computed here from SourcePath and the parent node's object path, so
            // the readonly fields fix where files go for the whole life of the action.
            this.sourceDirPath = Path.GetDirectoryName(parameters.SourcePath);

            // destination: object path below the platform wave path
            this.destDirPath = Path.Combine(Configuration.PlatformWavePath, parameters.ParentNode.GetObjectPath());
            this.sourceWavePath = ActionParameters.SourcePath;
            // The destination keeps the source's own file name and puts it in the parent's folder
            // under the platform wave path.
            this.destWavePath = Path.Combine(destDirPath, Path.GetFileName(ActionParameters.SourcePath));
            this.waveName = Path.GetFileName(ActionParameters.SourcePath.ToUpper().Replace(" ", "_"));
            // Parent object path, used as the directory part of the pending wave list entry and in
            // the summary text.
            this.parentPath = ActionParameters.ParentNode.GetObjectPath();
            this.previousStates = new Dictionary<string, EditorTreeNode.NodeDisplayState>();
        }

        public EditorTreeNode Node
        {
            get { return ActionParameters.Node; }
        }

        #region UserAction Members
        /// <summary>
        /// Ensures the shared wave changelist exists and checks out the destination wave. It then
        /// overwrites that wave with the source and copies each extra-extension file, checking out
        /// existing assets or marking new ones for add. Finally it records parentPath plus waveName
        /// as modified in each selected platform's pending wave list. Any exception is reported and
        /// turned into a false result.
        /// </summary>
        protected override bool doCommit()
        {
            try
            {
                // Make sure assets are checked out for regular wave changes, in case user had opened the files in a 
                // different use case previously and never checked them out (applies to MIDI or preview meta changelists).
                if (RaveInstance.RaveAssetManager.WaveChangeList == null)
                {
                    // The changelist is created only when none exists and is stored on the shared
                    // asset manager, so later actions reuse it.
                    RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Wave/Midi Changelist");
                }

                // Checkout is attempted only when the file is not already checked out; a null
                // result from CheckoutAsset counts as failure and returns false before the wave is
                // copied.
                if (!RaveInstance.AssetManager.IsCheckedOut(destWavePath, false))
                {
                    if (null == RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(destWavePath, true))
                    {
                        ErrorManager.HandleError("Failed to check out destination wave file: " + destWavePath, false);
                        return false;
                    }
                }

                // copy over the selected file
                if (File.Exists(destWavePath))
                {
                    // File.Copy with overwrite fails on a read-only destination, so the read-only
                    // flag is cleared first when the file exists.
                    new FileInfo(destWavePath).IsReadOnly = false;
                }
                File.Copy(sourceWavePath, destWavePath, true);

                // handle any other file extensions that have been selected for copying (gesture data)
                foreach (string ext in ActionParameters.OtherFileExts)
                {
                    // Sibling names come from the base name plus the extension; e.g. base hit with
                    // .gesture copies the source folder's hit.gesture to the destination folder's
                    // hit.gesture.
                    string srcPath = Path.Combine(sourceDirPath, fileNameNoExt + ext);
                    string destPath = Path.Combine(destDirPath, fileNameNoExt + ext);

                    // A missing sibling source throws, and the catch below reports it and returns
                    // false.
                    if (!File.Exists(srcPath))
                    {
                        throw new Exception("Source file does not exist: " + srcPath);
                    }

                    // Tracked assets must be checked out before they are overwritten; untracked
                    // destination files are marked for add on the same changelist instead.
                    if (RaveInstance.AssetManager.ExistsAsAsset(destPath, false))
                    {
                        if (!RaveInstance.AssetManager.IsCheckedOut(destPath, false))
                        {
                            if (null == RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(destPath, true))
                            {
                                ErrorManager.HandleError("Failed to check out destination file: " + destPath, false);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForAdd(destPath);
                    }

                    if (File.Exists(destPath))
                    {
                        new FileInfo(destPath).IsReadOnly = false;
                    }                    
                    File.Copy(srcPath, destPath, true);
                }

                // for any platforms that are selected to apply to, mark the selected wave/gesture file for modification in the
                // pending changelist on each platform
                foreach (string platform in ActionParameters.Platforms)
                {
                    // A missing pending list for a platform throws into the catch; platforms
                    // already handled earlier in this loop keep their recorded modification.
                    IPendingWaveList pendingWaveList = ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform);
                    if (null == pendingWaveList)
                    {
                        throw new Exception("Failed to get pending wave list for platform: " + platform);
                    }

                    // The entry is built from the upper-cased waveName, not from the destination
                    // file name.
                    string pendingWavePath = Path.Combine(parentPath, waveName);
                    pendingWaveList.RecordModifyWave(pendingWavePath);
                }
            }
            catch (Exception error)
            {
                ErrorManager.HandleError(error, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores each selected platform's saved display state and drops it from previousStates.
        /// It relies on doAction having stored an entry for every platform, since a missing key
        /// makes the lookup throw.
        /// </summary>
        protected override bool doUndo()
        {
            // change the color of the item back to what it was
            foreach (string platform in ActionParameters.Platforms)
            {
                ActionParameters.Node.UpdateDisplayState(previousStates[platform], platform, true, true);
                previousStates.Remove(platform);
            }

            return true;
        }

        /// <summary>
        /// Runs the same checkout and copy steps as doCommit, but records the modification only in
        /// the supplied temporary list. Extra files that are not yet assets are copied without any
        /// changelist step.
        /// </summary>
        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            // check out the target wave file to modify
            try
            {
                if (RaveInstance.RaveAssetManager.WaveChangeList == null)
                {
                    RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Wave/Midi Changelist");
                }

                if (!RaveInstance.AssetManager.IsCheckedOut(destWavePath, false))
                {
                    if (null == RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(destWavePath, true))
                    {
                        ErrorManager.HandleError("Failed to check out destination wave file: " + destWavePath, false);
                        return false;
                    }
                }

                // copy over the selected file
                if (File.Exists(destWavePath))
                {
                    new FileInfo(destWavePath).IsReadOnly = false;
                }
                File.Copy(sourceWavePath, destWavePath, true);

                // handle any other file extensions that have been selected for copying
                foreach (string ext in ActionParameters.OtherFileExts)
                {
                    string srcPath = Path.Combine(sourceDirPath, fileNameNoExt + ext);
                    string destPath = Path.Combine(destDirPath, fileNameNoExt + ext);

                    if (!File.Exists(srcPath))
                    {
                        throw new Exception("Source file does not exist: " + srcPath);
                    }

                    if (RaveInstance.AssetManager.ExistsAsAsset(destPath, false))
                    {
                        if (!RaveInstance.AssetManager.IsCheckedOut(destPath, false))
                        {
                            if (null == RaveInstance.RaveAssetManager.WaveChangeList.CheckoutAsset(destPath, true))
                            {
                                ErrorManager.HandleError("Failed to check out destination file: " + destPath, false);
                                return false;
                            }
                        }
                    }
                    if (File.Exists(destPath))
                    {
                        new FileInfo(destPath).IsReadOnly = false;
                    }                    
                    File.Copy(srcPath, destPath, true);
                }

                // now mark the wave/gesture file in the temporary pending wave list
                string assetPath = Path.Combine(parentPath, waveName);
                temporaryWaveList.RecordModifyWave(assetPath);
            }
            catch (Exception error)
            {
                ErrorManager.HandleError(error, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refuses the change while the action log holds a pending delete or add for the same
        /// destination path. Those must be committed first. Otherwise it needs the parent lock,
        /// then saves and overrides each platform's display state and expands the parent so the
        /// change shows.
        /// </summary>
        protected override bool doAction() 
        {
            var logger = ActionParameters.ActionLog;
            if (logger.SearchForWaveDeletion(destWavePath) != null)
            {
                ErrorManager.HandleInfo("There is a pending delete for " + destWavePath + " - you must commit your changes " +
                                        "before trying to add this file again", false);
                return false;
            }
            else if (logger.SearchForWaveAdd(destWavePath) != null)
            {
                ErrorManager.HandleInfo("There is a pending add for " + destWavePath + " - you must commit your changes " +
                                        "before trying to edit this file", false);
                return false;
            }
            // see if the parent lock file exists and if not - create it and ensure that it is checked out
            else if (ActionParameters.ParentNode.TryToLock())
            {
                foreach (string platform in ActionParameters.Platforms)
                {
                    // Dictionary.Add throws on an existing key, so doAction must not run twice for
                    // a platform without a doUndo in between.
                    this.previousStates.Add(platform, ActionParameters.Node.GetNodeDisplayState(platform));
                    ActionParameters.Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.Changed_Locally, platform, true, true);
                }

                ActionParameters.ParentNode.Expand();

                return true;
            }
            return false;
        }


        #endregion

        #region LoggableAction Members

        /// <summary>
        /// Platforms are joined with a comma and a space; e.g. HIT.WAV under SFX\Pack on P1 and P2
        /// gives "change wave HIT.WAV in SFX\Pack changed on P1, P2".
        /// </summary>
        public override string GetSummary()
        {
            string platforms = String.Join(", ", ActionParameters.Platforms);
            StringBuilder builder = new StringBuilder();
            builder.Append("change wave ");
            builder.Append(waveName);
            builder.Append(" in ");
            builder.Append(parentPath);
            builder.Append(" changed on ");
            builder.Append(platforms);
            return builder.ToString();
        }

        /// <summary>
        /// Returns the full destination path, the same path doAction looks up in the log for
        /// pending adds and deletes.
        /// </summary>
        public override string GetAssetPath()
        {
            return destWavePath;
        }

        #endregion

        #region BuildValidationReport member

        /// <summary>
        /// Runs only when .gesture is among the extra extensions. It warns when the destination
        /// gesture file has at least one bwGestureMarker element but the source gesture file is
        /// missing or has none, since the copy would overwrite those markers. Nothing is ever
        /// written to errors.
        /// </summary>
        public void Validate(StringBuilder errors, StringBuilder warnings)
        {  
            if (ActionParameters.OtherFileExts.Any(item => item == ".gesture"))
            {
                // If destination gesture file has gesture markers in it, then check for gesture markers in the source file.
                bool destHasGestureMarkers = false;                
                var destPath = Path.Combine(destDirPath, fileNameNoExt + ".gesture");

                XDocument doc;
                IEnumerable<XElement> markers;

                if (File.Exists(destPath))
                {
                    doc = XDocument.Load(destPath);
                    // The // XPath matches the elements at any depth; a malformed file makes
                    // XDocument.Load throw out of Validate.
                    markers = doc.XPathSelectElements("//bwGestureMarker");
                    if (markers.Any())
                    {
                        destHasGestureMarkers = true;
                    }
                }
                
                if (destHasGestureMarkers)
                {
                    var sourcePath = Path.Combine(sourceDirPath, fileNameNoExt + ".gesture");
                    if (File.Exists(sourcePath))
                    {
                        doc = XDocument.Load(sourcePath);
                        markers = doc.XPathSelectElements("//bwGestureMarker");
                        if (!markers.Any())
                        {
                            warnings.AppendLine(String.Format("Source file '{0}' doesn't contain any gesture markers.", sourcePath));
                        }
                    }
                    else
                    {
                        warnings.AppendLine(String.Format("Source file '{0}' doesn't exist.", sourcePath));
                    }
                }
            }

        }

        #endregion
    }
}

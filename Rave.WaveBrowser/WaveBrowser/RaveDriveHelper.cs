/*
 * Turns files and folders dropped under a root directory into wave browser edits. HandleDriveFile
 * maps each dropped path, relative to rootDir, to a pack and a bank node, and creates any missing
 * folder nodes through ProcessFoldersInPath. It then either adds a folder node or copies the wave
 * into a temp folder and hands it to HandleWaveFile, which splits two-channel waves into
 * per-channel files and adds or changes wave nodes. Every successful action goes into one shared
 * list that becomes a single BulkAction in the action log, after which the dropped originals are
 * deleted on a separate thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Wavelib;
using TreeNode = System.Windows.Forms.TreeNode;

namespace Rave.WaveBrowser.WaveBrowser
{
    internal class RaveDriveHelper
    {
        /// <summary>
        /// Suffixes for per-channel wave names, indexed by channel: index 0 gives "_LEFT" and index
        /// 1 gives "_RIGHT".
        /// </summary>
        private static readonly string[] ms_channelExtension = { "_LEFT", "_RIGHT" };

        /// <summary>
        /// Lazily yields every node of coll first, then the descendants of each of those nodes in
        /// turn, recursing through all depths. An empty collection yields nothing.
        /// </summary>
        public static IEnumerable<TreeNode> FlattenCollection(TreeNodeCollection coll)
        {
            return coll
                .Cast<TreeNode>()
                .Concat(coll.Cast<TreeNode>().SelectMany(x => FlattenCollection(x.Nodes)));
        }

        /// <summary>
        /// Searches only the descendants of node, not node itself. Returns the first whose FullPath
        /// equals path with trailing backslashes removed, ignoring case, or null when none matches.
        /// </summary>
        public static TreeNode GetNodeFromPath(TreeNode node, string path)
        {
            var nodes = FlattenCollection(node.Nodes);
            return nodes.FirstOrDefault(r => string.Equals(r.FullPath, path.TrimEnd('\\'), StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Walks the segments of path from last to second, skipping segment 0 (the pack name), and
        /// looks for the first descendant whose Text equals that segment. A hit counts only if its
        /// FullPath occurs within path, so the deepest qualifying segment wins. For "PACK\\A\\B" it
        /// tries "B" then "A", and returns packNode itself when neither qualifies.
        /// </summary>
        public static TreeNode GetNodeFromPath(PackNode packNode, string path)
        {
            TreeNode node = packNode;

            var split = path.Split('\\');

            // The predicate is built once and then reused. It reads the loop variable i, so each
            // pass compares against the current segment.
            Func<TreeNode, bool> matchingNodes = null;
            for (int i = split.Length - 1; i > 0; i--)
            {
                var nodes = FlattenCollection(packNode.Nodes);
                var currentMatch = nodes.FirstOrDefault(matchingNodes ?? (matchingNodes = r => split[i].Equals(r.Text, StringComparison.CurrentCultureIgnoreCase)));

                if (currentMatch != null && path.Contains(currentMatch.FullPath))
                {
                    return currentMatch;
                }
            }

            return packNode;
        }

        /// <summary>
        /// Processes each dropped path in order. It returns early, without building the bulk
        /// action, when a path no longer exists or its temp copy fails. Thrown exceptions reach the
        /// caller after the finally block resets AllowAutoLock.
        /// </summary>
        public static void HandleDriveFile(string[] files, string rootDir, ctrlWaveBrowser wavebrowser, IActionLog actionLog)
        {
            var treeView = (ctrlWaveEditorTreeView)wavebrowser.GetEditorTreeView();

            try
            {
                var actions = new ArrayList();

                EditorTreeNode.AllowAutoLock = true;

                foreach (var file in files)
                {
                    if (!File.Exists(file) && !Directory.Exists(file))
                    {
                        return;
                    }

                    if (!treeView.ValidateFiles(new[] { file }))
                    {
                        throw new Exception(string.Format("File not valid"));
                    }

                    var formatedPath = wavebrowser.FormatGameString(file);
                    // Strips the root prefix and the file name, then the trailing backslash. With
                    // a 3-character root "X:\\" and "X:\\PACK\\BANK\\a.wav", removing the prefix
                    // gives "PACK\\BANK\\a.wav", and trimming leaves "PACK\\BANK".
                    var bankPath = formatedPath.Remove(0, rootDir.Length).TrimEnd(Path.GetFileName(formatedPath).ToCharArray()).TrimEnd('\\');
                    string[] split = bankPath.Split('\\');
                    string packName = split[0];

                    if (!treeView.TryToLoadPack(packName, false))
                    {
                        throw new Exception(string.Format("Pack {0} cannot be loaded", packName));
                    }

                    // A single segment means the file sits directly in the pack folder rather than
                    // in a bank.
                    if (split.Length == 1)
                    {
                        throw new Exception(string.Format("File not dropped in a bank."));
                    }

                    PackNode pack = treeView.GetPackNodes().FirstOrDefault(
                        p => ((EditorTreeNode) p).GetObjectName().Equals(packName, StringComparison.CurrentCultureIgnoreCase));

                    // First a coarse match by segment text within the pack, then a refinement by
                    // exact FullPath among that node's descendants.
                    EditorTreeNode node = (EditorTreeNode)GetNodeFromPath(pack, bankPath);

                    if (node != null)
                    {
                        if (GetNodeFromPath(node, bankPath) != null)
                            node = (EditorTreeNode)GetNodeFromPath(node, bankPath);
                    }

                    // When the exact bank node was not found, the folders missing between the
                    // deepest existing node and the bank are created, and the last one is
                    // returned.
                    if (!((TreeNode)node).FullPath.Equals(bankPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        node = ProcessFoldersInPath(wavebrowser, actionLog, actions, bankPath, split, node);
                    }

                    GetNodeFromPath(node, bankPath);

                    // Checked again after folder creation: if a folder action failed, node stops
                    // short of bankPath and the import ends here.
                    if (!((TreeNode)node).FullPath.Equals(bankPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new Exception(string.Format("{0} is not a valid node in wave structure", bankPath));
                    }

                    if (Directory.Exists(file))
                    {
                        CreateDirectoryNode(wavebrowser, actionLog, actions, formatedPath, node);
                    }
                    else
                    {
                        // The wave is imported from a temp copy so the dropped original can be
                        // deleted once the bulk action succeeds.
                        var tempPath = GetTempRaveDrivePath(rootDir, formatedPath);

                        try
                        {
                            File.Copy(file, tempPath);
                        }
                        catch
                        {
                            return;
                        }

                        // When the log already holds a wave add for this relative path, only its
                        // source is pointed at the new temp copy, and no new action is created.
                        if (actionLog.SearchForWaveAdd(formatedPath.Remove(0, rootDir.Length)) != null)
                        {
                            actionLog.SearchForWaveAdd(formatedPath.Remove(0, rootDir.Length)).ActionParameters.SourcePath = tempPath;
                        }
                        else
                        {
                            try
                            {
                                HandleWaveFile(node, tempPath, wavebrowser, actions, actionLog);
                            }
                            catch
                            {
                                throw new Exception(string.Format("File was not processed correctly"));
                            }
                        }
                    }
                }

                // Wraps the actions collected from all files into one log entry. It is built even
                // when the list is empty.
                var action = new BulkAction(new ActionParams(null, null, null, null, null, actionLog, null, null, null, actions, null));

                if (action.Action())
                {
                    actionLog.AddAction(action);

                    // Deletion runs on its own thread because DeleteFiles keeps retrying until
                    // every file is gone.
                    var deleteFiles = new ThreadStart(() => DeleteFiles(files));
                    var asyncDel = new Thread(deleteFiles);
                    asyncDel.Start();
                }
            }
            finally
            {
                EditorTreeNode.AllowAutoLock = false;
            }
        }

        /// <summary>
        /// When fileName exists, appends "_" and the current tick count to its directory part, so
        /// "C:\\T\\a.wav" becomes "C:\\T_&lt;ticks&gt;\\a.wav" with the file name unchanged.
        /// Recurses while the new path still exists, and returns the input untouched when nothing
        /// is there.
        /// </summary>
        public static string RenameFileIfExists(string fileName)
        {
            if (File.Exists(fileName))
            {
                var start = fileName.Replace("\\" + Path.GetFileName(fileName), "");
                fileName = fileName.Replace(start, start + "_" + DateTime.Now.Ticks);
                if (File.Exists(fileName))
                {
                    fileName = RenameFileIfExists(fileName);
                }
            }
            return fileName;
        }

        /// <summary>
        /// Adds a folder node named after the last segment of file under node, using node's
        /// platforms. The action is recorded only when it succeeds.
        /// </summary>
        private static void CreateDirectoryNode(ctrlWaveBrowser wavebrowser, IActionLog actionLog, ArrayList actions, string file, EditorTreeNode node)
        {
            List<string> platforms = node.GetPlatforms();
            var action = new AddWaveFolderAction(new ActionParams(wavebrowser, node, null, null, null, actionLog, new DirectoryInfo(file).Name, platforms, null, null, null));
            if (action.Action())
            {
                actions.Add(action);
            }
        }

        /// <summary>
        /// Writes one channel of an interleaved two-channel 16-bit wave as a mono file at filePath,
        /// carrying over the given markers. If anything throws, it shows an info message and
        /// returns false.
        /// </summary>
        private static bool CreateWaveFilePerChannel(bwWaveFile waveFile, int channelIndex, string filePath, bwMarkerList markers)
        {
            try
            {
                var newWaveFile = new bwWaveFile();

                foreach (var chunk in waveFile.Chunks)
                {
                    var bwChunk = chunk as bwFormatChunk;
                    var bwData = chunk as bwDataChunk;

                    if (bwChunk != null)
                    {
                        // Keeps the same format with one channel, halving bytes per second and
                        // block alignment. For 44100 Hz stereo 16-bit, 176400 bytes/s and block
                        // align 4 become 88200 and 2.
                        var newFormat = new bwFormatChunk(bwChunk.CompressionCode, 1, bwChunk.SampleRate, bwChunk.AverageBytesPerSecond / 2, (ushort)(bwChunk.BlockAlign / 2), bwChunk.SignificantBitsPerSample, bwChunk.ExtraFormatBytes);
                        newWaveFile.AddChunk(newFormat);
                        newWaveFile.Format = newFormat;
                    }
                    else if (bwData != null)
                    {
                        byte[] dstData = new byte[(UInt32)(0.5 * bwData.RawData.Length)];

                        int j = 0;
                        // Each 4-byte frame holds the left sample in bytes 0-1 and the right in
                        // bytes 2-3. Starting at channelIndex*2 and stepping by 4 copies one
                        // 16-bit sample per frame, so channel 1 reads bytes 2, 3, 6, 7 and so on
                        // into a buffer half the source size.
                        for (int i = channelIndex * 2; i < bwData.RawData.Length; i += 4)
                        {
                            dstData[j] = bwData.RawData[i];
                            dstData[j + 1] = bwData.RawData[i + 1];
                            j += 2;
                        }

                        bwDataChunk newData = new bwDataChunk(dstData, bwData.NumSamples);
                        newWaveFile.Data = newData;
                    }
                    else
                    {
                        // Chunks other than format and data are copied over unchanged.
                        newWaveFile.AddChunk(chunk);
                    }
                }

                newWaveFile.FileName = filePath;
                newWaveFile.Markers = markers;
                newWaveFile.Save();
                return true;
            }
            catch (Exception)
            {
                ErrorManager.HandleInfo("Invalid wave file - only 16bit waves are supported", false);
                return false;
            }
        }

        /// <summary>
        /// Deletes each file that still exists after clearing its read-only flag. tryAgain is set
        /// true at the start of each pass and stays true only if the pass completes. Any exception
        /// resets it and waits 20 ms before the whole list is retried, with no limit on attempts;
        /// files already deleted are skipped.
        /// </summary>
        private static void DeleteFiles(string[] files)
        {
            bool tryAgain = false;

            while (!tryAgain)
            {
                tryAgain = true;
                try
                {
                    foreach (var file in files)
                    {
                        if (File.Exists(file))
                        {
                            var fileInfo = new FileInfo(file);
                            fileInfo.IsReadOnly = false;
                            File.Delete(file);
                        }
                    }
                }
                catch
                {
                    tryAgain = false;
                    Thread.Sleep(20);
                }
            }
        }

        private static string GetTempRaveDrivePath(string rootDir, string file)
        {
            // Mirrors the path below rootDir inside a Rave.Drive folder in the user's temp
            // directory. An existing file there is avoided through RenameFileIfExists, and the
            // target directory is created when missing.
            var filePath = Path.Combine(Path.GetTempPath() + @"\Rave.Drive\", file.Remove(0, rootDir.Length));

            if (String.IsNullOrEmpty(filePath))
            {
                throw new Exception(string.Format("Temp folder seems to be corrupt. Please clear. Restarting your computer may fix the problem."));
            }

            filePath = RenameFileIfExists(filePath);

            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            return filePath;
        }

        /// <summary>
        /// Imports the temp wave into bankNode. It rejects anything but 16-bit, produces one file
        /// per channel, then adds a wave node for each new name or changes the existing node of
        /// that name, appending successful actions to userActions.
        /// </summary>
        private static void HandleWaveFile(EditorTreeNode bankNode, string file, ctrlWaveBrowser wavebrowser, ArrayList userActions, IActionLog actionLog)
        {
            var waveFile = new bwWaveFile(file, false);
            uint channel = waveFile.Format.NumChannels;
            var channelWaveNames = new string[channel];

            if (waveFile.Format.SignificantBitsPerSample != 16)
            {
                throw new Exception(string.Format("The file you are trying to import has a bit rate of {0}. Only 16 bit wav file are supported.", waveFile.Format.SignificantBitsPerSample));
            }

            var channelWavePaths = new string[channel];

            // The node name is the upper-cased file name with spaces replaced by underscores, so
            // "my take.wav" becomes "MY_TAKE.WAV".
            var fileName = file.ToUpper().Substring(file.LastIndexOf("\\") + 1).Replace(" ", "_");

            if (channel == 1)
            {
                channelWaveNames[0] = fileName;
                channelWavePaths[0] = file;
            }
            else
            {
                var markers = waveFile.Markers;

                // Only one or two channels pass this loop, because ms_channelExtension has two
                // entries. A third index throws, which HandleDriveFile reports as a processing
                // failure. Names drop their last four characters and add the suffix, e.g.
                // "MY_TAKE_LEFT.WAV", written next to the temp file.
                for (int i = 0; i < channel; i++)
                {
                    channelWaveNames[i] = fileName.Substring(0, fileName.Length - 4) + ms_channelExtension[i] + ".WAV";

                    channelWavePaths[i] = Path.Combine(Path.GetDirectoryName(file), channelWaveNames[i]);

                    // If any channel fails to write, the import stops without adding wave actions
                    // for any channel.
                    if (!CreateWaveFilePerChannel(waveFile, i, channelWavePaths[i], markers))
                        return;
                }
            }

            var existingWaveNodes = new WaveNode[channel];

            // Matches only direct children whose exact type is WaveNode, comparing upper-cased
            // names. If several match, the last one is kept.
            for (int j = 0; j < channelWaveNames.Length; j++)
            {
                for (int i = 0; i < bankNode.Nodes.Count; i++)
                {
                    if (bankNode.Nodes[i].GetType() == typeof(WaveNode))
                    {
                        if (((WaveNode)bankNode.Nodes[i]).GetObjectName().ToUpper() == channelWaveNames[j])
                        {
                            existingWaveNodes[j] = (WaveNode)bankNode.Nodes[i];
                        }
                    }
                }
            }

            for (int i = 0; i < existingWaveNodes.Length; i++)
            {
                var platforms = bankNode.GetPlatforms();

                // A bank without platforms gets no wave actions.
                if (platforms.Count <= 0)
                    continue;

                // New names are added with the bank's platforms, while existing nodes are changed
                // and keep their own platforms.
                if (existingWaveNodes[i] == null)
                {
                    var action = new AddWaveAction(new ActionParams(wavebrowser, bankNode, null, channelWavePaths[i], null, actionLog, null, platforms, null, null, null));
                    if (action.Action())
                    {
                        userActions.Add(action);
                    }
                }
                else
                {
                    var action = new ChangeWaveAction(new ActionParams(wavebrowser, bankNode, existingWaveNodes[i], channelWavePaths[i], null, actionLog, null, existingWaveNodes[i].GetPlatforms(), null, null, null));
                    if (action.Action())
                    {
                        userActions.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the folder nodes needed to reach bankPath. The first loop walks up from the
        /// deepest segment, dropping one at a time, to find the deepest existing folder; j ends as
        /// the index of the first missing segment, or 1 if none is found. The second loop adds
        /// folders from split[j], stepping into each new node, until node's FullPath equals
        /// bankPath or an empty segment appears. For PACK, A, B, C with only PACK\\A existing, j
        /// becomes 2 and folders B then C are added.
        /// </summary>
        private static EditorTreeNode ProcessFoldersInPath(ctrlWaveBrowser wavebrowser, IActionLog actionLog, ArrayList actions, string bankPath, string[] split, EditorTreeNode node)
        {
            var completedPath = bankPath;

            var j = 1;
            for (var i = split.Length - 1; i > 1; i--)
            {
                var currentFolderPath = completedPath.TrimEnd('\\').TrimEnd(split[i].ToCharArray()).TrimEnd('\\');
                completedPath = currentFolderPath;

                if (GetNodeFromPath(node, currentFolderPath) != null)
                {
                    node = (EditorTreeNode)GetNodeFromPath(node, currentFolderPath);
                }

                if (((TreeNode)node).FullPath.Equals(currentFolderPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    j = i;
                    break;
                }
            }

            var wasVisited = j;
            // Rebuilds the path of the existing folder from the first j segments, e.g. "PACK\\A"
            // for j = 2.
            completedPath = string.Join("\\", split, 0, wasVisited);
            for (var i = wasVisited; i < split.Length; i++)
            {
                if (string.IsNullOrEmpty(split[i]))
                {
                    break;
                }

                completedPath = completedPath + '\\' + split[i];
                var platform = node.GetPlatforms();

                var action = new AddWaveFolderAction(new ActionParams(wavebrowser, node, null, null, null, actionLog, split[i], platform, null, null, null));
                if (action.Action())
                {
                    actions.Add(action);
                }

                // node advances only when the newly added folder is found. Otherwise the next
                // folder is added under the same node.
                if (GetNodeFromPath(node, completedPath) != null)
                {
                    node = (EditorTreeNode)GetNodeFromPath(node, completedPath);
                }

                if (((TreeNode)node).FullPath.Equals(bankPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    break;
                }
            }
            return node;
        }
    }
}

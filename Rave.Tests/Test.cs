/*
 * Runs a scripted editor test on a background thread. Run stores the wave browser, action log,
 * sound browsers and properties editor in static fields, then starts RunTests, which calls the
 * test methods in order and finally sets a finished flag. Test1 repeatedly selects a sound in each
 * sound browser and steps through the property editor tabs. Test2 builds a folder, a bank and
 * eight waves in the wave browser through logged actions, checks how edits behave before and after
 * a commit, then deletes the folder and commits. Callers poll IsAlive and IsFinished, which only
 * mean something after Run.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using Rave.Core;
using Rave.Core.Utilities;

using WaveBrowserNodes = Rave.Core.WaveBrowser.Nodes;
using SoundBrowserNodes = Rave.Core.SoundBrowser.Nodes;

namespace Rave.Tests
{
    public static class Test
    {
        /// <summary>
        /// The fields are assigned before the thread starts, so RunTests sees them. As a background
        /// thread it does not keep the process alive on exit.
        /// </summary>
        public static void Run(IWaveBrowser waveBrowser, IActionLog actionlog, Dictionary<string, ISoundBrowser> objectBrowsers,  IPropertiesEditor propertiesEditor)
        {
            sm_WaveBrowser = waveBrowser;
            sm_ActionLog = actionlog;
            sm_Browsers = objectBrowsers;
            sm_PropEditor = propertiesEditor;
            sm_TestThread = new Thread(new ThreadStart(RunTests));
            sm_TestThread.IsBackground = true;
            sm_TestThread.Start();
        }

        /// <summary>
        /// Returns false before Run has been called and once the test thread has ended.
        /// </summary>
        public static bool IsAlive()
        {
            if (sm_TestThread == null || !sm_TestThread.IsAlive)
                return false;

            return true;
        }

        /// <summary>
        /// Becomes true only after all four tests have returned, so it stays false if RunTests does
        /// not complete.
        /// </summary>
        public static bool IsFinished()
        {
            return bIsFinished;
        }

        #region Private Methods

        private static void RunTests()
        {
            Test1();
            Test2();
            Test3();
            Test4();
            bIsFinished = true;
        }

        /// <summary>
        /// Show a sound in each sound browser and cycle through the property editor tabs
        /// </summary>
        private static void Test1()
        {
            // Twenty passes over every sound browser.
            for (int i = 0; i < 20; i++)
            {
                #region Sound Browser

                // Loop through all of the sound browsers
                foreach (KeyValuePair<string, ISoundBrowser> pair in sm_Browsers)
                {
                    TreeView tree = pair.Value.GetTreeView();
                    // The first root node is read without a check, so each browser's tree needs at
                    // least one root node.
                    SoundBrowserNodes.SoundNode node = ShowHierarchy(tree.Nodes[0]);
                    pair.Value.ShowHierarchy(node);

                    // The tab count is read again on every step. The 200 ms pause gives the editor
                    // time between tab switches.
                    for (int j = 0; j < sm_PropEditor.GetNumberofTabs(); ++j)
                    {
                        sm_PropEditor.SetTab(j);
                        Thread.Sleep(200);
                    }
                }
                #endregion

               
            }
        }

        private static void Test2()
        {
            List<string> platforms = new List<string>();
            platforms.Add("PS3");
            platforms.Add("XENON");
            platforms.Add("PC");

            // The action is added to the log only when Action() reports success. The same platform
            // list is passed to every action in this test.
            IUserAction action = sm_WaveBrowser.CreateAction(ActionType.NewFolder, new ActionParams(sm_WaveBrowser, null, null, null, sm_WaveBrowser.GetEditorTreeView().GetTreeView(), sm_ActionLog, "RAVE_TEST", platforms, null, null, null));
            if (action.Action())
                sm_ActionLog.AddAction(action);

            // FindNode looks only at the direct children of the collection it is given, so the
            // folder must be a top-level node.
            WaveBrowserNodes.EditorTreeNode rave_test = FindNode("RAVE_TEST", sm_WaveBrowser.GetEditorTreeView().GetTreeView().Nodes);
            if (rave_test != null)
            {
                action = sm_WaveBrowser.CreateAction(ActionType.NewBank, new ActionParams(sm_WaveBrowser, rave_test, null, null, sm_WaveBrowser.GetEditorTreeView().GetTreeView(), sm_ActionLog, "RAVE_TEST_BANK", platforms, null, null, null));
                if (action.Action())
                    sm_ActionLog.AddAction(action);
            }

            // The bank can only be found inside the folder, so it stays null when the folder was
            // not found.
            WaveBrowserNodes.EditorTreeNode rave_test_bank = rave_test != null ? FindNode("RAVE_TEST_BANK", rave_test.Nodes) : null;

            string filepath;
            string filename;

            // With i running from 1 to 8 this gives TEST1.WAV to TEST8.WAV. The filename is the
            // text after the last backslash, for example "C:\audio\TEST3.WAV" gives "TEST3.WAV".
            // With no backslash, LastIndexOf returns -1 and the whole path is kept.
            for (int i = 1; i < 9; i++)
            {
                filepath = AssetManager.GetAssetManager().GetLocalPath("/audio/test/TEST" + i + ".WAV");
                filename = filepath.Substring(filepath.LastIndexOf(@"\") + 1);

                if (rave_test_bank != null)
                {
                    action = sm_WaveBrowser.CreateAction(ActionType.NewWave, new ActionParams(
                        sm_WaveBrowser, rave_test_bank, null, filepath, sm_WaveBrowser.GetEditorTreeView().GetTreeView(), sm_ActionLog, filename, platforms, null, null, null));
                    if (action.Action())
                    {
                        sm_ActionLog.AddAction(action);
                    }
                }
            }

            WaveBrowserNodes.EditorTreeNode wave = null;
            for (int i = 1; i < 9; i++)
            {
                filepath = AssetManager.GetAssetManager().GetLocalPath("/audio/test/TEST" + i + ".WAV");
                filename = filepath.Substring(filepath.LastIndexOf(@"\") + 1);

                if (rave_test_bank != null)
                {
                    wave = FindNode(filename, rave_test_bank.Nodes);
                    action = sm_WaveBrowser.CreateAction(ActionType.EditWave, new ActionParams(sm_WaveBrowser, rave_test_bank, wave, filepath, sm_WaveBrowser.GetEditorTreeView().GetTreeView(), sm_ActionLog, filename, platforms, null, null, null));
                    // Before the commit, an edit of a wave that was just added is expected to be
                    // refused. A success is reported as an error and is not logged.
                    if (action.Action())
                    {
                        ErrorManager.HandleError("Edit Wave allowed after Add Wave", false);
                    }
                }
            }

            if (!sm_WaveBrowser.CommitChanges(false))
                ErrorManager.HandleError("Commit Failed", false);

            wave = null;
            for (int i = 1; i < 9; i++)
            {
                filepath = AssetManager.GetAssetManager().GetLocalPath("/audio/test/TEST" + i + ".WAV");
                filename = filepath.Substring(filepath.LastIndexOf(@"\") + 1);

                if (rave_test_bank != null)
                {
                    wave = FindNode(filename, rave_test_bank.Nodes);
                    // After the commit, the same edit is expected to succeed, and it is logged.
                    action = sm_WaveBrowser.CreateAction(ActionType.EditWave, new ActionParams(sm_WaveBrowser, rave_test_bank, wave, filepath, sm_WaveBrowser.GetEditorTreeView().GetTreeView(), sm_ActionLog, filename, platforms, null, null, null));
                    if (action.Action())
                    {
                        sm_ActionLog.AddAction(action);
                    }
                }
            }

            if (!sm_WaveBrowser.CommitChanges(false))
                ErrorManager.HandleError("Commit Failed", false);

            // The folder is found again by name among the current top-level nodes. If it is
            // absent, null is passed to DeleteNode.
            rave_test = FindNode("RAVE_TEST", sm_WaveBrowser.GetEditorTreeView().GetTreeView().Nodes);
            sm_WaveBrowser.GetEditorTreeView().DeleteNode(rave_test);

            if (!sm_WaveBrowser.CommitChanges(false))
                ErrorManager.HandleError("Commit Failed", false);
        }
        /// <summary>
        /// Returns the first node whose object name matches, or null. The foreach casts every node
        /// to EditorTreeNode, so a node of any other type throws InvalidCastException.
        /// </summary>
        private static WaveBrowserNodes.EditorTreeNode FindNode(string name, TreeNodeCollection nodes)
        {
            foreach (WaveBrowserNodes.EditorTreeNode node in nodes)
            {
                if (node.GetObjectName() == name)
                    return node;
            }

            return null;
        }
        private static void Test3()
        {
            return;
        }
        private static void Test4()
        {
            return;
        }

        /// <summary>
        /// Matches only the exact SoundNode type, not subclasses. The loop returns from its first
        /// iteration, so only the chain of first children is followed, for example root, then first
        /// child, then its first child. A leaf that is not a SoundNode yields null even if a
        /// sibling is one.
        /// </summary>
        private static SoundBrowserNodes.SoundNode ShowHierarchy(TreeNode node)
        {
            if (node.GetType() == typeof(SoundBrowserNodes.SoundNode))
                return node as SoundBrowserNodes.SoundNode;

            foreach (TreeNode child in node.Nodes)
            {
                return ShowHierarchy(child);
            }

            return null;
        }

        #endregion

        #region Private Static Members

        /// <summary>
        /// Stays null until Run is called, which IsAlive checks for.
        /// </summary>
        private static Thread sm_TestThread = null;
        private static IWaveBrowser sm_WaveBrowser;
        private static Dictionary<string, ISoundBrowser> sm_Browsers;
        private static IPropertiesEditor sm_PropEditor;
        private static IActionLog sm_ActionLog;
        /// <summary>
        /// Set only by RunTests, after the last test.
        /// </summary>
        private static bool bIsFinished = false;

        #endregion
    }
}

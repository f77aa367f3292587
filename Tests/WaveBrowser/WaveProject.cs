using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Rave.Instance;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Rave.WaveBrowser.WaveBrowser;
using Tests.Core;
using Tests.Panes;
using Wavelib;

namespace Tests.WaveBrowser
{
    /// <summary>
    /// The sample depot (stubs/SampleDepot) with the sample project over it, opened in the wave
    /// browser pane as the main window opens it.
    /// </summary>
    public sealed class WaveProject : IDisposable
    {
        public readonly CoreProject Core = new CoreProject();

        public WaveProject()
        {
            Core.AddSampleDepot();
        }

        public ctrlWaveBrowser Browser { get; private set; }

        public IActionLog Log
        {
            get { return Browser.GetActionLog(); }
        }

        public string Temp
        {
            get { return Path.Combine(Core.Depot, "..", "temp"); }
        }

        /// <summary>
        /// Sets an editor setting of RaveSettings.xml (before Open).
        /// </summary>
        public void Setting(string name, string value)
        {
            string path = Path.Combine(Core.Depot, "audio", "RaveSettings.xml");
            XDocument settings = XDocument.Load(path);
            settings.Root.SetElementValue(name, value);
            settings.Save(path);
        }

        public void Open()
        {
            Core.Open();
            EditorTreeNode.AllowAutoLock = true;
            Browser = new ctrlWaveBrowser();
            Browser.CreatePendingWaveLists();
            Browser.Init();
            Browser.LoadWaveLists(true);
        }

        /// <summary>
        /// A 16-bit mono wave of the samples at 22050 Hz.
        /// </summary>
        public string MakeWave(string path, int samples)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            float[] tone = Enumerable.Range(0, samples).Select(i => (float)(0.3 * Math.Sin(i * 0.1))).ToArray();
            bwWaveFile wave = bwWaveFile.Create16BitFromChannelData(new[] { tone }, 22050, -1, -1, new bwMarkerList());
            wave.FileName = path;
            wave.Save();
            return path;
        }

        /// <summary>
        /// The node of the type at the tree path ("PACK\BANK\WAVE.WAV").
        /// </summary>
        public T Node<T>(string treePath) where T : EditorTreeNode
        {
            return Ui.All(Browser.GetEditorTreeView().GetNodes()).OfType<T>().Single(node => node.GetTreePath() == treePath);
        }

        /// <summary>
        /// Creates and runs an action, and logs it.
        /// </summary>
        public IUserAction Do(ActionType type, EditorTreeNode parent, EditorTreeNode node = null, string source = null,
                              string name = null, Dictionary<string, string> value = null)
        {
            var parameters = new ActionParams(Browser, parent, node, source, Browser.GetEditorTreeView().GetTreeView(), Log, name,
                                              new List<string> { "PC" }, value, null, null);
            IUserAction action = Browser.CreateAction(type, parameters);
            if (!action.Action())
            {
                throw new InvalidOperationException("action failed: " + type);
            }
            Log.AddAction(action);
            return action;
        }

        /// <summary>
        /// The platform's pending waves of the pack, as saved in the workspace.
        /// </summary>
        public XDocument Pending(string pack)
        {
            return XDocument.Load(Path.Combine(RaveInstance.AssetManager.GetLocalPath("//depot/audio/build/PC/PendingWaves"), pack + ".XML"));
        }

        public void Dispose()
        {
            if (Browser != null)
            {
                Browser.Dispose();
            }
            Core.Dispose();
        }
    }
}

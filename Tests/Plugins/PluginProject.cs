using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Plugins.Infrastructure.Interfaces;
using Tests.WaveBrowser;

namespace Tests.Plugins
{
    /// <summary>
    /// The sample depot and project opened in the wave browser as the editor opens them
    /// (Tests.WaveBrowser.WaveProject), the workspace being the project's depot root; with the
    /// files a test writes into the depot before Open.
    /// </summary>
    public sealed class PluginProject : IDisposable
    {
        public readonly WaveProject Waves = new WaveProject();

        private readonly List<string> m_tools = new List<string>();

        public string Depot
        {
            get { return Waves.Core.Depot; }
        }

        public string Workspace
        {
            get { return Waves.Core.Workspace; }
        }

        public string Write(string path, string text)
        {
            return Waves.Core.Write(path, text);
        }

        public void Open()
        {
            Waves.Open();
        }

        /// <summary>
        /// A shell script the plug-ins run as their external command.
        /// </summary>
        public string Tool(string name, string script)
        {
            string path = Path.Combine(Waves.Temp, name);
            Directory.CreateDirectory(Waves.Temp);
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            m_tools.Add(name);
            return path;
        }

        /// <summary>
        /// A plug-in initialised with a node of these settings ({DepotRoot}: the workspace).
        /// </summary>
        public T Plugin<T>(string settings) where T : IRAVEPlugin, new()
        {
            var node = new XmlDocument();
            node.LoadXml("<Plugin>" + settings.Replace("{DepotRoot}", Workspace) + "</Plugin>");
            var plugin = new T();
            if (!plugin.Init(node.DocumentElement))
            {
                throw new InvalidOperationException(typeof(T).Name + " refused its settings");
            }
            return plugin;
        }

        /// <summary>
        /// The text of the open report window of this title, which is closed.
        /// </summary>
        public static string Report(string title)
        {
            Application.DoEvents();
            Form report = Application.OpenForms.Cast<Form>().Single(form => form.Text == title);
            string text = report.Controls.OfType<TextBox>().Single().Text;
            report.Close();
            return text;
        }

        public void Dispose()
        {
            Waves.Dispose();
            // the log of each run of a tool (rageExecuteCommand)
            foreach (string log in m_tools.SelectMany(tool => Directory.GetFiles(Path.GetTempPath(), tool + "_*.log")))
            {
                File.Delete(log);
            }
        }
    }
}

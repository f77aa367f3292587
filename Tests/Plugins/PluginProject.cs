using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using rage;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Tests.WaveBrowser;
using Xunit;

namespace Tests.Plugins
{
    /// <summary>
    /// The plug-ins take the asset manager the factory made last, which other tests replace:
    /// these tests run alone.
    /// </summary>
    [CollectionDefinition("Plugins", DisableParallelization = true)]
    public class PluginsCollection
    {
    }

    /// <summary>
    /// The sample depot and project opened in the wave browser as the editor opens them
    /// (Tests.WaveBrowser.WaveProject), the workspace being the project's depot root; with the
    /// files a test writes into the depot before Open.
    /// </summary>
    public sealed class PluginProject : IDisposable
    {
        public readonly WaveProject Waves = new WaveProject();

        public string Depot
        {
            get { return Waves.Core.Depot; }
        }

        public string Workspace
        {
            get { return Waves.Core.Workspace; }
        }

        /// <summary>
        /// Writes a file into the depot (a path below the depot root).
        /// </summary>
        public string Write(string path, string text)
        {
            string full = Path.Combine(Depot, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        public void Open()
        {
            Waves.Open();
            var projects = new XmlDocument();
            projects.LoadXml("<Projects><Project name='Sample'><DepotRoot>" + Workspace + "</DepotRoot><ProjectSettings>//depot/audio/ProjectSettings.xml</ProjectSettings></Project></Projects>");
            Configuration.Load(new audProjectEntry(projects.DocumentElement.FirstChild));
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

        /// <summary>
        /// Clicks the first of these buttons on each modal dialog that opens, until the timer is
        /// disposed.
        /// </summary>
        public static Timer Answer(params string[] buttons)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal);
                Button answer = dialog == null ? null : Controls(dialog).OfType<Button>()
                    .Where(button => buttons.Contains(button.Text.Replace("&", string.Empty))).OrderBy(button => Array.IndexOf(buttons, button.Text.Replace("&", string.Empty))).FirstOrDefault();
                if (answer != null)
                {
                    answer.PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(Controls(control)));
        }

        public void Dispose()
        {
            Waves.Dispose();
        }
    }
}

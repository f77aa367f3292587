using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using rage;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Tests.Core;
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
    /// The sample depot and project (stubs/SampleDepot, stubs/SampleProject) opened the way the
    /// editor opens them (Tests.Core.CoreProject), the workspace being the project's depot root;
    /// with the files a test writes into the depot before Open.
    /// </summary>
    public sealed class PluginProject : IDisposable
    {
        private readonly CoreProject m_project = new CoreProject();

        public PluginProject()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Rave.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            string sampleDepot = Path.Combine(root, "stubs", "SampleDepot", "depot");
            foreach (string file in Directory.GetFiles(sampleDepot, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Depot, file.Substring(sampleDepot.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public string Depot
        {
            get { return m_project.Depot; }
        }

        public string Workspace
        {
            get { return m_project.Workspace; }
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
            m_project.Open();
            var projects = new XmlDocument();
            projects.LoadXml("<Projects><Project name='Sample'><DepotRoot>" + Workspace + "</DepotRoot><ProjectSettings>//depot/audio/ProjectSettings.xml</ProjectSettings></Project></Projects>");
            Configuration.Load(new audProjectEntry(projects.DocumentElement.FirstChild));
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
        /// Clicks the button of this text on each modal dialog that opens until the timer is
        /// disposed.
        /// </summary>
        public static Timer Answer(string button)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal);
                Button answer = dialog == null ? null : dialog.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
                if (answer != null)
                {
                    answer.PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        public void Dispose()
        {
            m_project.Dispose();
        }
    }
}

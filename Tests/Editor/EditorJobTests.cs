using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using rage;
using Rave;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects.Templates;
using Rave.Types.Waves;
using Rave.Utils;
using Rave.Utils.Reports;
using Tests.Core;
using Tests.Panes;
using Xunit;

namespace Tests.Editor
{
    [Collection("Core")]
    public class EditorJobTests
    {
        /// <summary>
        /// Job 3: the project picked from the project list is remembered first; its settings,
        /// type definitions and banks (the depot's, got into the workspace) and the plug-ins of
        /// its plug-in list fill RaveInstance, and the remote control listens for the game.
        /// </summary>
        [Fact]
        public void TheStartOpensTheProjectPickedFromTheList()
        {
            string root = Path.Combine(Path.GetTempPath(), "editor-tests-" + Guid.NewGuid().ToString("N"));
            string sample = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(sample, "Rave.slnx")))
            {
                sample = Path.GetDirectoryName(sample);
            }
            CoreProject.Copy(Path.Combine(sample, "stubs", "SampleDepot", "depot"), Path.Combine(root, "depot"));
            CoreProject.Copy(Path.Combine(sample, "stubs", "SampleProject", "audio"), Path.Combine(root, "depot", "audio"));
            string listPath = Path.Combine(root, "Projects.xml");
            File.WriteAllText(listPath, "<Projects><Project name='Other' /><Project name='Sample'><AssetServer>" + Path.Combine(root, "depot") +
                                        "</AssetServer><AssetProject>audio</AssetProject><UserName>tester</UserName><DepotRoot>" + Path.Combine(root, "ws") +
                                        "</DepotRoot><ProjectSettings>//depot/audio/ProjectSettings.xml</ProjectSettings></Project></Projects>");
            RaveInstance.ObjectLookupTables.Clear();
            RaveInstance.AllBankManagers.Clear();
            RaveInstance.AllTypeDefinitions.Clear();
            Template.TemplateLookupTables.Clear();
            WaveManager.WaveRefs.Clear();
            Rave.RemoteControl.RemoteControl remoteControl = null;
            try
            {
                var projects = new audProjectList(listPath);
                EditorStart.RememberProject(projects, projects.Projects[1]);
                audProjectEntry project = new audProjectList(listPath).Projects[0];
                Assert.Equal("Sample", project.Name);

                EditorStart.LoadConfiguration(project);
                Assert.Equal(Path.Combine(root, "ws", "audio", "Objects") + Path.DirectorySeparatorChar, Configuration.ObjectXmlPath);
                EditorStart.LoadTypeDefinitions();
                EditorStart.LoadBanks();
                Assert.NotNull(RaveInstance.AllTypeDefinitions["SOUNDS"].FindTypeDefinition("SoundSet"));
                Assert.Equal(new[] { "CATEGORIES", "SOUNDS", "SOUNDS_TEMPLATE" }, RaveInstance.AllBankManagers.Keys.OrderBy(key => key));
                var sounds = RaveInstance.ObjectLookupTables[new ObjectLookupId("SOUNDS", "BASE")];
                Assert.Equal(new[] { "SHOT", "RELOAD" }, sounds["SHOT_AND_RELOAD"].References.Select(r => r.ObjectInstance.Name));

                EditorStart.LoadPlugins();
                Assert.Contains("Waves.Pending Waves", RaveInstance.PluginManager.ReportPlugins.Select(plugin => plugin.GetName()));

                WaitForFreePort();
                remoteControl = EditorStart.StartRemoteControl();
                Assert.Same(remoteControl, RaveInstance.RemoteControl);
                var game = new TcpClient();
                for (int attempt = 0; !game.Connected; attempt++)
                {
                    try
                    {
                        game.Connect("127.0.0.1", 48000);
                    }
                    catch (SocketException)
                    {
                        Assert.True(attempt < 50);
                        Thread.Sleep(100);
                    }
                }
                game.GetStream().Write(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 }, 0, 8);
                for (int wait = 0; remoteControl.NumClients == 0 && wait < 100; wait++)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(1, remoteControl.NumClients);
                game.Close();
            }
            finally
            {
                RaveInstance.PluginManager = null;
                if (remoteControl != null)
                {
                    remoteControl.Shutdown();
                    WaitForFreePort();
                }
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Job 3: the properties editor puts the object it shows on the object clipboard, the
        /// clipboard editor changes its XML in its bank, and Paste copies the base sound's fields
        /// into another sound, leaving its own.
        /// </summary>
        [Fact]
        public void AnObjectIsCopiedEditedOnTheClipboardAndPasted()
        {
            using (var project = new CoreProject())
            using (var form = new Form())
            {
                project.Open();
                IObjectBank bank = project.Bank("SOUNDS", "WEAPONS");
                Assert.True(bank.Checkout(false));
                var editor = new Rave.PropertiesEditor.PropertiesEditor { Dock = DockStyle.Fill };
                form.Controls.Add(editor);
                form.Show();
                ToolStrip toolStrip = PaneJobTests.Find<ToolStrip>(editor);
                editor.EditObject(bank.FindObjectInstance("SHOT"));
                toolStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Copy").PerformClick();

                var clipboardEditor = new frmClipboardEditor();
                Assert.True(clipboardEditor.Init(TypeUtils.ObjectClipboard));
                clipboardEditor.Show();
                clipboardEditor.Controls.OfType<TextBox>().Single().Text = "<SimpleSound name='SHOT'><Volume>-600</Volume><Category>SFX</Category></SimpleSound>";
                clipboardEditor.Controls.OfType<Button>().Single().PerformClick();
                editor.EditObject(bank.FindObjectInstance("RELOAD"));
                toolStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Paste").PerformClick();

                Assert.Equal("-600", bank.FindObjectInstance("SHOT").Node["Volume"].InnerText);
                Assert.Null(bank.FindObjectInstance("SHOT").Node["WaveRef"]);
                Assert.Equal("-600", bank.FindObjectInstance("RELOAD").Node["Volume"].InnerText);
                Assert.Equal("RELOAD", bank.FindObjectInstance("RELOAD").Node["WaveRef"]["WaveName"].InnerText);
                TypeUtils.ObjectClipboard = null;
            }
        }

        /// <summary>
        /// The sound set report lists each set with its bank and the names it gives its sounds.
        /// </summary>
        [Fact]
        public void TheSoundSetReportListsEachSetsNamesAndSounds()
        {
            using (var project = new CoreProject())
            {
                project.WriteBank("Sounds/SETS.XML", "<Objects><SoundSet name='GUN_SET'><Sounds><Name>fire</Name><Sound>SHOT</Sound></Sounds>" +
                                                     "<Sounds><Name>reload</Name><Sound>RELOAD</Sound></Sounds></SoundSet></Objects>");
                project.Open();
                string path = Path.Combine(project.Workspace, "report.html");

                new SoundSetReport(path, new[] { project.Find("GUN_SET") }).SaveReport();

                string html = File.ReadAllText(path);
                Assert.Contains("<h3>GUN_SET (SETS)</h3>", html);
                Assert.Contains("<tr><td>fire</td><td>SHOT</td></tr>", html);
                Assert.Contains("<tr><td>reload</td><td>RELOAD</td></tr>", html);
            }
        }

        /// <summary>
        /// Layouts are kept in Rave\AvLayouts2.0 of the local application data; the default
        /// layout names the file the main window opens with.
        /// </summary>
        [Fact]
        public void TheDefaultLayoutIsKeptInTheLayoutStore()
        {
            string store = LayoutStore.GetLayoutStorePath();
            Assert.True(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rave", "AvLayouts2.0")));
            string before = LayoutStore.GetDefaultLayout();
            try
            {
                Assert.True(LayoutStore.SaveDefaultLayout(store + @"\Mine.xml"));
                Assert.Equal(store + @"\Mine.xml", LayoutStore.GetDefaultLayout());
            }
            finally
            {
                if (before == null)
                {
                    File.Delete(store + @"\default.txt");
                }
                else
                {
                    LayoutStore.SaveDefaultLayout(before);
                }
            }
        }

        private static void WaitForFreePort()
        {
            for (int attempt = 0; ; attempt++)
            {
                var listener = new TcpListener(IPAddress.Any, 48000);
                try
                {
                    listener.Start();
                    listener.Stop();
                    return;
                }
                catch (SocketException)
                {
                    Assert.True(attempt < 50);
                    Thread.Sleep(100);
                }
            }
        }
    }
}

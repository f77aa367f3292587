/*
 * Runs the editor's start-up steps and some user jobs against the sample project. The start-up
 * steps are: remember the picked project, load its configuration, type definitions, banks and
 * plug-ins, then start the remote control. Each step is followed by asserts on what it left in
 * Configuration or RaveInstance. The jobs are copying and pasting an object through the properties
 * editor and clipboard editor, writing the sound set report, and keeping the default layout.
 * Shared static state (the plug-in manager, the object clipboard, XDG_DATA_HOME) is reset at the
 * end of the test that changes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using rage;
using Rave;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Utils;
using Rave.Utils.Reports;
using Tests.Base;
using Tests.BuildSearchRemote;
using Tests.Core;
using Tests.Panes;
using Xunit;

namespace Tests.Editor
{
    public class EditorJobTests
    {
        /// <summary>
        /// The project picked from the project list is remembered first; its settings,
        /// type definitions and banks (the depot's, got into the workspace) and the plug-ins of
        /// its plug-in list fill RaveInstance, and the remote control listens for the game.
        /// </summary>
        [Fact]
        public void TheStartOpensTheProjectPickedFromTheList()
        {
            using (var project = new CoreProject())
            {
                project.AddSampleDepot();
                // Projects.xml goes beside the depot folder. It lists an unrelated project, Other,
                // first and the sample project's entry second.
                string listPath = Path.Combine(project.Depot, "..", "Projects.xml");
                File.WriteAllText(listPath, "<Projects><Project name='Other' />" + project.Entry + "</Projects>");
                // Clear is called so that the start-up steps below, not project.Open, fill the
                // editor's state.
                CoreProject.Clear();
                try
                {
                    var projects = new audProjectList(listPath);
                    // Remembering entry 1, the sample project, puts it at index 0 when the list is
                    // read again from the file.
                    EditorStart.RememberProject(projects, projects.Projects[1]);
                    audProjectEntry picked = new audProjectList(listPath).Projects[0];
                    Assert.Equal("Sample", picked.Name);

                    EditorStart.LoadConfiguration(picked);
                    // ObjectXmlPath ends with a directory separator: workspace/audio/Objects plus
                    // the separator.
                    Assert.Equal(Path.Combine(project.Workspace, "audio", "Objects") + Path.DirectorySeparatorChar, Configuration.ObjectXmlPath);
                    EditorStart.LoadTypeDefinitions();
                    EditorStart.LoadBanks();
                    Assert.NotNull(RaveInstance.AllTypeDefinitions["SOUNDS"].FindTypeDefinition("SoundSet"));
                    // The keys are sorted before comparing, so the dictionary's own order does not
                    // matter.
                    Assert.Equal(new[] { "CATEGORIES", "SOUNDS", "SOUNDS_TEMPLATE" }, RaveInstance.AllBankManagers.Keys.OrderBy(key => key));

                    EditorStart.LoadPlugins();
                    Assert.Contains("Waves.Pending Waves", RaveInstance.PluginManager.ReportPlugins.Select(plugin => plugin.GetName()));

                    // EditorStart.StartRemoteControl is passed to the Game helper. The remote
                    // control the helper holds must be the very object that RaveInstance keeps.
                    using (var game = new Game(EditorStart.StartRemoteControl))
                    {
                        Assert.Same(game.RemoteControl, RaveInstance.RemoteControl);
                    }
                }
                finally
                {
                    // PluginManager is cleared in finally so the loaded plug-ins do not carry into
                    // later tests, even when an assert fails.
                    RaveInstance.PluginManager = null;
                }
            }
        }

        /// <summary>
        /// The properties editor puts the object it shows on the object clipboard, the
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
                // The bank is checked out so that the clipboard edit and the paste can write into
                // it.
                Assert.True(bank.Checkout(false));
                var editor = new Rave.PropertiesEditor.PropertiesEditor { Dock = DockStyle.Fill };
                form.Controls.Add(editor);
                form.Show();
                ToolStrip toolStrip = Ui.Find<ToolStrip>(editor);
                editor.EditObject(bank.FindObjectInstance("SHOT"));
                // Copy puts SHOT on TypeUtils.ObjectClipboard, which the clipboard editor is then
                // initialised with.
                toolStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Copy").PerformClick();

                var clipboardEditor = new frmClipboardEditor();
                Assert.True(clipboardEditor.Init(TypeUtils.ObjectClipboard));
                clipboardEditor.Show();
                // The new XML has no WaveRef. Clicking the form's only button writes it to SHOT in
                // its bank, as the asserts below show, so SHOT loses its WaveRef.
                clipboardEditor.Controls.OfType<TextBox>().Single().Text = "<SimpleSound name='SHOT'><Volume>-600</Volume><Category>SFX</Category></SimpleSound>";
                clipboardEditor.Controls.OfType<Button>().Single().PerformClick();
                editor.EditObject(bank.FindObjectInstance("RELOAD"));
                // Paste brings Volume -600 into RELOAD, and RELOAD keeps its own WaveRef.
                toolStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Paste").PerformClick();

                Assert.Equal("-600", bank.FindObjectInstance("SHOT").Node["Volume"].InnerText);
                Assert.Null(bank.FindObjectInstance("SHOT").Node["WaveRef"]);
                Assert.Equal("-600", bank.FindObjectInstance("RELOAD").Node["Volume"].InnerText);
                Assert.Equal("RELOAD", bank.FindObjectInstance("RELOAD").Node["WaveRef"]["WaveName"].InnerText);
                // The object clipboard is static, so it is emptied here for later tests.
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
                project.Write("audio/Objects/Sounds/SETS.XML", "<Objects><SoundSet name='GUN_SET'><Sounds><Name>fire</Name><Sound>SHOT</Sound></Sounds>" +
                                                     "<Sounds><Name>reload</Name><Sound>RELOAD</Sound></Sounds></SoundSet></Objects>");
                project.Open();
                string path = Path.Combine(project.Workspace, "report.html");

                // The report covers GUN_SET alone and is written as HTML to path.
                new SoundSetReport(path, new[] { project.Find("GUN_SET") }).SaveReport();

                string html = File.ReadAllText(path);
                // The heading is the set's name with its bank, SETS from SETS.XML, in parentheses.
                // Each Sounds entry becomes a table row of name then sound.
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
            // The old value is kept so that finally can restore it.
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            using (var files = new TestFiles())
            {
                // On Unix platforms, local application data is resolved from XDG_DATA_HOME, so the
                // layout store is made inside the test's own folder.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", files.Dir);
                try
                {
                    string store = LayoutStore.GetLayoutStorePath();
                    Assert.True(Directory.Exists(Path.Combine(files.Dir, "Rave", "AvLayouts2.0")));
                    // No default layout exists before one is saved.
                    Assert.Null(LayoutStore.GetDefaultLayout());
                    // The path is the store joined to the file name with a backslash, and
                    // GetDefaultLayout returns that same string.
                    Assert.True(LayoutStore.SaveDefaultLayout(store + @"\Mine.xml"));
                    Assert.Equal(store + @"\Mine.xml", LayoutStore.GetDefaultLayout());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
                }
            }
        }
    }
}

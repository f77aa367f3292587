using System.Linq;
using Rave.Plugins;
using Rave.Utils;
using Xunit;

namespace Tests.Plugins
{
    public class PluginManagerTests
    {
        /// <summary>
        /// The shipped plug-in list (named by the sample project's settings) loads the
        /// Rave.Plugins assembly, creates each listed plug-in with its node and sorts it into
        /// its lists; the Reaper plug-ins need Reaper where the list names it.
        /// </summary>
        [Fact]
        public void TheShippedListLoadsEachPluginIntoItsLists()
        {
            using (var project = new PluginProject())
            {
                project.Write("tools/REAPER/reaper.exe", string.Empty);
                project.Open();

                var manager = new PluginManager(PluginList.Load(Configuration.PluginList));

                Assert.Equal(new[]
                    {
                        "Waves.Wave Names", "Waves.Pending Waves", "Waves.Wave Slots", "Objects.Collision Categories", "Waves.Cutscene Waves",
                        "Speech.Dialogue Issues", "Speech.Old Lipsync Anims", "Objects.ModularSynth References", "Speech.Ped Placeholder Voices",
                        "Speech.Ped Unused Assets", "Speech.Ped Wiki Diff", "Objects.Wave References"
                    },
                    manager.ReportPlugins.Select(plugin => plugin.GetName()));
                Assert.Equal(new[] { "Create Stereo Wave", "Gesture Export", "Edit in Reaper", "Speech Export" }, manager.WaveBrowserPlugins.Select(plugin => plugin.GetName()));
                Assert.Equal(new[] { "Edit Speech in Reaper" }, manager.SpeechSearchPlugins.Select(plugin => plugin.GetName()));
                Assert.Equal(new[] { "Radio Import", "Scripted Speech Import", "Speech Import" }, manager.WaveImportPlugins.Select(plugin => plugin.GetName()));
                Assert.Equal(new[] { "Object Export" }, manager.ObjectBrowserPlugins.Select(plugin => plugin.GetName()));
                Assert.Equal(new[] { "Category Editor" }, manager.EditorPlugins.Select(plugin => plugin.GetName()));
            }
        }
    }
}

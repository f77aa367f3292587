using System.IO;
using System.Linq;
using System.Threading;
using rage.ToolLib;
using Rave.Search.Model;
using Rave.Search.ViewModel;
using Rave.SearchProvider.Infrastructure.Interfaces;
using Tests.Core;
using Xunit;

namespace Tests.BuildSearchRemote
{
    public class SearchTests
    {
        /// <summary>
        /// The global search over the objects of each type and the built waves, wave folders and
        /// banks: by name, by name hash (an object's full hash, a wave's 29 bits) and by regular
        /// expression, each provider listing what it found.
        /// </summary>
        [Fact]
        public void SearchByNameHashAndRegexOverObjectsAndBuiltWaves()
        {
            using (CoreProject project = BuildManagerTests.OpenDepot())
            {
                File.WriteAllText(Path.Combine(project.Workspace, "audio", "build", "PC", "BuiltWaves", "SFX_SAMPLE_PACK_FILE.XML"),
                    "<Pack name='SFX_SAMPLE'><Bank name='WEAPONS'><WaveFolder name='GUNS'>" +
                    "<Wave name='SHOT.WAV' nameHash='" + (int)new Hash { Value = "SHOT" }.Key + "' /></WaveFolder>" +
                    "<Wave name='RELOAD.WAV' nameHash='2147483649' /></Bank></Pack>");

                Assert.Equal("SOUNDS: SHOT, SHOT_AND_RELOAD | WAVES: SFX_SAMPLE\\WEAPONS\\GUNS\\SHOT.WAV",
                             Search("shot", new SearchArguments { ShouldOnlySearchNames = true }));
                // A hash search looks at the waves whatever a wave provider's element is.
                string shot = "SFX_SAMPLE\\WEAPONS\\GUNS\\SHOT.WAV", reload = "SFX_SAMPLE\\WEAPONS\\RELOAD.WAV";
                Assert.Equal("SOUNDS: SHOT | WAVES: " + shot + " | WAVEFOLDERS: " + shot + " | BANKS: " + shot,
                             Search(new Hash { Value = "SHOT" }.Key.ToString(), new SearchArguments { SearchNameHash = true }));
                Assert.Equal("WAVES: " + reload + " | WAVEFOLDERS: " + reload + " | BANKS: " + reload, Search("0x20000001", new SearchArguments { SearchNameHash = true }));
                Assert.Equal("SOUNDS: RELOAD, SHOT_AND_RELOAD | WAVES: SFX_SAMPLE\\WEAPONS\\RELOAD.WAV | BANKS: SFX_SAMPLE\\WEAPONS",
                             Search("^(RELOAD|.*_AND_|WEAP)", new SearchArguments { ShouldOnlySearchNames = true, RegexMode = true }));
                Assert.Equal("WAVEFOLDERS: SFX_SAMPLE\\WEAPONS\\GUNS", Search("guns", new SearchArguments { ExactNameMatch = true }));
            }
        }

        /// <summary>
        /// The providers that found something, "TYPE: result, result | ...".
        /// </summary>
        private static string Search(string text, SearchArguments arguments)
        {
            var viewModel = new SearchViewModel(new SearchModel(text, arguments));
            // The view model is ready once every provider is: wait for both.
            for (int wait = 0; !(viewModel.IsReady && viewModel.SearchResults.All(provider => provider.IsReady)) && wait < 200; wait++)
            {
                Thread.Sleep(25);
            }
            Assert.True(viewModel.IsReady);
            return string.Join(" | ", viewModel.SearchResults
                                                .Where(provider => provider.SearchResults != null && provider.SearchResults.Count > 0)
                                                .Select(provider => provider.ObjectType.ToUpper() + ": " + string.Join(", ", provider.SearchResults.Select(result => result.Name))));
        }
    }
}

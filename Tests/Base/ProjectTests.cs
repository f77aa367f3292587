/*
 * Checks that audProjectSettings, loaded from a small settings file, starts on PC and switches its
 * build path, byte order, wave-slot path and slot limits when the current platform is set by tag.
 */
using System.Linq;
using rage;
using Xunit;

namespace Tests.Base
{
    public class ProjectTests
    {
        /// <summary>
        /// Both {Platform} and {platform} are filled with the tag; PS3 has the only slot limit.
        /// </summary>
        private const string Settings = @"<ProjectSettings>
  <WaveSlotSettings>//depot/audio/{Platform}/WaveSlotSettings.xml</WaveSlotSettings>
  <Platforms>
    <Platform Name='PC' PlatformTag='PC' BuildOutput='//depot/build/{platform}/' IsBigEndian='false' />
    <Platform Name='PS3' PlatformTag='PS3' BuildOutput='//depot/build/{platform}/' IsBigEndian='true' />
  </Platforms>
  <WaveSlotChecker>
    <Limits Platform='PS3'><Limit Slot='speech' Size='2048' /></Limits>
  </WaveSlotChecker>
</ProjectSettings>";

        /// <summary>
        /// A platform is picked by its tag in any case (an unknown one leaves the current one); the
        /// settings' {platform} paths, byte order and wave-slot limits follow it.
        /// </summary>
        [Fact]
        public void ProjectSettingsFollowTheCurrentPlatform()
        {
            using (var files = new TestFiles())
            {
                var settings = new audProjectSettings(files.Write("ProjectSettings.xml", Settings));
                Assert.Equal("//depot/build/PC/", settings.GetBuildOutputPath());

                // An unknown tag returns false and keeps PC current.
                Assert.False(settings.SetCurrentPlatformByTag("XBOX"));
                Assert.Equal("PC", settings.GetCurrentPlatform().PlatformTag);
                Assert.True(settings.SetCurrentPlatformByTag("ps3"));
                Assert.True(settings.IsBigEndian());
                Assert.Equal("//depot/build/PS3/", settings.GetBuildOutputPath());
                Assert.Equal("//depot/audio/PS3/WaveSlotSettings.xml", settings.GetWaveSlotSettings());
                // Limits are found by lower-case platform key and upper-case slot name, though the
                // file gives 'PS3' and 'speech'.
                Assert.Equal(2048u, settings.WaveSlotCheckerSettings.WaveSlotLimits["ps3"].Single(l => l.Key == "SPEECH").Value);
            }
        }
    }
}

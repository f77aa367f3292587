using System.IO;
using System.Linq;
using rage;
using rage.ToolLib.Encryption;
using Xunit;

namespace Tests.Base
{
    public class ProjectTests
    {
        [Fact]
        public void ProjectListIsCreatedSavedAndLoaded()
        {
            using (var files = new TestFiles())
            {
                string path = Path.Combine(files.Dir, "sub", "Projects.xml");
                var list = new audProjectList(path);
                Assert.Equal("New Project", list.Projects.Single().Name);

                audProjectEntry second = list.CreateProject();
                second.DepotRoot = "//depot/game";
                second.ProjectSettings = "//depot/game/ProjectSettings.xml";
                Assert.Equal("New Project2", second.Name);
                audProjectEntry copy = list.DuplicateProject(second);
                Assert.Equal("New Project3", copy.Name);
                Assert.Equal(string.Empty, copy.DepotRoot);
                list.RemeberProject("NEW PROJECT2");
                list.Save();

                var loaded = new audProjectList(path);
                Assert.Equal(new[] { "New Project2", "New Project", "New Project3" }, loaded.Projects.Select(p => p.Name));
                Assert.Equal("//depot/game", loaded.Projects[0].DepotRoot);
                Assert.Equal("//depot/game/ProjectSettings.xml", loaded.Projects[0].ProjectSettings);
            }
        }

        private const string Settings = @"<ProjectSettings>
  <WaveInputPath>//depot/audio/Waves/</WaveInputPath>
  <WaveSlotSettings>//depot/audio/{Platform}/WaveSlotSettings.xml</WaveSlotSettings>
  <Platforms>
    <Platform Name='PC' PlatformTag='PC' BuildOutput='//depot/build/{platform}/' IsBigEndian='false' />
    <Platform Name='PS3' PlatformTag='PS3' BuildOutput='//depot/build/{platform}/' IsBigEndian='true' EncryptionKey='secret' IsActive='false' />
  </Platforms>
  <WaveSlotChecker SmtpHost='127.0.0.1'>
    <Limits Platform='PS3'><Limit Slot='speech' Size='2048' /></Limits>
  </WaveSlotChecker>
</ProjectSettings>";

        [Fact]
        public void ProjectSettingsFollowTheCurrentPlatform()
        {
            using (var files = new TestFiles())
            {
                var settings = new audProjectSettings(files.Write("ProjectSettings.xml", Settings));
                Assert.Equal("PC", settings.GetCurrentPlatform().PlatformTag);
                Assert.Equal("//depot/build/PC/", settings.GetBuildOutputPath());
                Assert.False(EncrypterFactory.Create(settings.GetCurrentPlatform().EncryptionKey).IsEncrypting);

                Assert.False(settings.SetCurrentPlatformByTag("XBOX"));
                Assert.Equal("PC", settings.GetCurrentPlatform().PlatformTag);
                Assert.True(settings.SetCurrentPlatformByTag("ps3"));
                Assert.True(settings.IsBigEndian());
                Assert.False(settings.GetCurrentPlatform().IsActive);
                Assert.True(settings.GetCurrentPlatform().BuildEnabled);
                Assert.Equal("//depot/build/PS3/", settings.GetBuildOutputPath());
                Assert.Equal("//depot/audio/PS3/WaveSlotSettings.xml", settings.GetWaveSlotSettings());
                Assert.Equal("//depot/audio/Waves/", settings.GetWaveInputPath());
                Assert.Equal(2048u, settings.WaveSlotCheckerSettings.WaveSlotLimits["ps3"].Single(l => l.Key == "SPEECH").Value);
                Assert.True(EncrypterFactory.Create(settings.GetCurrentPlatform().EncryptionKey).IsEncrypting);
            }
        }
    }
}

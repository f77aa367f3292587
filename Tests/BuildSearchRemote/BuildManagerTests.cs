using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Rave.BuildManager.Popups;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Tests.Core;
using Tests.Panes;
using Xunit;

namespace Tests.BuildSearchRemote
{
    public class BuildManagerTests
    {
        /// <summary>
        /// The sample project with the sample depot's pack, its built-wave folder and wave-slot
        /// sizes in the workspace, a limit on the SFX slot, and the wave-slot file an output to
        /// take from the server ("Theirs"). The tools are the built builder and compiler.
        /// </summary>
        internal static CoreProject OpenDepot()
        {
            var project = new CoreProject();
            project.AddSampleDepot();
            string audio = Path.Combine(project.Depot, "audio");
            string buildInfo = Path.Combine(project.Workspace, "audio", "build", "PC") + "/";
            File.WriteAllText(Path.Combine(audio, "ProjectSettings.xml"),
                "<ProjectSettings><WaveInputPath>//depot/audio/Waves/</WaveInputPath><WaveSlotSettings>//depot/audio/WaveSlotSettings.xml</WaveSlotSettings>" +
                "<WaveSlotsXmlPath>" + buildInfo + "WaveSlots.xml</WaveSlotsXmlPath>" +
                "<Platforms><Platform Name='PC' PlatformTag='PC' IsBigEndian='false' BuildOutput='//depot/audio/build/{platform}/' BuildInfo='//depot/audio/build/PC/' EncryptionKey='' /></Platforms>" +
                "<WaveSlotChecker><Limits Platform='PC'><Limit Slot='SFX' Size='1024' /></Limits></WaveSlotChecker>" +
                "<BuildModules><BuildModule><OutputFile File='//depot/audio/build/{platform}/WaveSlots.xml' Checkout='true' Resolve='Theirs' /></BuildModule></BuildModules></ProjectSettings>");
            File.WriteAllText(Path.Combine(audio, "build", "PC", "WaveSlots.xml"), Slots(64));
            string raveSettings = Path.Combine(audio, "RaveSettings.xml");
            File.WriteAllText(raveSettings, File.ReadAllText(raveSettings)
                .Replace("AudioAssetBuilder/bin/", Path.Combine(CoreProject.Root, "AudioAssetBuilder", "bin") + "/")
                .Replace("stubs/MetadataCompilerProgram/", Path.Combine(CoreProject.Root, "stubs", "MetadataCompilerProgram") + "/"));
            project.Open();
            return project;
        }

        private static string Slots(int size)
        {
            return "<WaveSlots><Slot><Name>SFX</Name><Size value='" + size + "' /></Slot></WaveSlots>";
        }

        /// <summary>
        /// A batch build of the sample build set: the builder builds the pack and the compiler
        /// stand-in the sounds, both into changelists that are submitted; the compiler's output
        /// shows in the output window; the wave-slot file, changed on the server while checked
        /// out here, is resolved to the server's, whose size is over the limit.
        /// </summary>
        [Fact]
        public void BatchBuildRunsTheBuilderAndTheCompilerAndResolvesTheOutput()
        {
            using (CoreProject project = OpenDepot())
            {
                string slots = "//depot/audio/build/PC/WaveSlots.xml";
                RaveInstance.AssetManager.CreateChangeList("slots").CheckoutAsset(slots, false);
                IAssetManager other = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, project.Depot, "audio", "other", string.Empty, project.Workspace + "-other");
                other.GetLatest("//depot/...", true);
                IChangeList change = other.CreateChangeList("bigger");
                change.CheckoutAsset(slots, false);
                File.WriteAllText(other.GetLocalPath(slots), Slots(4096));
                Assert.True(change.Submit());

                var messages = new List<string>();
                var buildManager = new Rave.BuildManager.BuildManager((IWaveBrowser)new Answers(typeof(IWaveBrowser)).GetTransparentProxy());
                using (new Dialogs(dialog =>
                {
                    // Mono's message box draws its text: it is in a field of the form.
                    messages.Add(string.Join(" ", dialog.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(field => field.GetValue(dialog) as string)));
                    return Dialogs.Click(dialog, "Yes", "OK");
                }))
                {
                    buildManager.Build(Configuration.BuildSets.Single(), "PC");
                }

                string built = Path.Combine(project.Depot, "audio", "build", "PC");
                Assert.True(File.Exists(Path.Combine(built, "SFX", "SFX_SAMPLE", "WEAPONS.awc")));
                Assert.True(File.Exists(Path.Combine(built, "BuiltWaves", "SFX_SAMPLE_PACK_FILE.XML")));
                Assert.Equal(new[] { "SHOT", "RELOAD", "SHOT_AND_RELOAD" }, File.ReadAllLines(Path.Combine(built, "sounds.dat1.nametable")));
                frmBuildOutput output = Application.OpenForms.OfType<frmBuildOutput>().Single();
                ListBox list = output.Controls[0].Controls.OfType<ListBox>().Single();
                Assert.Contains(list.Items.Cast<object>(), item => item.ToString().StartsWith("Done - 3 objects compiled. 0 error(s)."));
                frmBuildOutput.CloseAllBuildWindows();

                Assert.True(RaveInstance.AssetManager.IsResolved(slots));
                Assert.Contains("4096", File.ReadAllText(RaveInstance.AssetManager.GetLocalPath(slots)));
                Assert.Contains(messages, message => message.Contains("Slot size has been exceeded (Slot: SFX Limit: 1024 Size: 4096)"));
                Assert.Contains(messages, message => message.Contains("Build finished"));
            }
        }

        /// <summary>
        /// Answers any call on an interface: 0 for numbers, another such answerer for interfaces,
        /// nothing else (stands for the wave browser, which can't be shown here).
        /// </summary>
        private class Answers : RealProxy
        {
            public Answers(Type type) : base(type)
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = type == typeof(int) ? (object)0 : type.IsInterface ? new Answers(type).GetTransparentProxy() : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}

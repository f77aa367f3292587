/*
 * Runs the command-line audio asset build. It parses the arguments, connects a Perforce asset
 * manager, and loads project settings for the chosen platform. It then hands each selected pack,
 * in turn, to one XML build executor. All packs share one changelist and one local pipeline
 * processor. It exits with 0 on success and -1 on bad arguments or any unhandled exception.
 */
using System;
using System.Linq;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;
using rage;
using rage.ToolLib.CmdLine;
using NLog;
using Solvitra.Audio.Pipeline;
using Solvitra.AssetManager.Interfaces;

namespace Solvitra.Audio.AudioAssetBuilder
{
    class Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static int Main(string[] args)
        {
            // Any exception that escapes the build is logged and the process exits with -1, so a
            // calling build system sees a failure code.
            AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs eventArgs) =>
                {
                    logger.Error(eventArgs.ExceptionObject.ToString());
                    Environment.Exit(-1);
                };
            
            ProgramConfiguration configuration;
            try
            {
                configuration = new ProgramConfiguration(args);
            }
            catch (CommandLineConfiguration.ParameterException ex)
            {
                // Bad arguments are reported with the usage text and stop the run before any
                // Perforce connection is made.
                logger.Error(ex.Message);
                logger.Info(ex.Usage);
                return -1;
            }

            IAssetManager assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, configuration.AssetServer, configuration.AssetProject, configuration.AssetUsername, configuration.AssetPassword, configuration.DepotRoot);
            // An empty Change creates a new changelist described "Build Manager"; otherwise the
            // given number is looked up as an existing changelist.
            IChangeList changeList = string.IsNullOrEmpty(configuration.Change) ? assetManager.CreateChangeList("Build Manager") : assetManager.GetChangeList(configuration.Change, false);

            audProjectSettings editorProjectSettings = new audProjectSettings(configuration.ProjectSettings);
            // This must happen before GetPacks, which reads the current platform's BuildInfo path.
            editorProjectSettings.SetCurrentPlatformByTag(configuration.Platform);

            IAudioBuildExecutor audioBuildExecutor = new XmlAudioBuildExecutor(editorProjectSettings, assetManager);

            // One processor and cache client are reused for every pack built below.
            IPipelineProcessor pipelineProcessor = new LocalPipelineProcessor(new CacheClient());

            // Packs are built one after another; an exception in one pack skips the rest and ends
            // in the unhandled-exception handler.
            foreach (string pack in GetPacks(configuration.Pack, editorProjectSettings, assetManager))
                audioBuildExecutor.ExecuteAudioBuild(pack, configuration.Platform, changeList, configuration.SyncNumber, pipelineProcessor);

            return 0;
        }

        /// <summary>
        /// The pack asked for or, when none is (as the build manager does for a whole build set),
        /// every pack that has a pending waves file.
        /// </summary>
        private static string[] GetPacks(string pack, audProjectSettings projectSettings, IAssetManager assetManager)
        {
            // An explicit pack is returned as given, without checking for a pending waves file.
            if (!string.IsNullOrEmpty(pack))
                return new[] { pack };
            // For example, a BuildInfo of "Build\PC\" gives "Build\PC\PendingWaves\".
            string pendingWavesDir = System.IO.Path.Combine(projectSettings.GetCurrentPlatform().BuildInfo, @"PendingWaves\");
            // The depot folder is synced before being mapped to a local path, so the listing below
            // reflects the depot.
            assetManager.GetLatest(pendingWavesDir, false);
            pendingWavesDir = assetManager.GetLocalPath(pendingWavesDir);
            // A missing folder yields no packs, so Main builds nothing and still returns 0.
            if (!System.IO.Directory.Exists(pendingWavesDir))
                return new string[0];
            // Each file name minus its extension is a pack name, e.g. "Weapons.XML" becomes
            // "Weapons".
            return System.IO.Directory.GetFiles(pendingWavesDir, "*.XML").Select(System.IO.Path.GetFileNameWithoutExtension).ToArray();
        }
    }
}

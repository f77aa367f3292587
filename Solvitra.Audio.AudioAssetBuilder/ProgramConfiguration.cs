/*
 * Holds the builder's command-line options. The arguments go to the CommandLineConfiguration base,
 * and Program catches that base's ParameterException to print the usage text. Program then reads
 * these values to connect to Perforce, select the platform, and choose the changelist, packs and
 * sync point.
 */
using System.ComponentModel;
using rage.ToolLib.CmdLine;

namespace Solvitra.Audio.AudioAssetBuilder
{
    public class ProgramConfiguration : CommandLineConfiguration
    {
        public ProgramConfiguration(string [] args) : base(args) {}

        private string p4Client;
        [OptionalParameter]
        public string P4Client
        {
            get { return this.p4Client; }
            set { this.p4Client = value; }
        }

        /// <summary>
        /// Passed to the asset manager factory together with project, user name, password and depot
        /// root.
        /// </summary>
        private string assetServer;
        [Description("the connection info for perforce ex. perforce.example:1666")]
        public string AssetServer
        {
            get { return this.assetServer; }
            set { this.assetServer = value; }
        }

        private string assetProject;
        [Description("the perforce project")]
        public string AssetProject
        {
            get { return this.assetProject; }
            set { this.assetProject = value; }
        }

        private string assetUsername;
        [Description("the perforce user name")]
        public string AssetUsername
        {
            get { return this.assetUsername; }
            set { this.assetUsername = value; }
        }

        private string assetPassword;
        /// <summary>
        /// Defaults to an empty string when not given and is passed straight to the Perforce
        /// connection.
        /// </summary>
        [DefaultValue("")]
        [OptionalParameter]
        [Description("the perforce password")]
        public string AssetPassword
        {
            get { return this.assetPassword; }
            set { this.assetPassword = value; }
        }

        private string projectSettings;
        /// <summary>
        /// Loaded into audProjectSettings, which supplies the platform's BuildInfo path used to
        /// find pending waves.
        /// </summary>
        [Description("path to the projectSettings.xml configuration")]
        public string ProjectSettings
        {
            get { return this.projectSettings; }
            set { this.projectSettings = value; }
        }
        
        private string platform;
        /// <summary>
        /// Used both to select the current platform in the project settings and as the platform
        /// argument of every pack build.
        /// </summary>
        [Description("the target platform tag")]
        public string Platform
        {
            get { return this.platform; }
            set { this.platform = value; }
        }

        private string change;
        /// <summary>
        /// When empty, a new changelist is created instead of looking one up.
        /// </summary>
        [OptionalParameter]
        [Description("an optional changelist number to add the build result to")]
        public string Change
        {
            get { return this.change; }
            set { this.change = value; }
        }
        
        private string depotRoot;
        [Description("the depot root")]
        public string DepotRoot
        {
            get { return this.depotRoot; }
            set { this.depotRoot = value; }
        }

        private string pack;
        /// <summary>
        /// When empty, every pack with a pending waves file is built.
        /// </summary>
        [OptionalParameter]
        [Description("the pack to build")]
        public string Pack
        {
            get { return pack; }
            set { pack = value; }
        }

        private string syncNumber;
        /// <summary>
        /// Passed unchanged to each pack build as the changelist to sync to.
        /// </summary>
        [Description("optional changelist to sync the build to")]
        [OptionalParameter]
        public string SyncNumber
        {
            get { return this.syncNumber; }
            set { this.syncNumber = value; }
        }
    }
}

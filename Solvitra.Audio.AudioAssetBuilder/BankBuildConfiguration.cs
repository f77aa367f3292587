/*
 * Holds the settings for one bank: its name, packing, byte order, encryption key, platform, the
 * waves to build and the extra chunk files to include, all copied into the bank package during
 * processing.
 */
using rage.ToolLib;
using Solvitra.Audio.Pipeline;
using System.Collections.Generic;

namespace Solvitra.Audio.AudioAssetBuilder
{
    public class BankBuildConfiguration
    {
        public string BankName { get; set; }
        public string BankPath { get; set; }
        public BankBuilder.PackingTypes PackingType { get; set; }
        public bool IsBigEndian { get; set; }
        public string EncryptionKey { get; set; }
        public string Platform { get; set; }
        public List<WaveBuildConfiguration> WaveBuildConfigurations { get; set; }
        public List<string> GenericChunkFiles { get; set; }

        /// <summary>
        /// Both lists start empty, so a bank with no waves or chunks can be looped over without
        /// null checks.
        /// </summary>
        public BankBuildConfiguration()
        {
            WaveBuildConfigurations = new List<WaveBuildConfiguration>();
            GenericChunkFiles = new List<string>();
        }
    }
}

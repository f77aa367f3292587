/*
 * Holds per-wave build settings, which the processor copies into properties of the wave's package
 * file before encoding, storing numeric values there as doubles.
 */
using Solvitra.Audio.Pipeline;

namespace Solvitra.Audio.AudioAssetBuilder
{
    public class WaveBuildConfiguration
    {
        /// <summary>
        /// A peak level of -2 is used unless set; it is stored on the wave as DesiredPeakThreshold.
        /// </summary>
        private double desiredPeakLevel = -2;

        public double DesiredPeakLevel
        {
            get { return desiredPeakLevel; }
            set { desiredPeakLevel = value; }
        }

        public string FileName { get; set; }
        public int SampleRate { get; set; }
        public int AlignmentSamples { get; set; }
        public WaveEncode.CompressionType CompressionType { get; set; }
        public int CompressionQuality { get; set; }
        public int CompressionBlockSize { get; set; }
        public string IterativeEncoding { get; set; }

        public bool IsStream { get; set; }
        public bool HasLipsync { get; set; }
        public bool PerserveTransient { get; set; }
        public bool NeedsGranularProcessing { get; set; }

        public bool AddSilenceMarkers { get; set; }
        /// <summary>
        /// Null thresholds are left off the wave, and both are ignored unless AddSilenceMarkers is
        /// true.
        /// </summary>
        public double? SilenceVolumeThreshold { get; set; }
        public double? SilenceLengthTreshold { get; set; }
    }
}

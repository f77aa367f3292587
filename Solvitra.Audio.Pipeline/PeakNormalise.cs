/*
 * For each wave object in a package, records integrated loudness and loudness range, measured
 * before any gain change. All samples are then scaled in place so the loudest absolute sample
 * lands at a desired level in dB, and silence markers found during the same scan are optionally
 * added. The desired level comes from a per-file property, then the package property, then -2 dB.
 * The applied gain in dB and the level used are written back as file properties.
 */
using Solvitra.Audio.Data;
using System;
using Wavelib;
namespace Solvitra.Audio.Pipeline
{
    public class PeakNormalise : IPipelineStageProcessor
    {
        private class SilenceMarkerParameters
        {
            public int SileneceThreshold;
            public int SilenceRegionLengthThreshold;
            public SilenceMarkerParameters(double silenceThresholdVolumeDecibels, double silenceRegionLengthThresholdSeconds, uint sampleRate)
            {
                // Example: -64 dB gives (int)(32767 * 10^-3.2) = 20, and 0.15 s at 48000 Hz gives
                // 7200 samples.
                SileneceThreshold = (int)(Int16.MaxValue * Math.Pow(10, silenceThresholdVolumeDecibels / 20.0));
                SilenceRegionLengthThreshold = (int)(sampleRate * silenceRegionLengthThresholdSeconds);
            }
        }

        private const double DEFAULT_THRESHOLD = -2.0;
        private const string TOOL_IDENTIFIER = "peaknormalise-1.0";
        public const string DESIRED_PEAK_THRESHOLD = "DesiredPeakThreshold";
        public const string HEADROOM = "Headroom";
        public const string PEAK_THRESHOLD = "PeakThreshold";
        public const string INTEGRATED_LOUDNESS = "IntegratedLoudness";
        public const string LOUDNESS_RANGE = "LoudnessRange";
        public const string ADD_SILENCE_MARKERS = "AddSilenceMarkers";
        public const string SILENCE_VOLUME_THRESHOLD = "SilenceVolumeThreshold";
        public const string SILENCE_LENGTH_THRESHOLD = "SilenceLengthThreshold";
        public string ToolIdentifier
        {
            get { return TOOL_IDENTIFIER; }
        }

        public Package Process(Package package)
        {
            double desiredPeakThreshold = package.Properties.GetValue(DESIRED_PEAK_THRESHOLD, DEFAULT_THRESHOLD);

            foreach (PackageFile pf in package.Files)
            {
                pf.LoadObject();

                if (!(pf.Object is PackageWaveObject))
                    continue;

                WaveSample waveData = (pf.Object as PackageWaveObject).SampleData;
                // Loudness is measured here, before Normalise changes the samples, so the stored
                // values describe the unscaled audio.
                LoudnessMeter.LoudnessValues values = new LoudnessMeter().GetLoudnessValues(waveData);
                pf.Properties.SetValue(INTEGRATED_LOUDNESS, Math.Round(values.IntegratedLoudness, 3));
                if (values.LoudnessRange != null)
                {
                    pf.Properties.SetValue(LOUDNESS_RANGE, Math.Round((double)values.LoudnessRange, 3));
                }

                double useThreshold = pf.Properties.GetValue(DESIRED_PEAK_THRESHOLD, desiredPeakThreshold);
                SilenceMarkerParameters silenceMarkerParameters = null;
                if( pf.Properties.GetValue(ADD_SILENCE_MARKERS,false) )
                {
                    silenceMarkerParameters = new SilenceMarkerParameters(
                        pf.Properties.GetValue(SILENCE_VOLUME_THRESHOLD, -64.0),
                        pf.Properties.GetValue(SILENCE_LENGTH_THRESHOLD, 0.15f),
                        waveData.SampleRate);
                }

                // Normalise scales waveData in place, so the file's object already holds the new
                // samples without being reassigned.
                double actualPeak = Normalise(waveData, useThreshold, silenceMarkerParameters);


                pf.Properties.SetValue(HEADROOM, actualPeak);

                pf.Properties.SetValue(PEAK_THRESHOLD, useThreshold);
            }
            return package;
        }

        /// <summary>
        /// The first pass finds the peak absolute sample and any silence regions; the second pass
        /// multiplies every sample by the single gain that moves that peak to desiredPeakLevel.
        /// </summary>
        static double Normalise(WaveSample waveFile, double desiredPeakLevel, SilenceMarkerParameters silenceMarkerParameters = null)
        {

            double peakThisFile = 0.0;
            // A value of -1 means no silence region is currently open.
            int silenceStart = -1;
            for (int channelIndex = 0; channelIndex < waveFile.NumChannels; ++channelIndex)
            {
                for (int sampleIndex = 0; sampleIndex < waveFile.NumSamples; ++sampleIndex)
                {

                    double absolutePeak = Math.Abs(waveFile.ChannelData[channelIndex][sampleIndex]);


                    peakThisFile = Math.Max(peakThisFile, absolutePeak);
                    if (silenceMarkerParameters != null)
                    {
                        // Silence offsets are interleaved sample indices; region lengths are
                        // divided by the channel count before the threshold and the seconds.
                        int interleavingSampleIndex = sampleIndex * waveFile.NumChannels + channelIndex;
                        // The float sample is scaled to 16-bit range to compare against the
                        // 16-bit-scale threshold.
                        if (absolutePeak * Int16.MaxValue <= silenceMarkerParameters.SileneceThreshold)
                        {
                            if (silenceStart == -1)
                                silenceStart = interleavingSampleIndex;
                        }
                        else
                        {
                            // A marker is added only when a louder sample closes a long enough
                            // region, so a region that runs to the end of a channel gets no
                            // marker. The marker name carries the region's length in seconds.
                            if (silenceStart != -1)
                            {
                                if ((interleavingSampleIndex - silenceStart) / waveFile.NumChannels > silenceMarkerParameters.SilenceRegionLengthThreshold)
                                {
                                    waveFile.Markers.Add(new bwMarker(string.Format("SILENCE:{0}", (interleavingSampleIndex - silenceStart) / waveFile.NumChannels / (float)waveFile.SampleRate), (uint)silenceStart));
                                }
                                silenceStart = -1;
                            }
                        }

                    }

                }
            }

            // Example: a peak of 0.5 with a desired level of -2 dB gives scaleFactor ≈ 0.794 and a
            // multiplier ≈ 1.589.
            double scaleFactor = Math.Pow(10.0, desiredPeakLevel / 20.0);
            float scaleOperator = (float)(scaleFactor / peakThisFile);


            for (int channelIndex = 0; channelIndex < waveFile.NumChannels; ++channelIndex)
            {
                for (int sampleIndex = 0; sampleIndex < waveFile.NumSamples; ++sampleIndex)
                {
                    waveFile.ChannelData[channelIndex][sampleIndex] *= scaleOperator;
                }
            }

            // The gain is returned in dB; the example above gives about +4.02, stored by Process
            // as the Headroom property.
            double decibels = Math.Log10(scaleOperator) * 20.0;
            return decibels;
        }
    }
}

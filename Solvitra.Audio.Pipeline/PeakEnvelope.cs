/*
 * For each wave object in a package, finds the peak absolute sample across all channels in
 * 4096-sample windows. The first window's peak, or the overall peak when no envelope is kept, is
 * stored as the FirstPeakSample property on the wave's file. A companion peak file with the same
 * name is added, holding the remaining window peaks as 16-bit values.
 */
using System.Collections.Generic;
using Solvitra.Audio.Data;
using System;

namespace Solvitra.Audio.Pipeline
{
    public class PeakEnvelope : IPipelineStageProcessor
    {
        private const string TOOL_IDENTIFIER = "peakenvelope-1.0";
        private const string PEAK_FILE_EXT = "peak";

        public const string FIRSTPEAKSAMPLE = "FirstPeakSample";

        public string ToolIdentifier
        {
            get { return TOOL_IDENTIFIER; }
        }

        public Package Process(Package package)
        {
            // New peak files are collected first and appended after the loop, so package.Files is
            // not changed while it is being enumerated.
            List<PackageFile> newpackageFiles = new List<PackageFile>();

            foreach (PackageFile pf in package.Files)
            {
                pf.LoadObject();

                if (!(pf.Object is PackageWaveObject))
                    continue;

                ushort[] peakEnvelopeList;
                ushort firstPeakSample = ComputePeakEnvelope((pf.Object as PackageWaveObject).SampleData, false, out peakEnvelopeList);

                // A peak file is written for every wave; it holds an empty array when no envelope
                // was kept.
                if (peakEnvelopeList == null)
                    peakEnvelopeList = new ushort[0];

                PackageFile peakMapPackageFile = new PackageFile()
                {
                    ObjectName = pf.ObjectName,
                    ObjectType = PEAK_FILE_EXT,
                    Object = new PackageGenericObject(peakEnvelopeList)
                };

                pf.Properties[FIRSTPEAKSAMPLE] = firstPeakSample.ToString();
                newpackageFiles.Add(peakMapPackageFile);
            }

            foreach (PackageFile PF in newpackageFiles)
                package.Files.Add(PF);

            return package;
        }

        private ushort ComputePeakEnvelope(WaveSample waveData, bool isStreaming, out ushort[] envelope)
        {
            double totalPeak = 0.0;
            List<double> peakMap = new List<double>();
            // Integer division drops a trailing partial window once there are at least two
            // windows. Example: 10000 samples give 2 windows covering samples 0 to 8191. Fewer
            // than 8192 samples give a single window.
            int numPeaks = Math.Max(1, waveData.NumSamples / 4096);

            for (int peakIndex = 0; peakIndex < numPeaks; ++peakIndex)
            {
                double windowPeak = 0.0;

                for (int waveDataIndex = 0; waveDataIndex < 4096; ++waveDataIndex)
                {
                    int sampleIndex = waveDataIndex + peakIndex * 4096;

                    if (sampleIndex >= waveData.NumSamples)
                    {
                        break;
                    }

                    for (int channelIndex = 0; channelIndex < waveData.NumChannels; ++channelIndex)
                    {
                        float sample = waveData.ChannelData[channelIndex][sampleIndex];
                        float valueToTest = Math.Abs(sample);
                        windowPeak = Math.Max(windowPeak, valueToTest);
                    }

                    totalPeak = Math.Max(windowPeak, totalPeak);
                }

                peakMap.Add(windowPeak);
            }

            // An envelope needs at least two windows; Process always passes false for isStreaming.
            bool useEnvelope = (peakMap.Count >= 2 && !isStreaming);

            if (useEnvelope)
            {
                envelope = new ushort[peakMap.Count - 1];
                for (int i = 1; i < peakMap.Count; ++i)
                {
                    // Window peaks are scaled to the full 16-bit range, so 0.5 becomes 32767.
                    envelope[i - 1] = (ushort)(peakMap[i] * 65535.0);
                }
            }
            else
            {
                envelope = null;
            }

            // With an envelope, the first window's peak is returned separately and the envelope
            // starts at window 1. Without one, the peak of every examined sample is returned.
            return (ushort)(65535.0 * (useEnvelope ? peakMap[0] : totalPeak));
        }
    }
}

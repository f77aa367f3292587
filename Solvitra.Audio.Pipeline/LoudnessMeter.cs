/*
 * Measures the loudness of a wave sample. Each channel passes through a fourth-order weighting
 * filter, and the results are squared, weighted by speaker position and summed into one energy
 * signal. That signal is averaged over sliding 400 ms frames and 3 s frames. The 400 ms frames
 * give momentary loudness and, after two gating passes, integrated loudness. The 3 s frames give
 * short-term loudness and the loudness range. Every loudness figure comes from getLoudness, which
 * converts a mean square into a logarithmic value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvitra.Audio.Data;
namespace Solvitra.Audio.Pipeline
{
    public class LoudnessMeter
    {
        public class LoudnessValues
        {
            public double IntegratedLoudness;
            public double? LoudnessRange; //nullable, since it will be undefined if all the values are below the gating threshold
            public List<double> ShortTermLoudness = new List<double>();
            public List<double> MomentaryLoudness = new List<double>();
            
        }
        /// <summary>
        /// Front left, centre and right count fully and rear left and right get 1.41. Any other
        /// position gets 0 and adds nothing to the summed energy.
        /// </summary>
        private double getChannelWeight(int channelIndex, List<ChannelMapping.ChannelPosition> channelMap)
        {
            switch (channelMap[channelIndex])
            {
                case ChannelMapping.ChannelPosition.FrontL:
                case ChannelMapping.ChannelPosition.FrontC:
                case ChannelMapping.ChannelPosition.FrontR:
                    return 1;
                case ChannelMapping.ChannelPosition.RearL:
                case ChannelMapping.ChannelPosition.RearR:
                    return 1.41;
                default:
                    return 0;
            }
        }

        public LoudnessValues GetLoudnessValues(WaveSample waveFile )
        {
            LoudnessValues values = new LoudnessValues();
            // The map is indexed by channel number, and the same map drives both the filter's
            // state rows and the weights below.
            List<ChannelMapping.ChannelPosition> channelMap = Data.ChannelMapping.GetDefaultChannelPositions(waveFile.NumChannels);
            Ebur128LoudnessFilter filter = new Ebur128LoudnessFilter((int)waveFile.SampleRate);

            float[][] filteredWave = filter.Filter(waveFile, channelMap);
            double[] squaredSummedUpSignal = new double[waveFile.NumSamples];
            //---Weigh channels and sum them up
            for (int i = 0; i < waveFile.NumSamples; i++)
            {
                squaredSummedUpSignal[i] = 0;
                for (int channelNum = 0; channelNum < waveFile.NumChannels; channelNum++)
                {
                    // Example: two front channels with filtered values 0.5 and -0.5 give 0.25 +
                    // 0.25 = 0.5 for that sample.
                    double channelWeight = getChannelWeight(channelNum, channelMap);
                    squaredSummedUpSignal[i] += Math.Pow(filteredWave[channelNum][i], 2) * channelWeight;
                }
            }
            // Sample counts: 400 ms blocks stepped by 100 ms, e.g.
            // 19200 and 4800 at 48 kHz.
            int framesizeMomentaryLoudnessInSamples = (int)Math.Round(0.4 * waveFile.SampleRate);
            int framesizeMomentaryLoudnessSlidingInSamples = (int)Math.Round(0.1 * waveFile.SampleRate);

            // The frames overlap, so with a 400 ms window and a 100 ms step each sample outside
            // the edges falls in four frames.
            values.MomentaryLoudness = getLoudnessPerFrame(squaredSummedUpSignal, framesizeMomentaryLoudnessInSamples, framesizeMomentaryLoudnessSlidingInSamples);

            // Mean squares are kept unconverted because the gates below average energies, not
            // loudness values.
            List<double> squareMeanList = getSquareMeanPerFrame(squaredSummedUpSignal, framesizeMomentaryLoudnessInSamples, framesizeMomentaryLoudnessSlidingInSamples);

            // The first gate drops frames under -70; the second keeps frames no more than 10 below
            // the loudness of the surviving frames' mean.
            double relativeThreshold = getRelativeThresholdForIntegratedLoudness(squareMeanList);

            values.IntegratedLoudness = getGatedLoudness(squareMeanList, relativeThreshold);


            int framesizeShortTermLoudnessInSamples = (int)Math.Round(3.0 * waveFile.SampleRate);
            // The step is a quarter of the window, for example 144000 and 36000 samples at 48 kHz.
            int framesizeShortTermLoudnessSlidingInSamples = (int)Math.Round(framesizeShortTermLoudnessInSamples / 4.0);
            
            values.ShortTermLoudness = getLoudnessPerFrame(squaredSummedUpSignal, framesizeShortTermLoudnessInSamples, framesizeShortTermLoudnessSlidingInSamples);

            double relativeThresholdRange = getRelativeThresholdForIntegratedLoudness(values.ShortTermLoudness);
            List<double> gatedSquareMeanList = new List<double>();
            foreach (var value in values.ShortTermLoudness)
	        {
                if (value >= relativeThresholdRange)
	                    gatedSquareMeanList.Add(value);
	        }
            // The loudness range is computed from the short-term mean squares, recomputed here
            // rather than taken from the converted ShortTermLoudness list.
            List<double> squareMeanShortTerm = getSquareMeanPerFrame(squaredSummedUpSignal, framesizeShortTermLoudnessInSamples, framesizeShortTermLoudnessSlidingInSamples);
            values.LoudnessRange = getLoudnessRange(squareMeanShortTerm);
            

            return values;
        }

        /// <summary>
        /// Only full frames are measured, so a signal shorter than frameSize gives an empty list.
        /// Example: 48000 samples with a size of 19200 and a step of 4800 give (48000 - 19200) /
        /// 4800 + 1 = 7 frames.
        /// </summary>
        private List<double> getLoudnessPerFrame(double[] squaredSummedUpSignal, int frameSize, int frameSlidingSpeed)
        {
            List<double> loudnessPerFrame = new List<double>();
            int index = 0;
            while (index + frameSize <= squaredSummedUpSignal.Length)
            {
                IEnumerable<double> frame = squaredSummedUpSignal.Skip(index).Take(frameSize);
                double loudness = getLoudness((frame.Sum() / frame.Count()));
                loudnessPerFrame.Add(loudness);
                index += frameSlidingSpeed;
            }
            return loudnessPerFrame;
        }

        /// <summary>
        /// Same framing as getLoudnessPerFrame, but each frame's mean square is returned without
        /// conversion to loudness.
        /// </summary>
        private List<double> getSquareMeanPerFrame(double[] squaredSummedUpSignal, int frameSize, int frameSlidingSpeed)
        {
            List<double> loudnessPerFrame = new List<double>();
            int index = 0;
            while (index + frameSize <= squaredSummedUpSignal.Length)
            {
                IEnumerable<double> frame = squaredSummedUpSignal.Skip(index).Take(frameSize);
                loudnessPerFrame.Add((frame.Sum() / frame.Count()));
                index += frameSlidingSpeed;
            }
            return loudnessPerFrame;
        }

        /// <summary>
        /// Frames quieter than -70 are dropped, and the remaining mean squares are averaged as
        /// energies. The relative gate is the loudness of that average minus 10. If no frame
        /// survives, 0 / 0 gives NaN.
        /// </summary>
        private double getRelativeThresholdForIntegratedLoudness(IEnumerable<double> squarMeanList)
        {
            double sum = 0;
            int numFrames = 0;
            foreach (var sqareMeanValue in squarMeanList)
            {
                double frameLoudness = getLoudness(sqareMeanValue);
                if (frameLoudness >= -70)
                {
                    sum += sqareMeanValue;
                    numFrames++;
                }
            }
            double integratedLoudness = getLoudness(sum / numFrames);

            double relativeThreshold = integratedLoudness - 10;
            return relativeThreshold;
        }
        /// <summary>
        /// Applies the -70 gate, then a relative gate 20 below the loudness of the surviving mean.
        /// The range is the difference between two sorted loudness values near the top and bottom.
        /// It is null when nothing passes both gates.
        /// </summary>
        private double? getLoudnessRange(IEnumerable<double> squarMeanList)
        {
            double sum = 0;
            int numFrames = 0;
            List<double> gatedSquareMeanValues = new List<double>();
            foreach (var squareMeanValue in squarMeanList)
            {
                double frameLoudness = getLoudness(squareMeanValue);
                if (frameLoudness >= -70)
                {
                    gatedSquareMeanValues.Add(squareMeanValue);
                    sum += squareMeanValue;
                    numFrames++;
                }
            }
            double integratedLoudness = getLoudness(gatedSquareMeanValues.Sum() / gatedSquareMeanValues.Count());
            double relativeThreshold = integratedLoudness - 20;

            List<double> gatedLoudnessValues = new List<double>();
            foreach (var squareMeanValue in gatedSquareMeanValues)
            {
                double frameLoudness = getLoudness(squareMeanValue);
                if (frameLoudness >= relativeThreshold)
                {
                    gatedLoudnessValues.Add(frameLoudness);
                }
            }
            gatedLoudnessValues.Sort();
            if (gatedLoudnessValues.Count == 0)
                return null;

            // Percentile positions come from integer division; with 40 values this is
            // gatedLoudnessValues[38] - gatedLoudnessValues[4].
            return gatedLoudnessValues[ gatedLoudnessValues.Count *95/100] - gatedLoudnessValues[gatedLoudnessValues.Count * 10 / 100];
        }

        /// <summary>
        /// Averages the mean squares of frames at or above the threshold and converts the average
        /// once. Example: 0.01 and 0.001 average to 0.0055, giving -0.691 + 10 * log10(0.0055) ≈
        /// -23.29. When no frame passes, the result is NaN.
        /// </summary>
        private double getGatedLoudness(IEnumerable<double> squarMeanList, double gatingThreshold)
        {
            double sum = 0;
            int numFrames = 0;
            foreach (var sqareMeanValue in squarMeanList)
            {
                double frameLoudness = getLoudness(sqareMeanValue);
                if (frameLoudness >= gatingThreshold)
                {
                    sum += sqareMeanValue;
                    numFrames++;
                }
            }
            return getLoudness(sum / numFrames);
        }
 
        /// <summary>
        /// A mean square of 1 gives -0.691 and 0.1 gives -10.691. A silent frame (0) gives negative
        /// infinity, which fails every gate.
        /// </summary>
        private double getLoudness(double sqareMeanValue)
        {
            return -0.691 + 10 * Math.Log10(sqareMeanValue); ;
        }

        //The EBU Loudness Filter
        public class Ebur128LoudnessFilter
        {
            public int SampleRate { get; private set; }
            /// <summary>
            /// FilterB holds the numerator and FilterA the denominator of the combined filter.
            /// FilterA[0] ends up as 1 because each stage is normalised by its own leading term.
            /// </summary>
            public double[] FilterA = new double[5];
            public double[] FilterB = new double[5];


            /// <summary>
            /// Builds two second-order stages, each divided by its own denominator, and multiplies
            /// them into one fourth-order filter. k depends on sampleRate, so a filter instance is
            /// valid only for the rate it was built with.
            /// </summary>
            public Ebur128LoudnessFilter(int sampleRate)
            {
                SampleRate = sampleRate;
                double factor1 = 1681.974450955533;
                double factor2 = 3.999843853973347;
                double factor3 = 0.7071752369554196;
                double k = Math.Tan(Math.PI * factor1 / sampleRate);
                double Vh = Math.Pow(10.0, factor2 / 20.0);
                double Vb = Math.Pow(Vh, 0.499666774154541608);

                double denominator = (1.0 + k / factor3 + k * k);
                double[] coefficientA1 = { 1, 2.0 * (k * k - 1) / denominator, (1.0 - k / factor3 + k * k) / denominator };
                double[] coefficientB1 = { (Vh + Vb * k / factor3 + k * k) / denominator, 2.0 * (k * k - Vh) / denominator, (Vh - Vb * k / factor3 + k * k) / denominator };


                factor1 = 38.13547087602444;
                factor3 = 0.5003270373238773;
                k = Math.Tan(Math.PI * factor1 / sampleRate);

                //Part2
                double[] coefficientA2 = { 1, 2.0 * (k * k - 1) / (1.0 + k / factor3 + k * k), (1.0 - k / factor3 + k * k) / (1.0 + k / factor3 + k * k) };
                // The second stage's numerator is fixed at 1, -2, 1; only its denominator depends
                // on the sample rate.
                double[] coefficientB2 = new double[] { 1, -2, 1 };

                // Each combined coefficient is the polynomial product term: FilterB[n] is the sum
                // of coefficientB1[i] * coefficientB2[n - i]. FilterA below is built the same way.
                FilterB[0] = coefficientB1[0] * coefficientB2[0];
                FilterB[1] = coefficientB1[0] * coefficientB2[1] + coefficientB1[1] * coefficientB2[0];
                FilterB[2] = coefficientB1[0] * coefficientB2[2] + coefficientB1[1] * coefficientB2[1] + coefficientB1[2] * coefficientB2[0];
                FilterB[3] = coefficientB1[1] * coefficientB2[2] + coefficientB1[2] * coefficientB2[1];
                FilterB[4] = coefficientB1[2] * coefficientB2[2];



                FilterA[0] = coefficientA1[0] * coefficientA2[0];
                FilterA[1] = coefficientA1[0] * coefficientA2[1] + coefficientA1[1] * coefficientA2[0];
                FilterA[2] = coefficientA1[0] * coefficientA2[2] + coefficientA1[1] * coefficientA2[1] + coefficientA1[2] * coefficientA2[0];
                FilterA[3] = coefficientA1[1] * coefficientA2[2] + coefficientA1[2] * coefficientA2[1];
                FilterA[4] = coefficientA1[2] * coefficientA2[2];
            }
            /// <summary>
            /// Runs the combined filter in direct form II, keeping one row of five delayed values
            /// per row index.
            /// </summary>
            public float[][] Filter(WaveSample waveFile, List<ChannelMapping.ChannelPosition> channelMap)
            {
                double scale = 1.0;

                float[][] filteredWave = new float[waveFile.NumChannels][];
                for (int i = 0; i < waveFile.NumChannels; i++)
                {
                    filteredWave[i] = new float[waveFile.NumSamples];
                }
                // Row 0 of each state row holds the newest value and rows 1 to 4 hold earlier
                // ones; all start at zero.
                double[,] bufferPerChannel = new double[5, 5];


                for (int channelIndex = 0; channelIndex < waveFile.NumChannels; channelIndex++)
                {
                    // Channels whose position value is below 1 are skipped, so their output stays
                    // all zeros and contributes no energy.
                    int bufferIndex = (int)channelMap[channelIndex] - 1;
                    if (bufferIndex < 0)
                        continue;
                    if (bufferIndex > 4)
                        bufferIndex = 0;
                    for (int audioIndex = 0; audioIndex < waveFile.NumSamples; ++audioIndex)
                    {
                        
                        // The new state value is the input minus the feedback of the four previous
                        // state values through FilterA[1..4].
                        bufferPerChannel[bufferIndex, 0] = ((double)waveFile.ChannelData[channelIndex][audioIndex] / scale) - FilterA[1] * bufferPerChannel[bufferIndex, 1] - FilterA[2] * bufferPerChannel[bufferIndex, 2] - FilterA[3] * bufferPerChannel[bufferIndex, 3] - FilterA[4] * bufferPerChannel[bufferIndex, 4];
                        // The output is the feedforward sum of the current and four previous state
                        // values through FilterB.
                        filteredWave[channelIndex][audioIndex] = (float)(FilterB[0] * bufferPerChannel[bufferIndex, 0] + FilterB[1] * bufferPerChannel[bufferIndex, 1] + FilterB[2] * bufferPerChannel[bufferIndex, 2] + FilterB[3] * bufferPerChannel[bufferIndex, 3] + FilterB[4] * bufferPerChannel[bufferIndex, 4]);
                        // The delay line is shifted oldest first so that no value is overwritten
                        // before it has been copied down.
                        bufferPerChannel[bufferIndex, 4] = bufferPerChannel[bufferIndex, 3];
                        bufferPerChannel[bufferIndex, 3] = bufferPerChannel[bufferIndex, 2];
                        bufferPerChannel[bufferIndex, 2] = bufferPerChannel[bufferIndex, 1];
                        bufferPerChannel[bufferIndex, 1] = bufferPerChannel[bufferIndex, 0];
                    }
                }
                return filteredWave;

            }
        }
    }
}

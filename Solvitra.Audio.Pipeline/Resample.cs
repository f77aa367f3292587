/*
 * Resamples every wave object in a package to a target rate and can pad it so loop points and
 * total length fall on multiples of an alignment. It works out the rate ratio and adjusts both
 * ratio and rate when alignment forces a longer loop. It then computes leading and trailing
 * padding counts for Resampler.Process, rebuilds the WaveSample with moved loop points and
 * markers, and records the final rate and length as properties.
 */
using Solvitra.Audio.Data;
using System;

namespace Solvitra.Audio.Pipeline
{
    public class Resample : IPipelineStageProcessor
    {
        private const string TOOL_IDENTIFIER = "resampler-1.0";

        public const string TARGETED_SAMPLERATE = "TargetedSampleRate";
        public const string LOOP_ALIGNMENT = "TargetedLoopAlignment";

        public const string RESAMPLED_SAMPLE_RATE = "SampleRateAfterResampling";
        public const string NUMBER_OF_SAMPLES = "NumberOfSamples";

        public string ToolIdentifier
        {
            get { return TOOL_IDENTIFIER; }
        }

        public Package Process(Package package)
        {
            foreach (PackageFile pf in package.Files)
            {
                pf.LoadObject();

                if (!(pf.Object is PackageWaveObject))
                    continue;

                WaveSample waveData = (pf.Object as PackageWaveObject).SampleData;

                double samplerate = pf.Properties.GetValue(TARGETED_SAMPLERATE, waveData.SampleRate);
                double loopalignment = pf.Properties.GetValue(LOOP_ALIGNMENT, 1.0);

                // Example: 48000 Hz to a 32000 Hz target gives a rate of about 0.6667.
                double rate = samplerate / waveData.SampleRate;

                int start_unity = 0; //Precalculation. This is the number of samples which should be appended at the beginning in order to shift the loop start to the target.
                int end = 0;
                int loopStart = waveData.LoopStart;
                int loopEnd = waveData.LoopEnd;
                if (waveData.IsLooping && loopalignment > 1.0)
                {
                    int alignment = (int)loopalignment;
                    // The loop length is inclusive of both ends; a loop of 0 to 999 at rate 0.6667
                    // gives a target length of 667.
                    int targetLength = (int)((waveData.LoopEnd - waveData.LoopStart + 1) * rate + 0.5f);

                    int lengthPadding = alignment - targetLength % alignment;
                    if (lengthPadding != alignment)
                    {
                        //---Since the existing loop is not dividable by the alignment, we expand the looping section
                        // in order to get atleast one aligned loop. Since the samplerate has changed we need to apply an extra 
                        //fix in order to avoid a SAMPLE_CLICK warning
                        double ratio2 = (double)(targetLength + lengthPadding) / (loopEnd - loopStart + 1);
                        // Continuing the example with an alignment of 64: 667 % 64 = 27, so the
                        // padding is 37 and ratio2 = 704 / 1000 = 0.704. The rate becomes 32000 *
                        // 0.704 / 0.6667 = 33792, so the loop resamples to exactly 704 samples.
                        samplerate *= ratio2 / rate;
                        rate = ratio2;
                    }



                    // Leading padding moves the scaled loop start up to the next multiple of the
                    // alignment; a start already aligned, such as 0, gets no padding.
                    int idealStart = (int)(loopStart * rate + 0.5f);
                    int startOvershoot = idealStart % alignment;
                    start_unity = alignment - startOvershoot;

                    if (start_unity == alignment)
                    {
                        start_unity = 0;
                    }


                    // Trailing padding is chosen the same way for the samples after the loop end,
                    // so the tail length becomes a multiple of the alignment.
                    int idealEndDist = (int)(rate * (waveData.NumSamples - (loopEnd + 1)) + 0.5f);
                    int endOvershoot = idealEndDist % alignment;
                    end = alignment - endOvershoot;


                    if (end == alignment)
                    {
                        end = 0;
                    }

                    // Loop points are scaled by the final rate and then shifted by the leading
                    // padding.
                    loopStart = (int)(loopStart * rate + 0.5);
                    loopEnd = (int)(loopEnd * rate + 0.5);

                    loopStart += start_unity;
                    loopEnd += start_unity;
                }
                else if (loopalignment > 1.0)
                {
                    int alignment = (int)loopalignment;
                    // For a one-shot, only the end is padded, making the total a multiple of the
                    // alignment; 1000 samples at rate 1 with an alignment of 64 get 24 more,
                    // giving 1024.
                    int oneShotSize = (int)(waveData.NumSamples * rate + 0.5f);
                    int endOvershoot = oneShotSize % alignment;
                    int endToAlign = alignment - endOvershoot;
                    end = endToAlign == alignment ? 0 : endToAlign;
                }
                else if (waveData.IsLooping)
                {
                    loopStart = (int)(loopStart * rate + 0.5);
                    loopEnd = (int)(loopEnd * rate + 0.5);
                }

                float[][] resampledWaveData = new float[waveData.NumChannels][];

                for (int channelIndex = 0; channelIndex < waveData.NumChannels; ++channelIndex)
                {
                    resampledWaveData[channelIndex] = Resampler.Process(waveData.ChannelData[channelIndex], rate, (int)samplerate, start_unity, end);
                }

                // A non-looping sample, or a loop end past the resampled data, gets its loop end
                // set to the last resampled sample.
                if (loopEnd >= resampledWaveData[0].Length || !waveData.IsLooping)
                {
                    loopEnd = resampledWaveData[0].Length - 1;
                }
                WaveSample resampled = new WaveSample((uint)samplerate, resampledWaveData, loopStart, loopEnd);

                foreach (var m in waveData.Markers)
                {

                    // Markers are scaled and shifted by start_unity, and they are clamped to
                    // the last sample.
                    int newmarkerPosition = (int)(m.Position * rate + 0.5) + start_unity;
                    if( !(newmarkerPosition < resampled.NumSamples) )
                    {
                        newmarkerPosition = resampled.NumSamples - 1;
                    }
                    resampled.Markers.Add(new Wavelib.bwMarker(m.Name, (uint)(newmarkerPosition)));
                }

                pf.Object = new PackageWaveObject(resampled);

                // The stored rate is the one after any alignment adjustment, for example 33792
                // rather than the 32000 requested.
                pf.Properties.SetValue(RESAMPLED_SAMPLE_RATE, samplerate);
                pf.Properties.SetValue(NUMBER_OF_SAMPLES, resampled.NumSamples);

            }

            return package;
        }
    }
}

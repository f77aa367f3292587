using System;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Band-limited resampling of one channel by windowed-sinc interpolation.
    /// </summary>
    public static class Resampler
    {
        private const int HALF_TAPS = 16;

        /// <summary>
        /// Resamples by rate (new rate over old rate, so 0.5 halves the length) and pads the result
        /// with startPadding zeros before and endPadding zeros after. When the rate falls, the
        /// filter's cut-off falls with it so no aliasing folds in. targetSampleRate is the rate the
        /// result is played at; the ratio alone sets the work.
        /// </summary>
        public static float[] Process(float[] input, double rate, int targetSampleRate, int startPadding, int endPadding)
        {
            int outputLength = (int)(input.Length * rate + 0.5);
            float[] output = new float[startPadding + outputLength + endPadding];
            double cutoff = Math.Min(1.0, rate);
            double step = 1.0 / rate;

            for (int i = 0; i < outputLength; i++)
            {
                double position = i * step;
                int centre = (int)Math.Floor(position);
                double sum = 0.0;
                int reach = (int)Math.Ceiling(HALF_TAPS / cutoff);
                for (int j = centre - reach + 1; j <= centre + reach; j++)
                {
                    double distance = position - j;
                    double window = Window(distance * cutoff / HALF_TAPS);
                    if (window <= 0.0)
                        continue;
                    if (j >= 0 && j < input.Length)
                        sum += input[j] * cutoff * Sinc(distance * cutoff) * window;
                }
                output[startPadding + i] = (float)sum;
            }
            return output;
        }

        private static double Sinc(double x)
        {
            return x == 0.0 ? 1.0 : Math.Sin(Math.PI * x) / (Math.PI * x);
        }

        /// <summary>
        /// Blackman window over -1..1.
        /// </summary>
        private static double Window(double x)
        {
            if (x <= -1.0 || x >= 1.0)
                return 0.0;
            double t = (x + 1.0) / 2.0;
            return 0.42 - 0.5 * Math.Cos(2 * Math.PI * t) + 0.08 * Math.Cos(4 * Math.PI * t);
        }
    }
}

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace rage.ToolLib.ProcessTimer
{
    /// <summary>
    /// Utility class to record and measure the time taken for the tool to run
    /// </summary>
    public class ProcessTimer
    {
        /// <summary>
        /// Shared by every caller in the process. While false, every method returns at once, so
        /// nothing is timed, totalled or written.
        /// </summary>
        public static bool RecordTimings = false;
        
        private static readonly Dictionary<string, Stopwatch> Stopwatches = new Dictionary<string, Stopwatch>();
        private static readonly Dictionary<string, double> Timings = new Dictionary<string, double>();
        public static string OutputPath = "timings.csv";

        /// <summary>
        /// Start a timer for a given process if timings are being recorded and the timer is not yet running
        /// </summary>
        /// <param name="timerName"></param>
        public static void StartTimer(string timerName)
        {
            if (!RecordTimings) return;

            // if the dictionary does not have the stopwatch key, then create it
            if (!Stopwatches.ContainsKey(timerName))
            {
                Stopwatches[timerName] = new Stopwatch();
            }

            // A timer already running is left alone, so a repeated start keeps counting from the
            // first start.
            if (Stopwatches[timerName].IsRunning) return;

            // otherwise start it
            Stopwatches[timerName].Start();
        }

        /// <summary>
        /// Stop a timer for a given process if timings are being recorded.
        /// This adds the elapsed time to the Timings dictionary if the timer exists in the Stopwatch dictionary
        /// </summary>
        /// <param name="timerName"></param>
        public static void StopTimer(string timerName)
        {
            if (!RecordTimings) return;
            // Stopping a name that was never started is ignored.
            if (!Stopwatches.ContainsKey(timerName)) return;
            if (!Timings.ContainsKey(timerName))
            {
                // The first stop for a name creates its total at zero so the addition below has a
                // key.
                Timings[timerName] = 0;
            }

            var elapsed = Stopwatches[timerName].Elapsed;
            
            Timings[timerName] += elapsed.TotalMilliseconds;

            // Clearing the elapsed time makes the next start/stop pair add only its own span.
            Stopwatches[timerName].Reset();
        }

        /// <summary>
        /// Save the timings in a CSV format
        /// Called after the tool has finished
        /// </summary>
        public static void SaveTimings()
        {
            if (!RecordTimings) return;
            // Any existing file at OutputPath is overwritten.
            using (var outFile = new StreamWriter(OutputPath))
            {
                outFile.WriteLine("Timer Name,Total Duration (ms)");

                foreach (var timing in Timings)
                {
                    // Truncates to two decimals rather than rounding. For example, 12.3456 becomes
                    // 1234.56, then 1234, then 12.34.
                    var truncatedValue = System.Math.Truncate(timing.Value * 100) / 100;
                    outFile.WriteLine(timing.Key + "," + truncatedValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }
    }
}

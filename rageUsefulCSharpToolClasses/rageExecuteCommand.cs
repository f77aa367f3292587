/*
 * Runs a command with its output and error streams redirected and copies every line either stream
 * produces into a log file in the temp folder. The constructor does all the work and blocks until
 * the process ends; it reports through the out status whether the command started and exited with
 * code 0. A failure to start and a non-zero exit both give a failed rageStatus, whose message is
 * also added to the log.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// Runs an external command to its end. What it writes (output and errors) goes to a log file
    /// in the temp folder; the status tells whether it ran and exited with code 0.
    /// </summary>
    public class rageExecuteCommand
    {
        private readonly string m_logFilename;

        public rageExecuteCommand(string command, string arguments, out rageStatus status)
        {
            // The name is the command's file name plus the local time to the millisecond, so
            // repeated runs of one command get separate logs.
            m_logFilename = Path.Combine(Path.GetTempPath(), string.Format("{0}_{1:yyyyMMdd_HHmmss_fff}.log", Path.GetFileNameWithoutExtension(command), DateTime.Now));

            using (StreamWriter log = new StreamWriter(m_logFilename))
            {
                log.WriteLine("{0} {1}", command, arguments);
                try
                {
                    var startInfo = new ProcessStartInfo(command, arguments)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };
                    using (Process process = new Process { StartInfo = startInfo })
                    {
                        // Output and error events can be raised on different threads, and both
                        // write to the one StreamWriter.
                        object logLock = new object();
                        DataReceivedEventHandler write = (sender, e) =>
                        {
                            // A null Data marks the end of that stream.
                            if (e.Data != null)
                            {
                                lock (logLock)
                                {
                                    log.WriteLine(e.Data);
                                }
                            }
                        };
                        process.OutputDataReceived += write;
                        process.ErrorDataReceived += write;
                        process.Start();
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        // With asynchronous reads begun, this wait without a timeout also waits
                        // for both streams to finish, so every line is logged before the writer
                        // closes.
                        process.WaitForExit();

                        status = process.ExitCode == 0 ? new rageStatus() : new rageStatus(command + " exited with code " + process.ExitCode);
                    }
                }
                catch (Exception e)
                {
                    // This also catches a failure in Start, such as a command that cannot be
                    // found, so the out status is set on every path.
                    status = new rageStatus("Failed to run " + command + ": " + e.Message);
                }

                if (!status.Success())
                {
                    log.WriteLine(status.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// The log file of the command's output.
        /// </summary>
        public string GetLogFilename()
        {
            return m_logFilename;
        }
    }
}

using System;
using System.Diagnostics;

namespace rage.ToolLib.CmdLine
{
    /// <summary>
    /// Runs a program and waits for it, without capturing its output. Returns true when it
    /// exits with code 0.
    /// </summary>
    public class NoOutputCommandExecutor
    {
        public bool Execute(string command, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }

    /// <summary>
    /// Starts a program without waiting; Finished is raised with success (exit code 0) when it
    /// ends.
    /// </summary>
    public class NoOutputAsyncCommandExecutor
    {
        public event Action<bool> Finished;

        public void Execute(string command, string arguments)
        {
            var process = new Process { StartInfo = new ProcessStartInfo(command, arguments) { UseShellExecute = false }, EnableRaisingEvents = true };
            process.Exited += (sender, e) =>
            {
                bool success = process.ExitCode == 0;
                process.Dispose();
                Finished.Raise(success);
            };
            process.Start();
        }
    }
}

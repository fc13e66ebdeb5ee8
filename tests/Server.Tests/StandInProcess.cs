using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Server.Tests
{
    /// <summary>
    /// A stand-in program the tests start: it serves once it prints a line that starts with
    /// ready_line, and each line it prints after that goes to take_line. Disposing kills it and
    /// waits for its end.
    /// </summary>
    public sealed class StandInProcess : IDisposable
    {
        private readonly Process process;

        public StandInProcess(string ready_line, Action<string> take_line, string program, params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program) { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string argument in arguments)
                start.ArgumentList.Add(argument);
            bool ready = false;
            ManualResetEventSlim first_line = new ManualResetEventSlim();
            process = Process.Start(start);
            process.OutputDataReceived += (sender, line) =>
            {
                if (first_line.IsSet)
                {
                    if (ready && line.Data != null) take_line?.Invoke(line.Data);
                }
                else if (line.Data == null || line.Data.StartsWith(ready_line))
                {
                    ready = line.Data != null;
                    first_line.Set();
                }
            };
            process.BeginOutputReadLine();
            if (first_line.Wait(30000) && ready)
                return;
            Dispose();
            throw new InvalidOperationException(Path.GetFileName(arguments[0]) + " did not start: run the tests through stubs/robot/run.sh");
        }

        /// <summary>
        /// A stand-in script of stubs/ (python3), which prints "ready" once it serves.
        /// </summary>
        public static StandInProcess Script(string script, Action<string> take_line, params string[] arguments)
        {
            string[] script_and_arguments = new string[arguments.Length + 1];
            script_and_arguments[0] = Path.Combine(RobotStandIn.Repository_folder(), "stubs", script);
            arguments.CopyTo(script_and_arguments, 1);
            return new StandInProcess("ready", take_line, "python3", script_and_arguments);
        }

        /// <summary>
        /// Sends it a signal: STOP stops it, CONT lets it go on.
        /// </summary>
        public void Signal(string signal)
        {
            Process.Start("kill", "-" + signal + " " + process.Id).WaitForExit();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

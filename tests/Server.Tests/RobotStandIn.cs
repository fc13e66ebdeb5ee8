using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Server.Tests
{
    /// <summary>
    /// The robot stand-in (stubs/robot/robot.py) of one family behind a stand-in port that
    /// stubs/robot/run.sh sets up, by default the robot's, the first of STANDIN_PORTS.
    /// </summary>
    public sealed class RobotStandIn : IDisposable
    {
        /// <summary>
        /// The stand-in ports, the robot's first.
        /// </summary>
        public static readonly string[] Port_names = (Environment.GetEnvironmentVariable("STANDIN_PORTS") ?? "ttyUSB9 ttyUSB10")
                                                     .Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(name => "/dev/" + name).ToArray();
        public static readonly string Port_name = Port_names[0];
        private Process process;
        private readonly string image_file;
        private readonly string port_name;

        /// <summary>
        /// image_file: where the robot's bootloader writes the flash it got when burning ends;
        /// port_name: its line, by default the robot's port.
        /// </summary>
        public RobotStandIn(string family, string image_file = null, string port_name = null)
        {
            this.image_file = image_file;
            this.port_name = port_name ?? Port_name;
            Start(family);
        }

        public void Start(string family)
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Robotools.sln"))) folder = Path.GetDirectoryName(folder);
            ProcessStartInfo start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(folder, "stubs", "robot", "robot.py"));
            start.ArgumentList.Add(family);
            start.ArgumentList.Add(Path.GetFileName(port_name));
            if (image_file != null) start.ArgumentList.Add("--image=" + image_file);
            process = Process.Start(start);
            if (process.StandardOutput.ReadLine() != "ready")
                throw new InvalidOperationException("The robot stand-in found no line for " + port_name + ": run the tests through stubs/robot/run.sh");
        }

        /// <summary>
        /// The robot stays silent for a while, its process stopped, then answers again.
        /// </summary>
        public void Pause(int milliseconds)
        {
            Process.Start("kill", "-STOP " + process.Id).WaitForExit();
            Thread.Sleep(milliseconds);
            Process.Start("kill", "-CONT " + process.Id).WaitForExit();
        }

        public void Stop()
        {
            if (process == null) return;
            process.Kill();
            process.WaitForExit();
            process = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

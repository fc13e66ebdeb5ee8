using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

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
        private StandInProcess process;
        private readonly string image_file;
        private readonly string port_name;
        private readonly string[] options;
        private readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

        /// <summary>
        /// image_file: where the robot's bootloader writes the flash it got when burning ends;
        /// port_name: its line, by default the robot's port; options: robot.py's others (a bad
        /// line, robot messages).
        /// </summary>
        public RobotStandIn(string family, string image_file = null, string port_name = null, params string[] options)
        {
            this.image_file = image_file;
            this.port_name = port_name ?? Port_name;
            this.options = options;
            Start(family);
        }

        /// <summary>
        /// The folder of Robotools.sln, above the tests' binaries, where the stand-ins are.
        /// </summary>
        public static string Repository_folder()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Robotools.sln"))) folder = Path.GetDirectoryName(folder);
            return folder;
        }

        public void Start(string family)
        {
            List<string> arguments = new List<string> { family, Path.GetFileName(port_name) };
            if (image_file != null) arguments.Add("--image=" + image_file);
            arguments.AddRange(options);
            // It prints each request it takes
            process = StandInProcess.Script(Path.Combine("robot", "robot.py"), requests.Enqueue, arguments.ToArray());
        }

        /// <summary>
        /// The payloads (hex) of the requests of that message the robot took, waiting up to
        /// timeout_ms for count of them.
        /// </summary>
        public List<string> Requests(string name, int count = 1, int timeout_ms = 2000)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            List<string> payloads;
            while ((payloads = requests.Where(line => line.Split(' ')[0] == name).Select(line => line.Split(' ')[1]).ToList()).Count < count &&
                   stopwatch.ElapsedMilliseconds < timeout_ms)
                Thread.Sleep(20);
            return payloads;
        }

        /// <summary>
        /// The robot goes silent now, its process stopped (so what is sent meanwhile does not wait
        /// on the line for the next test's robot), and answers again once the task is over.
        /// </summary>
        public Task Pause(int milliseconds)
        {
            StandInProcess paused = process;
            paused.Signal("STOP");
            return Task.Run(() =>
            {
                Thread.Sleep(milliseconds);
                paused.Signal("CONT");
            });
        }

        public void Stop()
        {
            if (process == null) return;
            process.Dispose();
            process = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

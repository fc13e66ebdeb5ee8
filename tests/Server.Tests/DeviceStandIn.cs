using System;
using System.Diagnostics;
using System.IO;

namespace Server.Tests
{
    /// <summary>
    /// A test device stand-in (stubs/devices/devices.py: ATE, DS or MM) behind one of the stand-in
    /// ports that stubs/robot/run.sh sets up.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        private readonly Process process;

        public DeviceStandIn(string device, string port_name)
        {
            string folder = RobotStandIn.Repository_folder();
            ProcessStartInfo start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(folder, "stubs", "devices", "devices.py"));
            start.ArgumentList.Add(device);
            start.ArgumentList.Add(port_name);
            process = Process.Start(start);
            if (process.StandardOutput.ReadLine() != "ready")
                throw new InvalidOperationException("The " + device + " stand-in found no line for " + port_name + ": run the tests through stubs/robot/run.sh");
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The ATE and multimeter stand-ins for all the tests of a class: a stand-in started again at
    /// once could lose the first request to the line of the one before it.
    /// </summary>
    public sealed class AteAndMultimeterStandIns : IDisposable
    {
        private readonly DeviceStandIn ate = new DeviceStandIn("ATE", RobotStandIn.Port_names[1]);
        private readonly DeviceStandIn meter = new DeviceStandIn("MM", RobotStandIn.Port_names[3]);

        public void Dispose()
        {
            ate.Dispose();
            meter.Dispose();
        }
    }
}

using System;
using System.IO;

namespace Server.Tests
{
    /// <summary>
    /// A test device stand-in (stubs/devices/devices.py: ATE, DS or MM) behind one of the stand-in
    /// ports that stubs/robot/run.sh sets up.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        private readonly StandInProcess process;

        public DeviceStandIn(string device, string port_name)
        {
            process = StandInProcess.Script(Path.Combine("devices", "devices.py"), null, device, port_name);
        }

        public void Dispose()
        {
            process.Dispose();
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

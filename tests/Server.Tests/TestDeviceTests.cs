using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The test devices (ATE, docking station, multimeter), each added on its own stand-in port.
    /// </summary>
    public class TestDeviceTests : IDisposable
    {
        private readonly EventLog events = new EventLog();
        private readonly List<DeviceStandIn> stand_ins = new List<DeviceStandIn>();
        /// <summary>
        /// Same order as the kinds array in the test, so device_types[i] pairs with kinds[i] and
        /// with port name i + 1.
        /// </summary>
        private static readonly GlobalVariables.DeviceType[] device_types = { GlobalVariables.DeviceType.Ate, GlobalVariables.DeviceType.Docking_station, GlobalVariables.DeviceType.Mulitimeter };

        public void Dispose()
        {
            foreach (GlobalVariables.DeviceType device_type in device_types)
            {
                Manager.Release_device(device_type, GlobalVariables.ConnectionType.Serial_port);
                // Clearing the slot keeps the next test from finding this test's device in the
                // static Manager.
                Manager.Devices[(int)device_type] = null;
            }
            stand_ins.ForEach(stand_in => stand_in.Dispose());
            events.Dispose();
        }

        [Fact]
        public void Test_devices_answer_their_messages_on_their_own_ports_and_are_released()
        {
            // The robot's API gives the ids of the messages the devices share with it
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            string[] kinds = { "ATE", "DS", "MM" };
            for (int index = 0; index < 3; index++)
            {
                stand_ins.Add(new DeviceStandIn(kinds[index], RobotStandIn.Port_names[index + 1]));
                Manager.Add_new_device(device_types[index], GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.None, RobotStandIn.Port_names[index + 1]);
            }
            var ate = new GlobalVariables.TestDeviceType { Device_type = GlobalVariables.DeviceType.Ate };
            var dock = new GlobalVariables.TestDeviceType { Device_type = GlobalVariables.DeviceType.Docking_station };
            var meter = new GlobalVariables.TestDeviceType { Device_type = GlobalVariables.DeviceType.Mulitimeter };

            // ATE: the relay powers the robot, the supply is set to 25.6 V
            Assert.True(Manager.Miscellaneous_send(ate, (int)AteAPI.MiscellaneousType.relay_robot_power, new List<byte> { 1 }, true, 1000));
            Assert.True(SpinWait.SpinUntil(() => Manager.Get_miscellaneous_result(ate, 0) == 1, 2000));
            Assert.True(Manager.Device_send_api_message(ate, (int)AteAPI.ApiMessageId.Power_supply_set, new List<byte> { 100, 0 }, true, 1000));
            Assert.True(Manager.Telemetry_send(ate, true, 1000));
            // (the relay's answer may wake the waits above before their own answers are in)
            Assert.True(SpinWait.SpinUntil(() => Manager.Get_telemetry_result(ate, (int)AteAPI.TelemetryIndex.supply_voltage) == 25600, 2000));

            // Docking station: its EEPROM, and charging at its current limit
            Assert.True(Manager.Eeprom_param_get(dock, (int)DockingStationAPI.ApiMessageId.Eeprom_param_get, new List<byte> { 0, 1, 254 }, true, 1000));
            Assert.Equal(60, Manager.Get_eeprom_param_result(dock, (int)DockingStationAPI.EepromParameterId.API_EEPROM_PARAM_ID_WIRE_SIGNAL_LEVEL));
            Assert.True(Manager.Device_send_api_message(dock, (int)DockingStationAPI.ApiMessageId.Charging_enable, new List<byte> { 1 }, true, 1000));
            Assert.True(Manager.Telemetry_send(dock, true, 1000));
            // Read straight after Telemetry_send returns, with no polling, unlike the ATE's supply
            // voltage above.
            Assert.Equal(1200, Manager.Get_telemetry_result(dock, (int)DockingStationAPI.TelemetryIndex.charging_current));

            // Multimeter: a resistance reading
            Assert.True(Manager.Device_send_api_message(meter, (int)MultimeterAPI.ApiMessageId.Measure_mode_set, new List<byte> { (byte)MultimeterAPI.MeasureModeType.resistance }, true, 1000));
            Assert.True(Manager.Telemetry_send(meter, true, 1000));
            Assert.Equal(470, Manager.Get_telemetry_result(meter, (int)MultimeterAPI.TelemetryIndex.reading));

            Manager.Get_all_ports(GlobalVariables.DeviceType.Mulitimeter);
            // Port_names[3] is the multimeter's port (index 2 plus one), and the newest
            // ServerSettingEvent in the log must list it once Get_all_ports has run.
            Assert.Contains(RobotStandIn.Port_names[3], events.All<ServerSettingEvent>().Last().Server_com_ports);
            foreach (GlobalVariables.DeviceType device_type in device_types)
            {
                Manager.Release_device(device_type, GlobalVariables.ConnectionType.Serial_port);
                // The cast reaches the entry's Communication_device, so a closed port shows that
                // the release let it go.
                Assert.False(((RobotAPI)Manager.Devices[(int)device_type]).Communication_device.Is_open());
            }
        }
    }
}

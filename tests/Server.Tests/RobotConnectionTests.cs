using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Finding, connecting and keeping a robot on a serial port, and the ports, against the robot
    /// stand-in, as the start joins them.
    /// </summary>
    public class RobotConnectionTests : IDisposable
    {
        private readonly EventLog events = new EventLog();
        private RobotStandIn robot;

        /// <summary>
        /// The start's calls: an RS device on a serial port, the client up, a search on the port.
        /// </summary>
        private static void Search(string port, bool add_device = true)
        {
            ConnectedRobot.Same_robot();
            // The start of the communication names the debug file at its end
            Manager.Debug_file_name = null;
            if (add_device)
                Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Robot test", "1");
            Manager.Find_robot(true, port);
        }

        /// <summary>
        /// Waits for the robot change the log reports and then for the end of the start of the
        /// communication (its first strings, then the debug file it names); null if the robot was
        /// not found.
        /// </summary>
        private static ConnectedRobotChangeEvent Wait_for_robot(EventLog log, GlobalVariables.RobotType robot_type, int timeout_ms = 5000)
        {
            ConnectedRobotChangeEvent change = log.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == robot_type, timeout_ms);
            if (change != null) Assert.True(log.Wait<EepromStringResponseEvent>() != null && SpinWait.SpinUntil(() => Manager.Debug_file_name != null, 20000));
            return change;
        }

        public void Dispose()
        {
            // Parks the connection thread once its pass is over and a settings read a robot
            // change started is over, stops every periodic job and closes the port, then the robot
            ConnectedRobot.Settings_read_over();
            ConnectedRobot.Let_go();
            robot?.Dispose();
            events.Dispose();
        }

        [Theory]
        [InlineData("RS", GlobalVariables.RobotType.RS_robot)]
        [InlineData("RX", GlobalVariables.RobotType.RX_robot)]
        public void Find_robot_on_a_port_connects_and_starts_communication(string family, GlobalVariables.RobotType robot_type)
        {
            robot = new RobotStandIn(family);

            Search(RobotStandIn.Port_name);

            Assert.NotNull(Wait_for_robot(events, robot_type));
            Assert.True(events.Wait<EepromStringResponseEvent>().Success);
            // Start_robot_communication: GSM parameter, debug bitmap, telemetry, first strings, periodic jobs
            Assert.Contains(events.All<EepromParameterResponseEvent>(), e => e.Param_index == 2 && e.Param_value == 1);
            // The first answer on the port the robot was found on is taken: the GSM parameter is asked once
            Assert.Single(robot.Requests("Eeprom_param_get", 2), "0002fe");
            Assert.Equal(0u, Manager.robot_debug_bitmap);
            Assert.NotEmpty(events.All<TelemetryResponseEvent>());
            GlobalVariables.RobotConfigurationInfo info = Manager.Get_robot_info();
            Assert.Equal(family + "0001234", info.Robot_serial_number);
            Assert.Equal(robot_type == GlobalVariables.RobotType.RS_robot ? 301 : 520, info.Software_release_id);
            Assert.False(Manager.Search_robot_enable);
            Assert.True(Manager.Robot_connection_enable && Manager.Robot_connector_keep_alive_enable &&
                        Manager.Robot_reset_sleep_counter_enable && Manager.Robot_get_messages_enable);
            Assert.Equal(2000, Manager.Robot_Check_connection_time);
        }

        [Fact]
        public void A_lost_robot_is_detected_and_searched_for_again()
        {
            robot = new RobotStandIn("RS");
            Search(RobotStandIn.Port_name);
            Assert.NotNull(Wait_for_robot(events, GlobalVariables.RobotType.RS_robot));
            Manager.Robot_check_connection(true, 100);

            using (EventLog after_stop = new EventLog())
            {
                robot.Stop();
                Assert.NotNull(after_stop.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.None));
            }
            Assert.True(Manager.Search_robot_enable);
            Assert.Null(Manager.Get_robot_info());

            // The search goes on: the robot comes back as another family
            using (EventLog after_start = new EventLog())
            {
                robot.Start("RC");
                Assert.NotNull(Wait_for_robot(after_start, GlobalVariables.RobotType.RC_robot));
                Assert.IsType<RcAPI>(Manager.Robot_api);
            }
        }

        [Fact]
        public void A_short_silence_is_recovered_without_losing_the_robot()
        {
            robot = new RobotStandIn("RS");
            Search(RobotStandIn.Port_name);
            Assert.NotNull(Wait_for_robot(events, GlobalVariables.RobotType.RS_robot));
            Manager.Robot_check_connection(true, 100);

            using (EventLog after_pause = new EventLog())
            {
                // The check misses the robot; the recovery rounds (7 of 150 ms) find it again
                robot.Pause(400).Wait();
                Thread.Sleep(1500);
                Assert.Empty(after_pause.All<ConnectedRobotChangeEvent>());
            }
            Assert.NotNull(Manager.Get_robot_info());
        }

        [Theory]
        [InlineData(GlobalVariables.RobotType.RS_robot, 19200)]
        [InlineData(GlobalVariables.RobotType.RX_robot, 57600)]
        public void Robot_params_set_the_family_port_and_baud_rate(GlobalVariables.RobotType robot_type, int baud_rate)
        {
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Set_robot_params(robot_type, RobotStandIn.Port_names[1]);

            Assert.Equal(robot_type, Manager.Robot_api.Robot_type);
            Assert.Equal(RobotStandIn.Port_names[1], Manager.Get_com_setting());
            Assert.Equal(baud_rate, ((ComPort)Manager.Robot_api.Communication_device).Baud_rate());

            // The new API is the robot device; with no family it keeps its own and takes the port
            Manager.Change_com_port(GlobalVariables.DeviceType.Robot, RobotStandIn.Port_names[2]);
            Assert.Equal(RobotStandIn.Port_names[2], Manager.Get_com_setting());
            Manager.Set_robot_params(GlobalVariables.RobotType.None, RobotStandIn.Port_names[3]);
            Assert.Equal(RobotStandIn.Port_names[3], Manager.Get_com_setting());
            Assert.Equal(baud_rate, ((ComPort)Manager.Robot_api.Communication_device).Baud_rate());
        }

        [Fact]
        public void A_port_that_does_not_exist_finds_nothing()
        {
            Search("/dev/ttyUSB_none");

            Thread.Sleep(1000);
            Assert.All(events.All<ConnectedRobotChangeEvent>(), e => Assert.Equal(GlobalVariables.RobotType.None, e.Robot_type));
            Assert.Null(Manager.Get_robot_info());
            Assert.True(Manager.Search_robot_enable);
        }

        [Fact]
        public void Auto_scans_the_ports_wmi_lists_and_the_search_goes_on()
        {
            robot = new RobotStandIn("RS");
            Search("Auto");

            // WMI lists only COMn ports, so this machine's ports are not scanned
            Manager.Get_all_ports();
            Assert.Empty(events.Wait<ServerSettingEvent>(e => e.Server_com_ports != null).Server_com_ports);
            Assert.Null(Wait_for_robot(events, GlobalVariables.RobotType.RS_robot, 500));

            Manager.Find_robot(true, RobotStandIn.Port_name);
            Assert.NotNull(Wait_for_robot(events, GlobalVariables.RobotType.RS_robot));
        }

        [Fact]
        public void The_connect_wait_time_bounds_the_wait_for_the_robot_configuration()
        {
            // The robot misses the first request: the first try waits out the whole wait time
            robot = new RobotStandIn("RS", options: "--lose=Robot_configuration");
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Set_connect_robot_wating_time(1000);
            Stopwatch stopwatch = Stopwatch.StartNew();
            Search(RobotStandIn.Port_name, false);

            Assert.NotNull(events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RS_robot));
            Assert.InRange(stopwatch.ElapsedMilliseconds, 1000, 5000);
            Assert.NotNull(Wait_for_robot(events, GlobalVariables.RobotType.RS_robot));
        }

        [Fact]
        public void Ports_change_close_and_reopen()
        {
            robot = new RobotStandIn("RS");
            Search(RobotStandIn.Port_name);
            Assert.NotNull(Wait_for_robot(events, GlobalVariables.RobotType.RS_robot));
            CommunicationType port = Manager.Robot_api.Communication_device;
            Assert.Equal(RobotStandIn.Port_name, Manager.Get_com_setting());
            Assert.Contains(((ComPort)port).Baud_rate().ToString(), Manager.Get_Baud_rate_List());

            Manager.Close_com_port(true);
            Assert.False(port.Is_open());
            Manager.Close_com_port(false);
            // The connection thread, woken again, may take the port for a moment
            Assert.True(SpinWait.SpinUntil(port.Is_open, 5000));

            // (each port object made publishes its list too; this one is the last)
            Manager.Get_all_ports(GlobalVariables.DeviceType.Robot);
            Assert.Contains(RobotStandIn.Port_name, events.All<ServerSettingEvent>().Last().Server_com_ports);

            Manager.Change_com_port(GlobalVariables.DeviceType.Robot, RobotStandIn.Port_names[1]);
            Assert.Equal(RobotStandIn.Port_names[1], Manager.Get_com_setting());
            Assert.True(port.Is_open());
        }

        [Fact]
        public void A_new_robot_gets_its_family_api_and_its_port_goes_first_in_the_last_used_ports()
        {
            robot = new RobotStandIn("RX");
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            ConnectedRobot.Settings_read_over();
            Manager.last_mainboard_serial = null;
            Manager.Debug_file_name = null;
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Robot test", "1");
            Manager.Find_robot(true, RobotStandIn.Port_name);

            Assert.NotNull(Wait_for_robot(events, GlobalVariables.RobotType.RX_robot));
            Assert.IsType<RxAPI>(Manager.Robot_api);
            // Its settings are read once the start of the communication is over, all of them (the
            // periodic jobs parked: on a busy machine their answers would hold up the robot's)
            ConnectedRobot.Periodic(false);
            Assert.True(events.Wait<EepromParametersResponseEvent>(e => e.All_params_requested && !e.Get_settings_init, 20000).All_params_returned);
            Assert.Contains(GlobalVariables.Eeprom_param_values, parameter => parameter.Parameter_name == "API_EEPROM_PARAM_ID_ROBOT_MODEL_ID");
            Assert.Equal(RobotStandIn.Port_name, Properties.Settings.Default.Last_used_com_ports[0]);
        }
    }
}

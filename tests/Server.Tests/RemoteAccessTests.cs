using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Remote access over HTTP: a session through the remote-access relay (stubs/servers/remote_access.py)
    /// to an RC robot at a station, whose line is the second stand-in port; the serial search is
    /// set to the robot's port, with no robot there.
    /// </summary>
    public class RemoteAccessTests : IDisposable
    {
        private const string STATION = "Station-1";
        private const string ROBOT_SERIAL = "RC0001234";
        private readonly EventLog events = new EventLog();
        private readonly RobotStandIn station_robot = new RobotStandIn("RC", port_name: RobotStandIn.Port_names[1]);
        private RobotStandIn serial_robot;
        private StandInProcess relay;

        public RemoteAccessTests()
        {
            Start_relay();
            ConnectedRobot.Same_robot();
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Remote test", "1");
            // The serial search is set to the robot's port and stopped, its pass over, as before
            // a remote session opens: a pass still running would find the remote robot as a
            // serial one once the session is open
            Manager.Find_robot(true, RobotStandIn.Port_name);
            Manager.Find_robot(false);
            Thread.Sleep(1000);
        }

        private void Start_relay()
        {
            relay = StandInProcess.Script(Path.Combine("servers", "remote_access.py"), null, "Robotoolsramain.synodor.example", "80", STATION + "=" + RobotStandIn.Port_names[1]);
        }

        private void Stop_relay()
        {
            relay?.Dispose();
            relay = null;
        }

        public void Dispose()
        {
            // The connection thread is parked while the session is still up: a pass asking the
            // remote robot then gets its answers, and no late "robot lost" hits the next test
            ConnectedRobot.Periodic(false);
            Manager.Remote_access(false, string.Empty, string.Empty);
            ConnectedRobot.Settings_read_over();
            ConnectedRobot.Let_go();
            Stop_relay();
            station_robot.Dispose();
            serial_robot?.Dispose();
            events.Dispose();
        }

        private RemoteAccessEvent Wait_for_session(EventLog log)
        {
            return log.Wait<RemoteAccessEvent>(e => !e.Is_update_setting_proccess, 10000);
        }

        /// <summary>
        /// The RS robot found on the serial port, once its communication has started (the first
        /// strings); null if it was not found.
        /// </summary>
        private static ConnectedRobotChangeEvent Wait_for_serial_robot(EventLog log)
        {
            ConnectedRobotChangeEvent change = log.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RS_robot &&
                                                                                        e.Connection_type == GlobalVariables.ConnectionType.Serial_port, 20000);
            if (change != null) Assert.NotNull(log.Wait<EepromStringResponseEvent>(e => e.Success, 20000));
            return change;
        }

        [Fact]
        public void A_remote_session_reaches_the_robot_reads_its_settings_and_a_stop_returns_to_the_serial_search()
        {
            Manager.Remote_access(true, ROBOT_SERIAL, STATION);

            RemoteAccessEvent session = Wait_for_session(events);
            Assert.True(session.Is_connected);
            Assert.Equal((STATION, ROBOT_SERIAL), (session.Station_name, session.Robot_serial_number));
            Assert.True(session.Session_id > 0);
            Assert.Equal(session.Session_id, Properties.Settings.Default.Remote_access_session_id);
            Assert.Equal(STATION, Properties.Settings.Default.Remote_access_staion_name);
            Assert.NotNull(events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RC_robot &&
                                                                       e.Connection_type == GlobalVariables.ConnectionType.Http_client, 10000));

            // The connection handler reads the strings and parameters, each step reported
            Assert.True(events.Wait<EepromParametersResponseEvent>(e => e.All_params_requested && !e.Get_settings_init, 20000).All_params_returned);
            Assert.Contains(events.All<RemoteAccessEvent>(), e => e.Is_update_setting_proccess && e.Is_connected && e.User_message == "Recive EEprom Strings: 3/3");
            Assert.Contains(events.All<RemoteAccessEvent>(), e => e.Is_update_setting_proccess && e.User_message.StartsWith("Get EEprom Default Param: "));
            Assert.Contains(events.All<RemoteAccessEvent>(), e => e.Is_update_setting_proccess && e.User_message.StartsWith("Get EEprom Param: "));
            Assert.True(events.Wait<EepromStringResponseEvent>().Success);
            Assert.Equal(ROBOT_SERIAL, Manager.Get_robot_info().Robot_serial_number);

            using (EventLog after_stop = new EventLog())
            {
                Manager.Remote_access(false, string.Empty, string.Empty);
                Assert.NotNull(after_stop.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.None));
                Assert.True(Manager.Search_robot_enable);

                // The serial search goes on where it was, for the robot last seen
                ConnectedRobot.Same_robot();
                serial_robot = new RobotStandIn("RS");
                Assert.NotNull(Wait_for_serial_robot(after_stop));
            }
        }

        [Fact]
        public void The_incoming_timer_settings_bound_the_wait_for_the_remote_robot()
        {
            Manager.Remote_access(true, ROBOT_SERIAL, STATION);
            HttpClientDevice device = (HttpClientDevice)Manager.Robot_api.Communication_device;
            try
            {
                Manager.Set_incoming_timer_interval(2, 0, -1);
                Assert.True(Wait_for_session(events).Is_connected);
                Assert.Null(events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RC_robot, 2000));

                // -1 keeps a setting
                Manager.Set_incoming_timer_interval();
                Assert.Equal((2, 0), (device.Get_http_server_type(), device.Robot_get_configuration_wait_time));

                Manager.Set_incoming_timer_interval(-1, 1000, 20);
                Assert.NotNull(events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RC_robot, 10000));
                // The settings read that follows is over before the session ends
                Assert.NotNull(events.Wait<EepromParametersResponseEvent>(e => e.All_params_requested && !e.Get_settings_init, 20000));
            }
            finally
            {
                Manager.Set_incoming_timer_interval(0, 1000, 50);
            }
        }

        [Theory]
        [InlineData("Station-9", true, "Station Station-9 is not connected")]
        [InlineData(STATION, false, "Connection refused")]
        public void A_session_the_server_does_not_open_is_reported_and_the_serial_search_goes_on(string station, bool relay_up, string reason)
        {
            if (!relay_up) Stop_relay();
            int last_session_id = Properties.Settings.Default.Remote_access_session_id;

            Manager.Remote_access(true, ROBOT_SERIAL, station);

            RemoteAccessEvent session = Wait_for_session(events);
            Assert.False(session.Is_connected);
            Assert.Equal((station, ROBOT_SERIAL, last_session_id), (session.Station_name, session.Robot_serial_number, session.Session_id));
            Assert.Contains(reason, events.Wait<UserMessageEvent>(e => e.Header == "Remote Access").Message);

            ConnectedRobot.Same_robot();
            serial_robot = new RobotStandIn("RS");
            Assert.NotNull(Wait_for_serial_robot(events));
        }

        [Theory]
        [InlineData("", STATION)]
        public void A_session_without_robot_serial_or_station_asks_for_them(string robot_serial, string station)
        {
            Manager.Remote_access(true, robot_serial, station);

            UserMessageEvent message = events.Wait<UserMessageEvent>(e => e.Header == "Remote Access");
            Assert.Equal("Please enter a vaild robot serial and station name", message.Message);
            Assert.Empty(events.All<RemoteAccessEvent>());

            // No session opened: the serial search goes on
            ConnectedRobot.Same_robot();
            serial_robot = new RobotStandIn("RS");
            Assert.NotNull(Wait_for_serial_robot(events));
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The Priority ERP stand-in (stubs/servers/priority.py) at the address the service's host name
    /// has in stubs/robot/hosts; Calls holds the line it prints for each call.
    /// </summary>
    public sealed class PriorityStandIn : IDisposable
    {
        public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();
        private StandInProcess process;

        public PriorityStandIn()
        {
            Start();
        }

        public void Start()
        {
            Uri service = new Uri(GlobalVariables.PRIORITY_SERVICE_URL);
            while (Calls.TryTake(out _)) { }
            process = StandInProcess.Script(Path.Combine("servers", "priority.py"), Calls.Add, Dns.GetHostAddresses(service.Host)[0].ToString(), service.Port.ToString());
        }

        /// <summary>
        /// The next call the stand-in reports, null if none came within the time.
        /// </summary>
        public string Next_call(int timeout_ms = 5000)
        {
            return Calls.TryTake(out string call, timeout_ms) ? call : null;
        }

        public void Signal(string signal)
        {
            process.Signal(signal);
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

    /// <summary>
    /// The Priority ERP calls as Manager makes them: mainboard replacement on the robot stand-in,
    /// the stolen-robot check, the mainboard-version update of the online update check.
    /// </summary>
    public class PriorityTests : IClassFixture<PriorityStandIn>, IDisposable
    {
        private readonly PriorityStandIn priority;
        private readonly EventLog events = new EventLog();
        private readonly List<GlobalVariables.SoftwareVerions> software_versions = GlobalVariables.Software_version_table;
        private readonly GlobalVariables.RobotConfigurationInfo robot_info = Manager.Robot_info;
        private RobotStandIn robot;

        public PriorityTests(PriorityStandIn priority)
        {
            this.priority = priority;
            while (priority.Next_call(0) != null) { }
        }

        /// <summary>
        /// The start's calls for a robot of the family on the stand-in port, the software version it
        /// runs loaded (its release, mainboard and test id).
        /// </summary>
        private void Connect(string family, GlobalVariables.RobotType robot_type, int release, int mainboard)
        {
            ConnectedRobot.Settings_read_over();
            robot = new RobotStandIn(family);
            // No robot seen before: the found robot is no robot change (which would also read all
            // settings and check the notifications in the background)
            Manager.Robot_info = new GlobalVariables.RobotConfigurationInfo();
            Manager.last_mainboard_serial = string.Empty;
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, robot_type);
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Priority test", "1");
            Manager.Debug_file_name = null;
            Manager.Find_robot(true, RobotStandIn.Port_name);
            Assert.NotNull(events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == robot_type));
            // The start of the communication, which turns the jobs below on, ends naming the debug file
            Assert.True(SpinWait.SpinUntil(() => Manager.Debug_file_name != null, 20000));
            // Connection checks and periodic telemetry off: their answers would wake the reads of the
            // tests, which take any answer as theirs
            Manager.Robot_check_connection(false);
            Manager.Robot_enable_telemetry(false);
            // The telemetry that carries the software test id may come after the first strings
            SpinWait.SpinUntil(() => Manager.Robot_info.Software_test_id != 0, 2000);
            GlobalVariables.Software_version_table = new List<GlobalVariables.SoftwareVerions> { new GlobalVariables.SoftwareVerions {
                Robot_type = (int)robot_type, Mainboard_versions = new List<int> { mainboard }, software_version_release_id = release,
                software_version_test_id = Manager.Robot_info.Software_test_id } };
        }

        private MainboardReplecementEvent Replace(string serial_number)
        {
            using (EventLog log = new EventLog())
            {
                Manager.Robot_mainboard_replacement(serial_number);
                return log.Wait<MainboardReplecementEvent>(timeout_ms: 0);
            }
        }

        public void Dispose()
        {
            ConnectedRobot.Let_go();
            robot?.Dispose();
            events.Dispose();
            GlobalVariables.Software_version_table = software_versions;
            Manager.Robot_info = robot_info;
            Manager.Network_connection = false;
        }

        [Theory]
        [InlineData("RS", GlobalVariables.RobotType.RS_robot, 301, 2, "RS0009876", 2u, "4. Tilt Calibration.")]
        [InlineData("RX", GlobalVariables.RobotType.RX_robot, 520, 4, "RX0005555", 5u, "1. Drive Calibration.")]
        public void Mainboard_replacement_writes_the_serial_and_software_version_the_erp_gives(string family, GlobalVariables.RobotType robot_type,
            int release, int mainboard, string serial_number, uint software_version, string last_note)
        {
            Connect(family, robot_type, release, mainboard);

            MainboardReplecementEvent result = Replace(serial_number);

            Assert.StartsWith("Mainboard Replacement procedure Finished Successfully.", result.Message);
            Assert.EndsWith(last_note, result.Message.TrimEnd());
            // The ERP took the new board the robot reports
            Assert.Contains("mainboard_serial_number=MB" + family + "77001", priority.Next_call());
            Assert.Equal(serial_number, Manager.Get_robot_info().Robot_serial_number);
            Assert.Equal(software_version, Manager.Get_robot_eeprom_parameter_value_by_index(1));
            // RX: the model id follows the software version (5 gives 4)
            if (robot_type == GlobalVariables.RobotType.RX_robot)
                Assert.Equal(4, Manager.Get_robot_eeprom_parameter_value_by_index(8));
        }

        [Theory]
        // The ERP refuses, or does not answer: nothing is written
        [InlineData(true, "Replacement procedure was: Unsuccessful - robot RS0006666 is reported stolen")]
        [InlineData(false, "")]
        public void Mainboard_replacement_the_erp_does_not_allow_writes_nothing(bool erp_up, string message)
        {
            Connect("RS", GlobalVariables.RobotType.RS_robot, 301, 2);
            if (!erp_up) priority.Stop();
            try
            {
                Assert.Equal((message, false, false), Unpack(Replace("RS0006666")));
            }
            finally
            {
                if (!erp_up) priority.Start();
            }
            Assert.Equal(301, Manager.Get_robot_eeprom_parameter_value_by_index(1));
            Assert.Equal("RS0001234", Manager.Get_robot_info().Robot_serial_number);
        }

        [Theory]
        // No loaded versions; a newer version pending; no robot (the update check fails first)
        [InlineData(true, 301, false, "there is no Connection to the sql server or local DB", true, false)]
        [InlineData(true, 300, true, "", false, true)]
        [InlineData(false, 301, true, "Proccess has failed, Try again.", true, false)]
        public void Mainboard_replacement_stops_at_the_update_check(bool connected, int loaded_release, bool loaded, string message, bool check_fail, bool have_update)
        {
            Manager.Robot_info = new GlobalVariables.RobotConfigurationInfo
            {
                Is_connected = connected, Robot_type = GlobalVariables.RobotType.RS_robot, Mainboard_version = 2, Software_release_id = 301, Software_test_id = 7,
            };
            GlobalVariables.Software_version_table = !loaded ? null : new List<GlobalVariables.SoftwareVerions> { new GlobalVariables.SoftwareVerions {
                Robot_type = 1, Mainboard_versions = new List<int> { 2 }, software_version_release_id = loaded_release, software_version_test_id = 7 } };

            Assert.Equal((message, check_fail, have_update), Unpack(Replace("RS0009876")));
            Assert.Null(priority.Next_call(0));
        }

        [Fact]
        public void Mainboard_replacement_stops_when_the_mainboard_serial_cannot_be_read()
        {
            Connect("RS", GlobalVariables.RobotType.RS_robot, 301, 2);
            Task silence = robot.Pause(6000);

            Assert.Equal(("eeprom get problem - Check communication with robot", false, false), Unpack(Replace("RS0009876")));
            Assert.Null(priority.Next_call(0));
            silence.Wait();
        }

        [Fact]
        public void Mainboard_replacement_stops_when_the_robot_does_not_take_the_serial()
        {
            Connect("RS", GlobalVariables.RobotType.RS_robot, 301, 2);
            using (EventLog log = new EventLog())
            {
                // The ERP holds its answer until the robot has gone silent after the mainboard serial read
                priority.Signal("STOP");
                Task replacement = Task.Run(() => { Manager.Robot_mainboard_replacement("RS0009876"); });
                Task silence = Task.CompletedTask;
                try
                {
                    Assert.NotNull(log.Wait<EepromStringResponseEvent>());
                    silence = robot.Pause(1500);
                }
                finally
                {
                    priority.Signal("CONT");
                }
                Assert.True(replacement.Wait(5000));
                silence.Wait();

                Assert.Equal(("eeprom set problem - Check communication with robot", false, false), Unpack(log.Wait<MainboardReplecementEvent>(timeout_ms: 0)));
            }
        }

        [Fact]
        public void Notifications_check_asks_the_erp_whether_the_robot_is_stolen()
        {
            Connect("RS", GlobalVariables.RobotType.RS_robot, 301, 2);

            Manager.Check_for_notifications();
            Assert.Equal("Check_stolen_robot_flag serial_number=RS0001234 -> 'RS0001234\\nN'", priority.Next_call());

            // A robot the ERP flags: the user is told once
            Manager.Clear_notification();
            Manager.Robot_info.Robot_serial_number = "RS0006666";
            Manager.Check_for_notifications();
            Manager.Check_for_notifications();
            Assert.Equal("Check_stolen_robot_flag serial_number=RS0006666 -> 'RS0006666\\nY'", priority.Next_call());
            Assert.NotNull(priority.Next_call());
            Thread.Sleep(300);
            Assert.Single(events.All<UserNotificationEvent>(), e => e.Notification_message == "The robot is reported stolen");
        }

        [Fact]
        public void Online_update_check_records_the_robot_mainboard_in_the_erp()
        {
            Connect("RS", GlobalVariables.RobotType.RS_robot, 301, 2);
            Manager.Network_connection = true;

            Manager.Check_for_software_update();

            SoftwareUpdatesEvent answer = events.Wait<SoftwareUpdatesEvent>();
            Assert.Equal("Priority: mainboard MBRS77001 version 2 recorded for RS0001234", answer.Error_message);
            Assert.False(answer.Check_Fail || answer.Have_update);
        }

        private static (string, bool, bool) Unpack(MainboardReplecementEvent result)
        {
            return (result.Message, result.Check_fail, result.Have_update);
        }
    }
}

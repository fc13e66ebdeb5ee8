using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Telemetry and analog data, robot messages, commands and the ROM CRC check, against the robot
    /// stand-in.
    /// </summary>
    public class RobotCommandsTests
    {
        /// <summary>
        /// Looks up the A2d message id, then the parameter index the event's dictionary gives for
        /// the name, and returns that parameter's value.
        /// </summary>
        private static long Analog(AnalogDataResponseEvent analog, string name)
        {
            return analog.Response_info[Manager.Get_api_message_id("A2d")].api_parameters[analog.Analog_data_dictionary[name]].parameter;
        }

        [Fact]
        public void Telemetry_and_analog_data_come_once_and_periodically()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            using var events = new EventLog();

            // Once now, then every 200 ms (the default period), as the start of the communication asks;
            // analog data every 100 ms
            Manager.Robot_enable_telemetry(true, 0);
            // Single holds only if the immediate telemetry answer has arrived by the time the call
            // returns, before the periodic jobs run.
            Assert.Single(events.All<TelemetryResponseEvent>());
            Manager.Robot_enable_analog_data(true, 100);
            ConnectedRobot.Periodic(true);
            Thread.Sleep(1000);
            ConnectedRobot.Periodic(false);

            // About 5 telemetry answers fit in one second at 200 ms; the range 3–8 allows for
            // timing. Analog data at 100 ms gives about 10, checked within 3–12.
            Assert.InRange(events.All<TelemetryResponseEvent>().Count, 3, 8);
            TelemetryResponseEvent telemetry = events.All<TelemetryResponseEvent>().Last();
            Assert.Equal(87, telemetry.Response_info[Manager.Get_api_message_id("Telemetry")].api_parameters[telemetry.Telemetry_data_dictionary["wire_signal"]].parameter);
            Assert.Equal(25600, Manager.Get_robot_telemetry_by_index(1, true));
            Assert.Equal(7, Manager.Get_robot_info().Software_test_id);
            Assert.InRange(events.All<AnalogDataResponseEvent>().Count, 3, 12);
            Assert.Equal(2560, Analog(events.All<AnalogDataResponseEvent>().Last(), "battery_voltage"));
        }

        [Theory]
        [InlineData("3,0,5", "Rain detected", "", "Stopped by user")]
        [InlineData("0,4,0", "", "Mow motor overheat", "")]
        public void Robot_messages_become_notifications_once_until_cleared(string robot_messages, string user_message, string system_failure, string stop_reason)
        {
            // The global message table is swapped for three RC entries and restored in finally.
            List<GlobalVariables.RobotUserMessageType> messages_table = GlobalVariables.Robot_user_messages;
            // Ids 3, 4 and 5 map one message to each type. For "3,0,5", id 0 matches no entry, so
            // the expected list is ("Rain detected", "", "") and ("", "", "Stopped by user").
            GlobalVariables.Robot_user_messages = new List<GlobalVariables.RobotUserMessageType>
            {
                new GlobalVariables.RobotUserMessageType { Robot_type = GlobalVariables.RobotType.RC_robot, Message_type = GlobalVariables.RobotMessageType.User_message, Message_id = 3, Message = "Rain detected" },
                new GlobalVariables.RobotUserMessageType { Robot_type = GlobalVariables.RobotType.RC_robot, Message_type = GlobalVariables.RobotMessageType.System_failure, Message_id = 4, Message = "Mow motor overheat" },
                new GlobalVariables.RobotUserMessageType { Robot_type = GlobalVariables.RobotType.RC_robot, Message_type = GlobalVariables.RobotMessageType.Stop_reason, Message_id = 5, Message = "Stopped by user" },
            };
            try
            {
                using var robot = new ConnectedRobot(GlobalVariables.RobotType.RC_robot, "--messages=" + robot_messages);
                Manager.Clear_notification();
                using var events = new EventLog();
                // Non-clear notifications as sorted triples, so arrival order does not matter.
                Func<IEnumerable<(string, string, string)>> shown = () => events.All<UserNotificationEvent>().Where(e => !e.Clear)
                                                                                .Select(e => (e.Robot_message, e.Robot_system_failure, e.Robot_stop_reson)).OrderBy(e => e);
                // Drops the all-empty triples; for "0,4,0" only the system failure remains.
                var expected = new[] { (user_message, "", ""), ("", system_failure, ""), ("", "", stop_reason) }
                               .Where(message => message != ("", "", "")).OrderBy(e => e).ToList();

                // Asked twice, shown once; once more after a clear
                Manager.Robot_get_user_messages_enable(null, 0);
                // The second request must not show the same messages a second time.
                Manager.Robot_get_user_messages_enable(null, 0);
                robot.Stand_in.Requests("user_message", 2);
                SpinWait.SpinUntil(() => shown().SequenceEqual(expected), 2000);
                // The extra 300 ms lets a duplicate arrive before the assertion would miss it.
                Thread.Sleep(300);
                Assert.Equal(expected, shown());
                // After a clear, the same messages are shown again, so the count doubles to 2 ×
                // expected.
                Manager.Clear_notification();
                Manager.Robot_get_user_messages_enable(null, 0);
                robot.Stand_in.Requests("user_message", 3);
                SpinWait.SpinUntil(() => shown().Count() == 2 * expected.Count, 2000);
                Thread.Sleep(300);
                Assert.Equal(expected.Concat(expected).OrderBy(e => e), shown());
                Manager.Send_notifications("Robot serviced");
                Manager.Send_notifications("Robot serviced");
                // Sending the same notification twice yields one event.
                Assert.Single(events.All<UserNotificationEvent>(), e => e.Notification_message == "Robot serviced");
            }
            finally
            {
                GlobalVariables.Robot_user_messages = messages_table;
            }
        }

        [Fact]
        public void Commands_the_robot_answers()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            short height = ConnectedRobot.Id("MOWING_HEIGHT");
            // The height is set to 70 so that the factory default can be seen bringing it back to
            // 40.
            Assert.True(Manager.Set_robot_eeprom_param(height, 70, true));

            Manager.Robot_factory_default(RobotAPI.FactoryDefaultType.Factory_default_software, true, Manager.LONG_TIME_FOR_ROBOT_RESPONSE, true);
            Assert.True(robot.Events.Wait<FactoryDefaultEvent>().Success);
            Assert.Equal(40, ConnectedRobot.Parameter("MOWING_HEIGHT"));

            // With the wake-up: the robot restarts and answers the dummy message after it
            Assert.True(Manager.Robot_reset(true, true));
            Assert.NotEmpty(robot.Stand_in.Requests("Dummy", timeout_ms: 0));
            Assert.True(Manager.Robot_reset(false, true));
            // Without the wake-up, a 100 ms dummy fails until the robot's response is awaited;
            // after that, a dummy with the default timeout succeeds.
            Assert.False(Manager.Robot_dummy(100));
            Manager.Wait_for_robot_response();
            Assert.NotNull(robot.Events.Wait<RobotResponseEvent>());
            Assert.True(Manager.Robot_dummy());

            // A raw API call sets the same parameter to 77. A returned array longer than one
            // element counts as an answer.
            Assert.True(Manager.Robot_api_message("Eeprom_param_set", new List<uint> { 77 }, height, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id, true).Length > 1);
            Assert.Equal(77, ConnectedRobot.Parameter("MOWING_HEIGHT"));
        }

        [Fact]
        public void Commands_the_robot_carries_out()
        {
            // Saved so the finally block can restore the caller's sleep mode.
            bool sleep_mode = Manager.Robot_sleep_mode_enable;
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            using var events = new EventLog();

            Manager.Robot_fake_button_press(2);
            Manager.Cancel_diagnostic_proccess();
            Manager.Robot_drive_motors_enable(1, 0, 10, 20);
            Manager.Robot_mow_motors_enable(60, 30, 30, 1, 1);
            Manager.Robot_remote_control(true, false, true, true, false);
            Manager.Final_test_enable();
            Manager.Set_robot_date_time();
            Manager.Robot_enable_keep_alive(true, 0);
            Manager.Robot_reset_sleep_counter(true, 0);
            Assert.True(Manager.Robot_miscellaneous("bluetooth_device_name", new List<byte> { 1 }, true));
            // Clears the cancel flag so later tests do not start canceled.
            Testing.Test_canceled = false;

            Assert.Equal(new[] { "02fe", "01fe" }, robot.Stand_in.Requests("Fake_button_press", 2));
            // The arguments appear as hex bytes in order: 1, 0, 10, 20 give "01000a14".
            Assert.Equal(new[] { "01000a14" }, robot.Stand_in.Requests("drive_motor"));
            // 60, 30, 30, 1, 1 give "003c1e1e0101".
            Assert.Equal(new[] { "003c1e1e0101" }, robot.Stand_in.Requests("Mow_motor"));
            Assert.Equal(new[] { "640000" }, robot.Stand_in.Requests("remote_control"));
            Assert.Equal(new[] { "" }, robot.Stand_in.Requests("Final_test_enable"));
            DateTime now = DateTime.Now;
            // The date is sent after "0000" as two hex digits each for day and month, then four
            // for the year.
            Assert.StartsWith($"0000{now.Day:x2}{now.Month:x2}{now.Year:x4}", robot.Stand_in.Requests("external_data").Single());
            // (a sleep counter reset of the connection's start may come in between)
            Assert.Equal(new[] { "000000", "0000", "000301" }, robot.Stand_in.Requests("Miscellaneous", 3).Distinct());

            // The motors run: their currents; the sleep counter resets come every 100 ms, none in sleep mode
            try
            {
                // Sleep mode off, so the 100 ms sleep counter resets are sent.
                Manager.Enable_robot_sleep_mode(false);
                Manager.Robot_reset_sleep_counter(true, 100);
                Manager.Robot_enable_analog_data(true, 100);
                ConnectedRobot.Periodic(true);
                // Waits for the analog event whose left, right and mow currents read 30, 60 and
                // 120.
                Assert.NotNull(events.Wait<AnalogDataResponseEvent>(analog => (Analog(analog, "left_motor_current"), Analog(analog, "right_motor_current"),
                                                                              Analog(analog, "mow_motor_current")) == (30, 60, 120)));
                Assert.True(robot.Stand_in.Requests("Miscellaneous", 6).Count >= 6);
                Manager.Enable_robot_sleep_mode(true);
                // Lets resets already in flight arrive before counting, so the 500 ms window must
                // then add none.
                Thread.Sleep(300);
                int resets = robot.Stand_in.Requests("Miscellaneous").Count;
                Thread.Sleep(500);
                Assert.Equal(resets, robot.Stand_in.Requests("Miscellaneous").Count);
            }
            finally
            {
                Manager.Enable_robot_sleep_mode(sleep_mode);
            }
        }

        /// <summary>
        /// 42442 is expected to pass and 1234 to fail.
        /// </summary>
        [Theory]
        [InlineData(42442, true)]
        [InlineData(1234, false)]
        public void The_rom_crc_is_checked_against_the_expected_one(int expected_crc, bool pass)
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            // As the update check sets it from the robot's software version row (the RS stand-in's ROM CRC)
            Manager.Robot_info.Rom_crc = expected_crc;
            try
            {
                Manager.Robot_check_rom_crc();
                Assert.Equal(pass, robot.Events.Wait<RomCrcTestEvent>().Pass);
            }
            finally
            {
                // Set back to null so later tests see an unknown CRC.
                Manager.Robot_info.Rom_crc = null;
            }
        }

        [Fact]
        public void An_unknown_rom_crc_is_reported_without_asking_the_robot()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);

            Manager.Robot_check_rom_crc();

            Assert.Empty(robot.Stand_in.Requests("rom_memory_test", 1, 1000));
            Assert.Equal("Unknown Rom CRC", robot.Events.All<RomCrcTestEvent>().Single().Message);
        }
    }
}

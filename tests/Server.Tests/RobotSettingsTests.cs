/*
 * Tests the connected robot's EEPROM parameters and strings: reading them with their defaults and
 * names, writing them, and saving them to files and loading them back. They also cover lawn
 * options, a zone program on RS robots and a weekly schedule on RX robots, and the operation and
 * battery logs with their erasure. Expected values are those the robot process starts with; after
 * a write, ConnectedRobot.Parameter reads the robot's value back. The last two theories pass fault
 * options to the robot process and check how the packet reader and writer react to short, lost,
 * mismatched or corrupt answers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The robot's settings read and written, saved to files and loaded back, its lawn options and
    /// logs, and the packet rules the reads rest on, against the robot stand-in (whose EEPROM is
    /// stubs/robot/robot.py's).
    /// </summary>
    public class RobotSettingsTests
    {
        /// <summary>
        /// Turns a table into strings, row by row; DBNull cells become "" because DBNull.ToString
        /// returns an empty string.
        /// </summary>
        private static string[][] Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => row.ItemArray.Select(item => item.ToString()).ToArray()).ToArray();
        }

        [Fact]
        public void Get_settings_reads_strings_defaults_and_values_and_keeps_the_user_settings()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);

            // Reads every parameter and string and returns the response event.
            EepromParametersResponseEvent settings = robot.Get_settings();

            Assert.True(settings.All_params_returned);
            // Single also checks that the name occurs exactly once.
            GlobalVariables.APIEepromParameterType height = settings.Eeprom_param_values.Single(parameter => parameter.Parameter_name == "API_EEPROM_PARAM_ID_MOWING_HEIGHT");
            Assert.Equal((55, 40), (height.Parameter_value, height.Parameter_default_value));
            // The robot tells the id of its last parameter: the logs' last one, empty
            Assert.Equal(-1, settings.Eeprom_param_values.Last().Parameter_value);
            // The user settings take five values from the parameters just read, including the
            // mowing height of 55.
            Assert.Equal(new long[] { 2, 1, 55, 1, 1 }, GlobalVariables.User_settings_dictionary.Select(setting => setting.Param_value));
            // String id 2 is the robot name, as the names list in the next test shows.
            Assert.Equal("RS stand-in", Manager.Get_robot_eeprom_string_value_by_id(2));
        }

        [Fact]
        public void A_parameter_its_default_the_strings_and_the_names_come_from_the_robot()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            // The short name gives the parameter's index in the name list.
            short height = ConnectedRobot.Id("MOWING_HEIGHT");

            Assert.Equal(55, ConnectedRobot.Parameter("MOWING_HEIGHT"));
            // With true, the default is read instead of the value.
            Assert.Equal(40, ConnectedRobot.Parameter("MOWING_HEIGHT", true));
            // Reading the default also raises a parameter response event that carries the default,
            // 40.
            Assert.Contains(robot.Events.All<EepromParameterResponseEvent>(), e => e.Param_name == "API_EEPROM_PARAM_ID_MOWING_HEIGHT" && e.Param_value == 40);
            Assert.True(Manager.Get_robot_eeprom_parameter_by_index(height));
            Assert.Equal("MBRS77001", Manager.Get_robot_eeprom_string_value_by_id(1));

            // Full names add the "API_EEPROM_PARAM_ID_" prefix to the short names
            // ConnectedRobot.Id takes.
            Assert.Equal("API_EEPROM_PARAM_ID_MOWING_HEIGHT", Manager.Get_robot_eeprom_param_names()[height]);
            Assert.Equal("API_EEPROM_STRING_ID_ROBOT_NAME", Manager.Get_robot_eeprom_string_names()[2]);
            Assert.Equal("eeprom_param_id_number", Manager.Get_robot_miscellaneous_names()[1]);
            Assert.Equal("Telemetry", Manager.Get_robot_api_messages_names()[2]);
        }

        [Fact]
        public void Written_parameters_and_strings_are_what_the_robot_then_holds()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);

            // Each call returns true once the robot has acknowledged the write.
            Assert.True(Manager.Set_robot_eeprom_param(ConnectedRobot.Id("MOWING_HEIGHT"), 62, true));
            Assert.True(Manager.Set_robot_eeprom_param(ConnectedRobot.Id("RAIN_SENSOR_ENABLE"), 0));
            Assert.True(Manager.Set_robot_eeprom_string(2, "Front lawn"));
            // The GSM flag is written as the ENABLE_GSM parameter, so false reads back as 0.
            Assert.True(Manager.Robot_set_gsm_enable_flag(false));

            Assert.Equal(62, ConnectedRobot.Parameter("MOWING_HEIGHT"));
            Assert.Equal(0, ConnectedRobot.Parameter("RAIN_SENSOR_ENABLE"));
            Assert.Equal(0, ConnectedRobot.Parameter("ENABLE_GSM"));
            Assert.Equal("Front lawn", Manager.Get_robot_eeprom_string_value_by_id(2));
            // The string response event keys its info by message id; parameter 2 of the string-get
            // message holds the string just written.
            Assert.Equal("Front lawn", robot.Events.All<EepromStringResponseEvent>().Last().Response_info[Manager.Get_api_message_id("Eeprom_string_get")].api_parameters[2].parameter_string);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Saved_settings_load_back_into_the_robot(bool latest)
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            // The save below needs values that have already been read.
            robot.Get_settings();
            // Earlier saves are removed so that Single finds only this run's files.
            foreach (string old_file in Manager.Get_robot_settings_List().Values)
                File.Delete(old_file);
            // The dump name starts with the app folder, "Temp\" and the robot's serial; on this
            // host that whole text is one file name in the working directory.
            string eeprom_file_start = Manager.Application_local_folder_path + @"Temp\RS0001234 - ";
            foreach (string old_file in Directory.GetFiles(".").Where(file => Path.GetFileName(file).StartsWith(eeprom_file_start)))
                File.Delete(old_file);

            // The first call writes the EEPROM dump; the second writes the settings save listed by
            // Get_robot_settings_List.
            Assert.True(Manager.Save_robot_eeprom_to_file());
            Assert.True(Manager.Save_robot_setting());
            Dictionary<string, string> saved = Manager.Get_robot_settings_List();
            // An older save, whose name comes first
            string older = Path.Combine(Path.GetDirectoryName(saved.Values.Single()), "RS0001234 - 2000.01.01_00.00.00.csv");
            // If the load took the first file by name, the height would come back as 70.
            File.WriteAllText(older, "5,API_EEPROM_PARAM_ID_MOWING_HEIGHT,70");
            // Writing 70 means the load must visibly change the height back to the saved 55.
            Assert.True(Manager.Set_robot_eeprom_param(ConnectedRobot.Id("MOWING_HEIGHT"), 70, true));
            // Null asks for the latest save; otherwise the given file is loaded.
            Manager.Load_robot_settings(latest ? null : saved.Values.Single());

            Assert.True(robot.Events.Wait<LoadSettingsResultEvent>().Sucess);
            Assert.Equal(55, ConnectedRobot.Parameter("MOWING_HEIGHT"));
            // Saves are keyed by their time stamp, as in "2024.05.01_13.45.10".
            Assert.Matches(@"^\d{4}\.\d\d\.\d\d_\d\d\.\d\d\.\d\d$", saved.Keys.Single());
            // The third line of a settings save is "id,name,value" for the height.
            Assert.Equal("5,API_EEPROM_PARAM_ID_MOWING_HEIGHT,55", File.ReadAllLines(saved.Values.Single())[2]);
            string eeprom_file = Directory.GetFiles(".").Single(file => Path.GetFileName(file).StartsWith(eeprom_file_start));
            // Dump lines are "id,name,default,value", here 40 and 55.
            Assert.Contains("5,API_EEPROM_PARAM_ID_MOWING_HEIGHT,40,55", File.ReadAllLines(eeprom_file));
            File.Delete(eeprom_file);
            File.Delete(saved.Values.Single());
            File.Delete(older);
        }

        [Fact]
        public void Lawn_options_come_from_the_robot_and_the_ones_sent_are_what_it_then_holds()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            robot.Get_settings();

            Manager.Get_lawn_options_data();
            LawnOptionsResponseEvent lawn = robot.Events.Wait<LawnOptionsResponseEvent>();

            // An RS robot answers with zone options; the weekly-schedule form stays null.
            Assert.Null(lawn.Lawn_options_alternative_info);
            GlobalVariables.LawnOptionsInfo info = lawn.Lawn_options_info;
            Assert.Equal((true, false, true, false), (info.program_enable, info.show_program_enable, info.incative_time1_enable, info.incative_time2_enable));
            Assert.Equal((TimeSpan.FromHours(22), TimeSpan.FromHours(6)), (info.inactive_hour_from_1, info.inactive_hour_to_1));
            Assert.Equal(new[] { true, false, false, false, false, false, true }, info.inactive_days);
            // The area text depends on the feet or metres setting.
            string large = Properties.Settings.Default.distance_format_feet ? "5000 - 10000 ft²" : "500 - 1000 m²";
            Assert.Equal(new[] { "Zone Main", large, "True" }, Rows(lawn.Lawn_options_table)[0]);
            Assert.Equal(new[] { "SubZone 4", "Unknown", "False" }, Rows(lawn.Lawn_options_table)[6]);

            info.incative_time2_enable = true;
            info.inactive_hour_to_2 = TimeSpan.FromMinutes(800);
            info.inactive_days[3] = true;
            info.program_zones_enabled[1] = false;
            Assert.True(Manager.Send_lawn_options_data(info));

            // The flags are now true, false, true, true; read from bit 0 up, that is 0b1101.
            Assert.Equal(0b1101, ConnectedRobot.Parameter("PROGRAM_ENABLE"));
            // The low 16 bits hold the to-time in minutes, 800; the high half holds the from-time,
            // 720.
            Assert.Equal(720 << 16 | 800, ConnectedRobot.Parameter("INACTIVE_TIME_2"));
            // Days 0 and 6 were set, and day 3 is added: 0b1000001 | 0b1000 = 0b1001001.
            Assert.Equal(0b1001001, ConnectedRobot.Parameter("INACTIVE_DAYS"));
            Assert.Equal(0b1, ConnectedRobot.Parameter("PROGRAM_ZONES"));
        }

        [Fact]
        public void A_weekly_schedule_comes_from_the_robot_and_the_one_sent_is_what_it_then_holds()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RX_robot);
            robot.Get_settings();

            Manager.Get_lawn_options_data();
            LawnOptionsResponseEvent lawn = robot.Events.Wait<LawnOptionsResponseEvent>();

            // An RX robot answers with the weekly schedule and no zone options.
            Assert.Null(lawn.Lawn_options_info);
            GlobalVariables.LawnOptionsAlternativeInfo schedule = lawn.Lawn_options_alternative_info;
            Assert.True(schedule.program_schedule_on_off);
            Assert.Equal(new[] { false, true, false, false, true, false, false }, schedule.active_days);
            // Table rows follow the day indexes of active_days, so row 1 is Monday and row 4 is
            // Thursday.
            Assert.Equal(new[] { "Monday", "09:00", "2:00", "Zone Main" }, Rows(lawn.Lawn_options_table)[1]);
            Assert.Equal(new[] { "Thursday", "10:30", "1:30", "Separated A" }, Rows(lawn.Lawn_options_table)[4]);
            // On an inactive day the departure and zone cells are empty and the duration is 0:00.
            Assert.Equal(new[] { "Friday", "", "0:00", "" }, Rows(lawn.Lawn_options_table)[5]);

            schedule.active_days[1] = false;
            schedule.active_days[6] = true;
            schedule.departure_time[6] = new TimeSpan(8, 15, 0);
            schedule.mow_time_required[6] = "0:40";
            schedule.active_zones[6] = 2;
            Assert.True(Manager.Send_lawn_options_data(schedule));

            Assert.Equal(unchecked((int)0xFFFF0CFF), ConnectedRobot.Parameter("PROGRAM_MONDAY"));
            // The asserts show each day's layout: departure in minutes from bit 16, duration in
            // tens of minutes in bits 8 to 15, zone in the low byte. Thursday is 10:30 → 630, 1:30
            // → 9, zone 1.
            Assert.Equal(630 << 16 | 9 << 8 | 1, ConnectedRobot.Parameter("PROGRAM_THURSDAY"));
            // Saturday is 8:15 → 495, "0:40" → 4, zone 2.
            Assert.Equal(495 << 16 | 4 << 8 | 2, ConnectedRobot.Parameter("PROGRAM_SATURDAY"));
        }

        [Fact]
        public void Operation_logs_come_from_the_robot_and_are_erased_on_it()
        {
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            robot.Get_settings();

            Manager.Get_operation_log_data();
            OperationLogResponseEvent logs = robot.Events.Wait<OperationLogResponseEvent>();
            Manager.Erase_operation_log_data();
            // Each wait skips the events already taken, so it gets the answer to the newest erase.
            OperationLogResponseEvent operations_erased = robot.Events.Wait<OperationLogResponseEvent>(e => e != logs);
            Manager.Erase_battery_run_time_log_data();
            OperationLogResponseEvent all_erased = robot.Events.Wait<OperationLogResponseEvent>(e => e != logs && e != operations_erased);

            Assert.Equal(new[] { new[] { "1", "Operation Stop", "Zone Main", "1:35" }, new[] { "2", "Go To DS", "Separated A", "2:20" },
                                 new[] { "3", "Charge Problem", "Zone Main", "0:30" } }, Rows(logs.Operation_events_log_table));
            Assert.Equal(new[] { new[] { "1", "1:02" }, new[] { "2", "0:58" }, new[] { "3", "1:01" }, new[] { "4", "0:55" } }, Rows(logs.Battery_run_time_log_table));
            // Erasing the operations leaves the four battery rows; only the second erase empties
            // those.
            Assert.Empty(operations_erased.Operation_events_log_table.Rows);
            Assert.Equal(4, operations_erased.Battery_run_time_log_table.Rows.Count);
            Assert.Empty(all_erased.Battery_run_time_log_table.Rows);
            // An erased log entry reads back as -1.
            Assert.Equal(-1, ConnectedRobot.Parameter("STOP_EVENT_1"));
        }

        /// <summary>
        /// The parameters come in packets of up to 36 values: a short packet is counted and the rest
        /// asked for again, using a retry, as a lost answer does; an answer to another request (other
        /// packet ids) or a broken one (checksum) is not taken.
        /// </summary>
        [Theory]
        [InlineData("--short=10", 20, true)]
        [InlineData("--short=10", 3, false)]
        [InlineData("--lose=eeprom_params_get", 2, true)]
        [InlineData("--lose=eeprom_params_get", 1, false)]
        [InlineData("--wrong-ids=eeprom_params_get", 2, false)]
        [InlineData("--bad-checksum=eeprom_params_get", 2, false)]
        public void Parameters_are_read_in_packets_whole_and_intact(string fault, int max_retries, bool success)
        {
            // The fault option makes the robot process misbehave in the way named.
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot, fault);

            // Returns whether every packet arrived within max_retries. Short packets use up
            // retries, so 3 are too few while 20 are enough; one lost answer needs 2.
            Assert.Equal(success, Manager.Get_robot_eeprom_parameters(false, 0, -1, max_retries));

            // The last one (an empty log entry) comes in the last packet
            Assert.Equal(success ? -1 : 0, GlobalVariables.Eeprom_param_values.Last().Parameter_value);
            if (success)
                Assert.Equal(new long[] { 55, 62, 58 }, new[] { 5, 24, 25 }.Select(id => GlobalVariables.Eeprom_param_values[id].Parameter_value));
        }

        [Theory]
        [InlineData(new string[0], true)]
        [InlineData(new[] { "--wrong-ids=Eeprom_param_set" }, false)]
        [InlineData(new[] { "--bad-checksum=Eeprom_param_set" }, false)]
        public void A_write_is_acknowledged_only_by_its_own_intact_answer(string[] fault, bool acknowledged)
        {
            // An empty array runs the robot with no fault.
            using var robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot, fault);

            Assert.Equal(acknowledged, Manager.Set_robot_eeprom_param(ConnectedRobot.Id("MOWING_HEIGHT"), 62, true, 300));

            // The robot holds 62 in every case: only its answer is rejected, not the write.
            Assert.Equal(62, ConnectedRobot.Parameter("MOWING_HEIGHT"));
        }
    }
}

/*
 * Tests that the debug lines a connected test robot sends become debug events, that raw-data
 * filters trim them, that they are captured to text files and a workbook, and that the debug
 * window, auto-start and language settings persist. The constructor swaps the global debug table
 * for two rows that match the lines the robot sends. Dispose puts the table back before the base
 * class resets Excel output and deletes the files under this class's prefix. Every robot comes
 * from Robot_sending_debug, which connects it, prepares the Excel parameters, enables the motors
 * and sets the debug bitmap, in that order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The robot's debug stream (the stand-in sends it while its debug bitmap is set), its capture
    /// to text files and to a workbook, and the debug window settings.
    /// </summary>
    public class RobotDebugTests : SavedFilesTest
    {
        /// <summary>
        /// The initialiser runs before the constructor body, so this holds the program's own table;
        /// Dispose needs it, or the two-row table would carry over into other test classes.
        /// </summary>
        private readonly List<GlobalVariables.DebugInfoType> debug_table = GlobalVariables.Debug_info_Table;

        /// <summary>
        /// Each row's parameter names follow the order of the values after a line's two leading
        /// numbers. So "1 1 30 60 0 17" reads as Left 30, Right 60, Mow 0 and Sequence 17.
        /// </summary>
        public RobotDebugTests()
        {
            // The Debug Parameters rows of the stand-in's rows: "1 1 left right mow sequence" and
            // "2 2 battery_voltage charging_current sequence"
            GlobalVariables.Debug_info_Table = new List<GlobalVariables.DebugInfoType>
            {
                Debug_row(1, "Motors", "Left", "Right", "Mow", "Sequence"),
                Debug_row(2, "Battery", "Voltage", "Charging", "Sequence"),
            };
        }

        /// <summary>
        /// The table goes back first; base.Dispose then restores the Excel setting and deletes the
        /// prefixed files.
        /// </summary>
        public override void Dispose()
        {
            GlobalVariables.Debug_info_Table = debug_table;
            base.Dispose();
        }

        /// <summary>
        /// The id is used as debug id, as row number and, as text, as row prefix; the name is both
        /// row name and group name. The second test shows sheets named name_id, such as "Motors_1".
        /// Parameters keep the order given.
        /// </summary>
        private static GlobalVariables.DebugInfoType Debug_row(int id, string name, params string[] parameters)
        {
            GlobalVariables.DebugInfoType row = new GlobalVariables.DebugInfoType { Robot_type = GlobalVariables.RobotType.RS_robot, Debug_id = id, Debug_name = name,
                                                                                   Debug_gruop_name = name, Row_prefix = id.ToString(), Debug_row_number = id };
            row.Debug_data.AddRange(parameters.Select(parameter => new GlobalVariables.DebugInfoType.DebugParametersType { Name = parameter }));
            return row;
        }

        /// <summary>
        /// The name goes in front of the debug file name, as "unfiltered_" for the second capture
        /// file; the Windows-style path is a plain file name in the working directory on this host.
        /// </summary>
        private static string Debug_text_file(string name = "")
        {
            return Manager.Application_local_folder_path + "Temp\\" + name + Manager.Debug_file_name + ".txt";
        }

        /// <summary>
        /// A connected RS robot with running motors, sending its two debug rows.
        /// </summary>
        private static ConnectedRobot Robot_sending_debug()
        {
            ConnectedRobot robot = new ConnectedRobot(GlobalVariables.RobotType.RS_robot);
            // Called once the robot is connected and before debugging starts.
            Manager.Init_debug_excel_param();
            Manager.Robot_drive_motors_enable(0, 0, 10, 20);
            // The first test reads this bitmap back from the robot and expects 3.
            Manager.Set_robot_debug_misc_bitmap(3);
            return robot;
        }

        [Fact]
        public void The_debug_stream_gives_raw_lines_selected_parameters_graph_values_and_text_files()
        {
            using ConnectedRobot robot = Robot_sending_debug();
            using var events = new EventLog();
            // The robot's answer lands in RobotAPI.Requested_eeprom_param_value, which is checked
            // below.
            Manager.Get_robot_debug_misc_bitmap();
            // Making Left visible in row 1 is what fills Selected_parameters and the single graph
            // parameter for Motors lines.
            Manager.Set_robot_gebug_parameter_visibility(1, "Left", true);
            Manager.Set_debug_parameters(true, false, true, true);

            // Events with no visible parameter carry null here, so this waits for the first Motors
            // event.
            DebugEvent motors = events.Wait<DebugEvent>(e => e.Selected_parameters != null);
            Assert.Equal(3, RobotAPI.Requested_eeprom_param_value);
            Assert.Equal("Motors" + Environment.NewLine + "Left: 30" + Environment.NewLine + Environment.NewLine, motors.Selected_parameters);
            // The sequence number changes from line to line, so only its digits are matched.
            Assert.Matches(@"^1 1 30 60 0 \d+" + Environment.NewLine + "$", motors.Raw_data);
            Assert.Equal(("Left", 30.0), (motors.Graph_parameters.Single().Parameter_name, motors.Graph_parameters.Single().Graph_Value.Value));
            // Text the robot sends besides the numeric rows arrives as events flagged
            // Is_debug_string.
            Assert.Contains(events.All<DebugEvent>(), e => e.Is_debug_string && e.Raw_data.Contains("RS state 1 sequence"));

            // Only the lines that start so, without their fifth value
            Manager.Add_debug_raw_data_filter("2 ");
            // Index 4 is the fifth value, the sequence: "2 2 25600 0 41" is passed on as "2 2
            // 25600 0 " with its trailing space.
            Manager.Add_debug_raw_data_filter(index: 4, is_enable: false);
            using (var filtered = new EventLog())
            {
                string battery = "2 2 25600 0 " + Environment.NewLine;
                Assert.NotNull(filtered.Wait<DebugEvent>(e => e.Raw_data == battery));
                // Lets more lines arrive so the check covers a span of output; lines the filter
                // drops show up as events with empty raw data.
                Thread.Sleep(200);
                Assert.All(filtered.All<DebugEvent>(), e => Assert.Contains(e.Raw_data, new[] { "", battery }));
            }
            // Clears both filters so the capture checks below, and later tests, see whole lines.
            Manager.Add_debug_raw_data_filter(clear_all: true);

            // With debugging off, in-flight events get 300 ms to arrive; a second count 300 ms
            // later must match, which shows the stream really stopped.
            Manager.Set_debug_parameters(false);
            Thread.Sleep(300);
            int debug_events = events.All<DebugEvent>().Count;
            Thread.Sleep(300);
            Assert.Equal(debug_events, events.All<DebugEvent>().Count);
            // The filtered capture still holds Motors lines written before the filters were set.
            Assert.Contains(File.ReadAllLines(Debug_text_file()), line => line.StartsWith("1 1 30 60 0 "));
            Assert.Contains(File.ReadAllLines(Debug_text_file("unfiltered_")), line => line.StartsWith("2 2 25600 0 "));
            // Comes from the table set in the constructor, in its order.
            Assert.Equal(new[] { "Left", "Right", "Mow", "Sequence" }, Manager.Get_robot_all_debug_parameters(1));
            Assert.Equal(Enum.GetNames(typeof(RsAPI.BitNormalType)), Manager.Get_robot_bits(GlobalVariables.RobotType.RS_robot));
        }

        [Fact]
        public void A_debug_session_saves_a_workbook_of_the_rows_the_robot_sent()
        {
            // Enabled before the robot and the session start; SavedFilesTest.Dispose sets it back.
            Manager.Enable_debug_excel_file(true);
            using ConnectedRobot robot = Robot_sending_debug();
            Manager.Set_robot_gebug_parameter_visibility(1, "Left", true);
            Manager.Set_debug_parameters(true);
            using var events = new EventLog();
            // The predicate ignores e and counts every event recorded so far, so the wait ends
            // once ten Motors events with a selection have arrived.
            Assert.NotNull(events.Wait<DebugEvent>(e => events.All<DebugEvent>().Count(row => row.Selected_parameters != null) >= 10));
            // The background thread has put rows in the workbook (an empty one is not saved)
            ExcelTests.Wait_for_first_row_in_workbook();

            // Run on a task with a 30 s limit so a hung save fails the test instead of blocking
            // it. The backslash is part of the file name on this host, so both saved files start
            // with prefix and are deleted afterwards.
            Assert.True(Task.Run(() => Manager.Save_debug_file(prefix, "session", false)).Wait(30000));

            using var workbook = new XLWorkbook(prefix + "\\session.xlsx");
            // One sheet per debug row, named name_id, plus the "User Selection" sheet.
            Assert.Equal(new[] { "Battery_2", "Motors_1", "User Selection" }, workbook.Worksheets.Select(sheet => sheet.Name).OrderBy(name => name));
            string[][] motors = Rows(workbook.Worksheet("Motors_1"));
            string[][] battery = Rows(workbook.Worksheet("Battery_2"));
            Assert.Equal(new[] { "Time Stamp", "Left", "Right", "Mow", "Sequence" }, motors[0]);
            Assert.Equal(new[] { "Time Stamp", "Voltage", "Charging", "Sequence" }, battery[0]);
            Assert.True(motors.Length > 10);
            Assert.All(motors.Skip(1), row => Assert.Equal(new[] { "30", "60", "0" }, row.Skip(1).Take(3)));
            Assert.All(battery.Skip(1), row => Assert.Equal(new[] { "25600", "0" }, row.Skip(1).Take(2)));
            // Every row the robot sent, in its order
            int first = int.Parse(motors[1][4]);
            // The sequence column must count up without a gap: with first 17 and 12 data rows, it
            // reads 17 through 28.
            Assert.Equal(Enumerable.Range(first, motors.Length - 1).Select(sequence => sequence.ToString()), motors.Skip(1).Select(row => row[4]));
            // The selection sheet holds the time stamp and Left, the only visible parameter, for
            // each Motors row.
            Assert.Equal(motors.Skip(1).Select(row => new[] { row[0], row[1] }), Rows(workbook.Worksheet("User Selection")).Skip(1));
            Assert.Contains(File.ReadAllLines(prefix + "\\session.txt"), line => line.StartsWith("1 1 30 60 0 " + first));
        }

        [Fact]
        public void The_debug_window_auto_start_and_language_settings_are_kept()
        {
            // Saved so the finally block can restore them.
            bool[] window = { Manager.Debug_show_raw_data_window, Manager.Debug_show_selection_window, Manager.Debug_show_graph_window };
            bool auto_start = Manager.Debug_auto_start_enable;
            int language = Properties.Settings.Default.Selected_language;
            using var events = new EventLog();
            // The settings of an earlier version of the program are kept beside this version's
            Manager.Set_debug_window_view_configuration(true, false, true);
            // The per-user config file; the folder two levels up holds one folder per program
            // version.
            string settings_file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string earlier_version = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(settings_file)), "0.0.0.1");
            Directory.CreateDirectory(earlier_version);
            // The earlier version gets a copy of the current settings; the checks below show that
            // saving and reloading still work with it present.
            File.Copy(settings_file, Path.Combine(earlier_version, "user.config"), true);
            try
            {
                Manager.Set_debug_window_view_configuration(false, true, false);
                Manager.Enable_debug_auto_start(!auto_start);
                Manager.Select_language(GlobalVariables.LanguagesType.Swedish);

                DebugWindowConfigurationEvent configuration = events.Wait<DebugWindowConfigurationEvent>();
                Assert.Equal((false, true, false, !auto_start), (configuration.Debug_window_show_raw_data, configuration.Debug_window_show_selection,
                                                                 configuration.Debug_window_show_graph, configuration.Debug_auto_start_enable));
                // Reload rereads the file, so these asserts check what was saved, not what is held
                // in memory.
                Properties.Settings.Default.Reload();
                Assert.Equal((false, true, false, !auto_start), (Properties.Settings.Default.Debug_window_show_raw_data, Properties.Settings.Default.Debug_window_show_selection,
                                                                 Properties.Settings.Default.Debug_window_show_graph, Properties.Settings.Default.debug_auto_start_enable));
                Assert.Equal((int)GlobalVariables.LanguagesType.Swedish, Properties.Settings.Default.Selected_language);
                // A second language change checks that a later save also reaches the file.
                Manager.Select_language(GlobalVariables.LanguagesType.English);
                Properties.Settings.Default.Reload();
                Assert.Equal((int)GlobalVariables.LanguagesType.English, Properties.Settings.Default.Selected_language);
            }
            finally
            {
                // Deletes the fake earlier version and restores the window, auto-start and
                // language settings, even when an assert failed.
                Directory.Delete(earlier_version, true);
                Manager.Set_debug_window_view_configuration(window[0], window[1], window[2]);
                Manager.Enable_debug_auto_start(auto_start);
                Manager.Select_language((GlobalVariables.LanguagesType)language);
            }
        }
    }
}

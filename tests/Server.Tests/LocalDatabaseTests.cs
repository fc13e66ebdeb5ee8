/*
 * Tests the offline path, where Manager loads its tables from local database workbooks when no
 * server answers, publishes them, and checks the servers again on a timer. A local database is a
 * workbook in a folder, named after the database with ".xlsx". LocalDatabase copies the template
 * into the folder and lets a test add rows. Its Dispose writes back the Manager and
 * GlobalVariables state captured when it was built, then deletes the files. OfflineRobotools is a
 * class fixture, so its rows and its Robotools start happen once, and every LocalDatabaseTests
 * test reads the results through its EventLog. The Robotest and retry tests each build their own
 * LocalDatabase in a using block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// An edition's local database in the working directory: the shipped template and the rows a
    /// test adds through AccessOleDbAPI.Add_row ("a|b|c", an empty field is NULL). Dispose removes it
    /// and ends offline mode (and with it the 30 s retries).
    /// </summary>
    public class LocalDatabase : IDisposable
    {
        /// <summary>
        /// The folder that AccessOleDbAPI.File_path combines with each file name; callers pass one
        /// per edition.
        /// </summary>
        public readonly string Folder;
        /// <summary>
        /// Subscribes when the object is built, which is before the derived constructor calls
        /// Client_up, so the events of the start are collected.
        /// </summary>
        public readonly EventLog Log = new EventLog();
        /// <summary>
        /// Names of the databases that received rows; Dispose deletes one workbook for each.
        /// </summary>
        private readonly HashSet<string> databases = new HashSet<string>();
        /// <summary>
        /// This field and the six after it capture state before any constructor body runs,
        /// including a derived one. Dispose assigns them back so later tests start from the same
        /// state.
        /// </summary>
        private readonly GlobalVariables.RobotConfigurationInfo robot_info = Manager.Robot_info;
        private readonly bool network_connection = Manager.Network_connection;
        private readonly DatabaseAPI database_api = Manager.Database_api;
        private readonly List<GlobalVariables.MailConfigurationType> mails_configuration = Manager.Mails_configuration;
        private readonly List<GlobalVariables.SoftwareVerions> software_versions = GlobalVariables.Software_version_table;
        private readonly List<GlobalVariables.TestType> tests = GlobalVariables.Tests_type_table;

        public LocalDatabase(string folder)
        {
            // Each server check waits longer for the lines that do not answer, up to 6 s: start at 1 s
            Manager.Check_ftp_connection_timeout = 0;
            Folder = folder;
            // Copies the template from the test output directory. Passing true for overwrite lets
            // a leftover copy be replaced instead of making the copy throw.
            File.Copy(Path.Combine(AppContext.BaseDirectory, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME),
                      AccessOleDbAPI.File_path(Folder, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME), true);
        }

        public AccessOleDbAPI Api(string database)
        {
            // Builds a new API object on each call; nothing connects here.
            return new AccessOleDbAPI { Database_path = Folder, Database_initial_catalog = database };
        }

        public void Add(string database, string table, string columns, params string[] rows)
        {
            // A HashSet, so a database filled by several Add calls is still deleted only once.
            databases.Add(database);
            // Each row string is split on '|' and paired with the column names in the same order.
            foreach (string row in rows)
                Api(database).Add_row(table, columns.Split('|'), row.Split('|'));
        }

        public virtual void Dispose()
        {
            // Unsubscribed first so this log stops collecting events published after this test.
            Log.Dispose();
            Manager.Work_offline = false;
            Manager.Robot_info = robot_info;
            Manager.Network_connection = network_connection;
            Manager.Database_api = database_api;
            Manager.Mails_configuration = mails_configuration;
            GlobalVariables.Software_version_table = software_versions;
            GlobalVariables.Tests_type_table = tests;
            foreach (string database in databases)
                File.Delete(AccessOleDbAPI.File_path(Folder, database + ".xlsx"));
            // The template copy is deleted last, after the databases' workbooks.
            File.Delete(AccessOleDbAPI.File_path(Folder, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME));
        }
    }

    /// <summary>
    /// The start of Robotools with no server reachable and a local database in place; an RS robot
    /// with mainboard 3 connected before the tables were loaded.
    /// </summary>
    public sealed class OfflineRobotools : LocalDatabase
    {
        /// <summary>
        /// The result of the first network check of the start; the tests expect false because no
        /// server is reachable.
        /// </summary>
        public readonly bool Online;
        /// <summary>
        /// Assigned to Manager.Robot_info after Client_up with no configuration yet. The load fills
        /// this same object later, which is how Robot_configuration_recived is seen true on it.
        /// </summary>
        public readonly GlobalVariables.RobotConfigurationInfo Robot = new GlobalVariables.RobotConfigurationInfo
        {
            Is_connected = true, Robot_type = GlobalVariables.RobotType.RS_robot, Mainboard_version = 3,
        };
        /// <summary>
        /// Started right after the first network check, so the retry test can measure the time
        /// until the second ServerPropertiesEvent.
        /// </summary>
        public readonly Stopwatch Since_check = new Stopwatch();

        public OfflineRobotools() : base(@"C:\RenbeLio\Robotools\Project\Files\Local DB")
        {
            // Two models, one for product family 1 and one for product family 3.
            Add("SW_PRODUCT_LINE", "Model", "product family id|model id|model name|product line name", "1|10|RS 100|Lawn", "3|30|RX 300|Lawn");
            // The RS row (robot type 1) lists mainboards 3 and 4 and version 7.2; the row for
            // robot type 3 lists mainboard 5 and version 9.1. The update and configuration tests
            // match against these rows.
            Add("SW_ROBOTOOLS", "[Software Versions]",
                "Robot Type|Configuration|Mainboard Versions|Software Version Path|Software Version Release Id|Software Version Test Id|ESB|ROM CRC|Cpu Memory Size",
                "1|101|3,4|RS_7_2.hex|7|2|ESB-A,ESB-B|1234|M384KB",
                "3|301|5|RX_9_1.hex|9|1|ESB-X|5678|1");
            // Motors repeats "Left" in Param 3. The Battery row 2 leaves Param 2 empty, so Amp
            // after it is not loaded.
            Add("SW_ROBOTOOLS", "[Debug Parameters]", "product family id|Debug Type|Debug Name|Row Prefix|Debug Row Number|Param 1|Param 2|Param 3",
                "1|2|Motors|M|1|Left|Right|Left", "1|1|Battery|B|2|Volt||Amp", "1|1|Battery|B|1|Temp||");
            Add("SW_ROBOTOOLS", "[Robot Messages]", "Message Type|Robot Type|Message Id|Message", "1|1|12|Lift the robot");
            Add("SW_ROBOTOOLS", "[Mail Configuration]", "Application Type|Feedback Type|Source Mail|Port|Smtp|Mail Adresses|Max Size",
                "Robotools|2|tools@synodor.example|25|smtp.synodor.example|a@synodor.example,b@synodor.example|5000000");
            Add("SW_ROBOTOOLS", "Translations", "Index|Controller Name|English|German|Max Width", "1|Ok button|OK|Gut|80.5");
            // Input Param 2 Name is empty, so only Speed is loaded, even though a value 7 and a
            // third parameter follow.
            Add("SW_ROBOT_BIT_TESTS", "[Test Input Param]",
                "Product Family ID|Test ID|Test Name|Input Param 1 Name|Input Param 1 Value|Input Param 2 Name|Input Param 2 Value|Input Param 3 Name|Input Param 3 Value",
                "1|5|Wheels|Speed|100||7|Time|3");
            // Output Param 3 Name is empty, so Extra after it is not loaded.
            Add("SW_ROBOT_BIT_TESTS", "[Output Param Name]", "Product Family ID|Test ID|Test Name|Output Param 1 Name|Output Param 2 Name|Output Param 3 Name|Output Param 4 Name",
                "1|5|Wheels|Current|Voltage||Extra");
            Add("SW_ROBOT_BIT_TESTS", "[Tests Error Messages]", "Product Family ID|Test ID|Error Bit Number|Message", "1|5|0|Left wheel stuck");

            // Starts Robotools, then makes the explicit network check. The check fails, and the
            // tests wait on the events of the offline load that follows.
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Local DB test", "1");
            // Assigned after Client_up so that this connected RS robot with mainboard 3 is in
            // place before the tables arrive.
            Manager.Robot_info = Robot;
            Online = Manager.Check_network_connection();
            Since_check.Start();
        }
    }

    /// <summary>
    /// xUnit builds one OfflineRobotools before the first test of this class, shares it with every
    /// test, and disposes it after the last.
    /// </summary>
    public class LocalDatabaseTests : IClassFixture<OfflineRobotools>
    {
        private readonly OfflineRobotools db;

        public LocalDatabaseTests(OfflineRobotools db)
        {
            this.db = db;
        }

        [Fact]
        public void Offline_start_loads_and_publishes_the_local_tables()
        {
            Assert.False(db.Online);
            ServerPropertiesEvent published = db.Log.Wait<ServerPropertiesEvent>(timeout_ms: 30000);
            Assert.True(published.Work_offline);
            Assert.False(published.Remote_server_connection);
            // Release ids come in row order, 7 then 9.
            Assert.Equal(new[] { 7, 9 }, published.Software_verions_table.Select(version => version.software_version_release_id));
            Assert.Equal(new List<int> { 3, 4 }, published.Software_verions_table[0].Mainboard_versions);
            // The second row's Cpu Memory Size field "1" comes out as M512KB.
            Assert.Equal(GlobalVariables.RobotCpuMemorySize.M512KB, published.Software_verions_table[1].cpu_memory_size);

            Assert.Equal(new[] { "RS 100", "RX 300" }, GlobalVariables.Robot_models_table.Select(model => model.model_name));
            Assert.Equal("Lift the robot", GlobalVariables.Robot_user_messages.Single().Message);
            Assert.Equal(GlobalVariables.RobotMessageType.System_failure, GlobalVariables.Robot_user_messages.Single().Message_type);
            GlobalVariables.MailConfigurationType mail = Manager.Mails_configuration.Single();
            // Feedback Type 2 reads back as Bug_report, and Max Size as a double.
            Assert.Equal((25, GlobalVariables.MailFeedbackType.Bug_report, 5000000d), (mail.Port, mail.Feedback_type, mail.Max_size));
            // The Mail Adresses field is split on commas.
            Assert.Equal(new[] { "a@synodor.example", "b@synodor.example" }, mail.Mail_adresses);
            Assert.Equal("Left wheel stuck", GlobalVariables.Bit_error_messages_table.Single().message);
        }

        [Fact]
        public void Robot_configuration_comes_from_the_loaded_software_versions()
        {
            // The robot connected before the load: its configuration is found once the tables are in
            RobotConfigurationEvent found = db.Log.Wait<RobotConfigurationEvent>(timeout_ms: 30000);
            // The RS robot with mainboard 3 gets configuration 101, from the row whose Mainboard
            // Versions contain 3.
            Assert.Equal((GlobalVariables.RobotType.RS_robot, 101), (found.Robot_type, found.Robot_configuration));
            Assert.True(db.Robot.Robot_configuration_recived);

            // The theory below assigns its own Robot_info, so the fixture's robot is put back
            // before the validation.
            Manager.Robot_info = db.Robot;
            // Passes when the robot's configuration 101 is in the list and fails when it is not;
            // the 301 list holds only the RX configuration.
            Assert.True(Manager.Check_robot_validation(new List<int> { 200, 101 }));
            Assert.False(Manager.Check_robot_validation(new List<int> { 301 }));
            // Configurations are returned as strings; RX gives only 301, from the robot type 3
            // row.
            Assert.Equal(new[] { "301" }, Manager.Get_all_robot_configurations(GlobalVariables.RobotType.RX_robot));
            // Assert.Same shows the same list instance is returned, not a copy.
            Assert.Same(GlobalVariables.Software_version_table, Manager.Get_software_version_table());
        }

        [Fact]
        public void Offline_mode_retries_the_servers_every_30_seconds()
        {
            // The connection handler checks the servers again 30 s after the start's check went
            // offline, and that check takes some seconds itself
            Assert.NotNull(db.Log.Wait<ServerPropertiesEvent>(any => db.Log.All<ServerPropertiesEvent>().Count >= 2, 60000));
            // The retry comes 30 s after the start's check went offline. The range also allows for
            // the time the check itself takes.
            Assert.InRange(db.Since_check.Elapsed.TotalSeconds, 29, 50);
            // The retry still finds no server, so the second event is offline too.
            Assert.True(db.Log.All<ServerPropertiesEvent>()[1].Work_offline);
        }

        [Fact]
        public void Parameter_lists_end_at_the_first_null_name_and_repeated_debug_names_are_marked()
        {
            // Sorted by Debug Type, Row Prefix and Debug Row Number
            Assert.Equal(new[] { "Temp", "Volt", "Left Right Left" },
                         GlobalVariables.Debug_info_Table.Select(line => string.Join(" ", line.Debug_data.Select(param => param.Name))));
            // Only the repeated "Left" (third) is marked; its first occurrence is not.
            Assert.Equal(new[] { false, false, true }, GlobalVariables.Debug_info_Table[2].Debug_data.Select(param => param.Is_duplicated));
            // Debug_row_count is the number of rows that share the debug name: 2 for Battery, 1
            // for Motors.
            Assert.Equal(new[] { 2, 2, 1 }, GlobalVariables.Debug_info_Table.Select(line => line.Debug_row_count));

            // Only Speed=100 remains, because the second input name is empty.
            Assert.Equal("Speed=100", string.Join(",", GlobalVariables.Bit_input_params_table.Single().input_params.Select(param => param.param_name + "=" + param.param_value)));
            Assert.Equal(new[] { "Current", "Voltage" }, GlobalVariables.Bit_output_params_table.Single().output_param_names);
        }

        [Fact]
        public void Language_table_comes_from_the_local_database_offline()
        {
            // The language table arrives as a LanguageTableEvent, which is awaited below.
            Manager.Get_language_table();

            DataRow row = db.Log.Wait<LanguageTableEvent>(timeout_ms: 30000).Language_table.Select("English = 'OK'").Single();
            // Index reads back as an int and Max Width as a double.
            Assert.Equal(("OK", "Gut", 80.5, 1), ((string)row["English"], (string)row["German"], (double)row["Max Width"], (int)row["Index"]));
            // The table has a French column even though the sheet has none, and its value is
            // DBNull.
            Assert.Equal(DBNull.Value, row["French"]);
        }

        [Fact]
        public void Local_database_answers_the_selects_the_code_sends_and_updates_rows()
        {
            AccessOleDbAPI local = db.Api("SW_ROBOTOOLS");
            // The query names the table in [db].[dbo].[table] form, and the local API answers it
            // from the workbook sheet. Configuration comes back as the int 301.
            Assert.Equal(301, local.Send_query("SELECT * FROM [SW_ROBOTOOLS].[dbo].[Software Versions] Where [ESB]= 'ESB-X'").Rows.Cast<DataRow>().Single()["Configuration"]);
            // A database with no workbook in the folder gives an empty result rather than
            // throwing.
            Assert.Empty(local.Send_query("SELECT * FROM [BI_AGGR_DB].[dbo].[OperationData_Final_FULL_RS] Where [Robot Serial Number]= 'R1'").Rows);
            // A statement that is not a select returns no rows.
            Assert.Empty(local.Send_query("BEGIN TRY BEGIN TRANSACTION INSERT INTO [Test Types] VALUES (1) COMMIT TRAN END TRY").Rows);

            local.Add_row("Translations", new[] { "Index", "English", "Controller Name" }, new[] { "2", "Cancel", "" }, false);
            // The update's where clause matches the added row by English "Cancel" and an empty
            // Controller Name.
            local.Update_row("Translations", new[] { "German", "Max Width" }, new[] { "Abbrechen", "" }, new List<string> { "English", "Controller Name" }, new List<string> { "Cancel", "" });

            DataRow row = local.Send_query("SELECT * FROM [SW_ROBOTOOLS].[dbo].[Translations] WHERE [Index] = '2'").Rows.Cast<DataRow>().Single();
            // Read back, Controller Name stays an empty string, while the Max Width set to ""
            // comes back DBNull.
            Assert.Equal(("Abbrechen", "", DBNull.Value), (row["German"], row["Controller Name"], row["Max Width"]));
            // Connect fails for a database with no workbook in the folder.
            Assert.False(new AccessOleDbAPI { Database_path = db.Folder, Database_initial_catalog = "SW_ROBOTESTS" }.Connect());
        }

        /// <summary>
        /// For example, (true, 3, 7, 1): mainboard 3 matches the RS row holding 7.2, and test id 1
        /// is behind 2, so an update to 7.2 is offered. With test id 2 the robot is current and
        /// nothing is offered.
        /// </summary>
        [Theory]
        // connected robot without mainboard version: matched by release id
        [InlineData(true, 0, 8, 0, null, true, false, "Unknown path", "")]
        [InlineData(true, 0, 7, 1, null, false, true, "", "7.2")]
        [InlineData(true, 0, 7, 2, null, false, false, "", "")]
        // connected robot with mainboard version: matched by robot type and mainboard
        [InlineData(true, 9, 7, 2, null, true, false, "Unsupported Mainboard Version", "")]
        [InlineData(true, 3, 6, 255, null, false, true, "", "7.2")]
        [InlineData(true, 4, 6, 2, null, false, true, "", "7.2")]
        [InlineData(true, 3, 7, 1, null, false, true, "", "7.2")]
        [InlineData(true, 3, 7, 255, null, false, false, "", "")]
        [InlineData(true, 3, 7, 2, null, false, false, "", "")]
        // no robot: matched by the selected ESB
        [InlineData(false, 0, 0, 0, "ESB-B", false, true, "", "7.2")]
        [InlineData(false, 0, 0, 0, "ESB-Z", true, false, "Invalid ESB", "")]
        [InlineData(false, 0, 0, 0, null, true, false, "Proccess has failed, Try again.", "")]
        public void Update_check_answers_from_the_loaded_software_versions(bool connected, int mainboard, int release, int test, string esb,
                                                                            bool check_fail, bool have_update, string message, string version)
        {
            // Robot_configuration_recived is set so the check matches against the loaded tables;
            // each case assigns its own robot.
            Manager.Robot_info = new GlobalVariables.RobotConfigurationInfo
            {
                Is_connected = connected, Robot_type = GlobalVariables.RobotType.RS_robot, Robot_configuration_recived = true,
                Mainboard_version = mainboard, Software_release_id = release, Software_test_id = test,
            };
            using (EventLog log = new EventLog())
            {
                Manager.Check_for_software_update(esb);

                SoftwareUpdatesEvent answer = log.Wait<SoftwareUpdatesEvent>();
                // TrimEnd means trailing whitespace in the error message does not affect the
                // comparison.
                Assert.Equal((check_fail, have_update, message, version), (answer.Check_Fail, answer.Have_update, answer.Error_message.TrimEnd(), answer.Required_download_version));
            }
            // A matched row is kept for the download and burn steps
            Assert.Equal(check_fail ? ((int?)null, 0, "") : (1234, 101, Manager.Http_server_folder_path + "RS_7_2.hex"),
                         (Manager.Robot_info.Rom_crc, Manager.Robot_info.Robot_configuration, Manager.Robot_info.Software_update_version_path));
        }

        [Fact]
        public void Update_check_without_loaded_versions_says_there_is_no_database()
        {
            // The loaded table is swapped for an empty list so the check finds no versions, and
            // the original list is put back afterwards.
            List<GlobalVariables.SoftwareVerions> loaded = GlobalVariables.Software_version_table;
            GlobalVariables.Software_version_table = new List<GlobalVariables.SoftwareVerions>();
            using (EventLog log = new EventLog())
            {
                Manager.Check_for_software_update("ESB-A");
                Assert.Equal("there is no Connection to the sql server or local DB", log.Wait<SoftwareUpdatesEvent>().Error_message);
            }
            GlobalVariables.Software_version_table = loaded;
        }

        [Fact]
        public void Local_files_check_keeps_the_template_flag_only_while_the_local_database_folder_has_files()
        {
            // Saves the state this test changes, so it can be restored at the end.
            bool stm_files_exist = Manager.Stm_files_exist;
            string folder = Manager.Application_local_folder_path;
            Manager.Local_db_tamplates_exist = true;

            // With the real local folder in place, the flag stays true.
            Manager.Check_for_local_files();
            Assert.True(Manager.Local_db_tamplates_exist);

            // A fresh, empty temporary directory, which holds no local database folder.
            string no_local_database = Directory.CreateTempSubdirectory("files").FullName;
            Manager.Application_local_folder_path = no_local_database + "/";
            Manager.Check_for_local_files();
            Assert.False(Manager.Local_db_tamplates_exist);
            Directory.Delete(no_local_database);

            // Puts back the folder and both flags, since the check can change them.
            Manager.Application_local_folder_path = folder;
            Manager.Local_db_tamplates_exist = true;
            Manager.Stm_files_exist = stm_files_exist;
        }
    }

    /// <summary>
    /// Not part of the OfflineRobotools fixture; it builds its own Robotests local database.
    /// </summary>
    public class LocalDatabaseRobotestTests
    {
        [Fact]
        public void Tests_commands_devices_and_results_load_onto_their_tests_until_a_command_has_no_test()
        {
            using (LocalDatabase db = new LocalDatabase(@"C:\RenbeLio\Robotests\Project\Files\Local DB"))
            {
                // Test 1 has two configurations, and a Required Time of 00:01:30, which reads as
                // 90 s. Test 2 leaves its time and release empty.
                db.Add("SW_ROBOTESTS", "[Test Types]", "Test ID|Test Name|Robot Type|Robot Configuration|Show In Tests|Required Time|Software Release ID",
                       "1|Wheels|1|101,102|True|00:01:30|7", "2|Blades|1|101|False||");
                // Device Type 1 reads back as Ate, and "COM 3" as "COM3".
                db.Add("SW_ROBOTESTS", "[Test Devices]", "Test ID|Device ID|Device Type|Robot Type|Device Name|Default Com", "1|4|1|1|ATE|COM 3");
                // The command row for test 9, which has no matching test, stops the load. The
                // "After" row of test 2 that follows it is not loaded, and a notification is
                // raised.
                db.Add("SW_ROBOTESTS", "[Test Commands]", "Test Id|Command Id|Loop Id|Command Name|Wait For Result|Device Id",
                       "1|1|0|Start|True|4", "1|2|0|Spin|False|", "1|2|1|Spin again|False|", "2|1|0|Stop|True|", "9|1|0|No test|True|", "2|2|0|After|True|");
                // The loop id decides where the result goes: this result belongs to "Spin again"
                // (loop 1), not "Spin" (loop 0).
                db.Add("SW_ROBOTESTS", "[Test Results]", "Test Id|Command Id|Loop Id|Result Name|Expected Values", "1|2|1|Speed|1,2");
                db.Add("SW_ROBOTOOLS", "[Software Versions]", "Robot Type|Configuration|Software Version Release Id", "1|101|7");
                Manager.Client_up(GlobalVariables.ProjectType.Robotest, "Local DB test", "1");
                Manager.Clear_notification();

                // No server answers, so the check returns false and the local load runs.
                Assert.False(Manager.Check_network_connection());

                Assert.True(db.Log.Wait<ServerPropertiesEvent>().Work_offline);
                GlobalVariables.TestType wheels = GlobalVariables.Tests_type_table[0], blades = GlobalVariables.Tests_type_table[1];
                Assert.Equal(new List<int> { 101, 102 }, wheels.Robot_configuration);
                Assert.Equal((true, TimeSpan.FromSeconds(90), 7), (wheels.Show_in_tests, wheels.Required_time, wheels.Software_release_id));
                Assert.False(blades.Show_in_tests);
                Assert.Equal((GlobalVariables.DeviceType.Ate, "COM3"), (wheels.Devices.Single().Device_type, wheels.Devices.Single().Default_com));
                // Device Id 4 links the command to the very device object held by the test.
                Assert.Same(wheels.Devices.Single(), wheels.Test_commands[0].Device_type);
                Assert.Equal(new[] { "Start", "Spin", "Spin again" }, wheels.Test_commands.Select(command => command.Command_name));
                // The command without a test ends the table: the one after it is not loaded
                Assert.Equal(new[] { "Stop" }, blades.Test_commands.Select(command => command.Command_name));
                Assert.NotNull(db.Log.Wait<UserNotificationEvent>(notice => notice.Notification_message == "There is a problem with SQL data."));
                // Results go to the command of the same id and loop
                Assert.Empty(wheels.Test_commands[1].Test_Results);
                Assert.Equal(new List<int> { 1, 2 }, wheels.Test_commands[2].Test_Results.Single().Expected_values);
                Assert.Equal(101, GlobalVariables.Software_version_table.Single().Configuration);
            }
        }
    }

    public class LocalDatabaseRetryTests
    {
        [Fact]
        public void A_table_load_that_fails_at_the_offline_retry_leaves_the_connection_thread_running()
        {
            using (LocalDatabase db = new LocalDatabase(@"C:\RenbeLio\Robotools\Project\Files\Local DB"))
            {
                db.Add("SW_PRODUCT_LINE", "Model", "product family id|model id|model name", "1|10|RS 100");
                db.Add("SW_ROBOTOOLS", "[Robot Messages]", "Message Type|Robot Type|Message Id|Message", "1|1|12|Lift the robot");
                Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Local DB test", "1");
                Manager.Robot_enable_periodic_communication(true);
                Assert.False(Manager.Check_network_connection());
                Assert.True(Manager.Work_offline);

                // The product line database goes bad before the retry, 30 s later
                File.WriteAllText(AccessOleDbAPI.File_path(db.Folder, "SW_PRODUCT_LINE.xlsx"), "not a workbook");
                // Subscribed after the workbook is spoiled, so only the retry's event is
                // collected.
                using (EventLog retry = new EventLog())
                    Assert.False(retry.Wait<ServerPropertiesEvent>(timeout_ms: 60000).Work_offline);
                // Gives the connection thread time to end, if the failure were to end it.
                Thread.Sleep(500);
                // Reads Manager's private static Connection_handler_thread by reflection, to check
                // that it is still running after the failed load.
                Thread connection_thread = (Thread)typeof(Manager).GetField("Connection_handler_thread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.True(connection_thread.IsAlive);
            }
        }
    }
}

/*
 * Runs Manager's online features against a local SQL Server process and the file-server lines. The
 * Online fixture is shared by every OnlineTests test; it starts both, and records Manager's
 * DatabaseAPI and the files already in the local database folder. Its Dispose restores the API,
 * resets the network flags and deletes the files added during the run. SqlServer launches the
 * built server DLL with dotnet on port 1010 of the resolved SQL host address, and gives tests
 * Stop, Start, Fill and Select. A test usually fills tables, calls Online.Check so Manager
 * connects and loads them, then drives Manager and checks events, Manager's global tables or
 * Select results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/sqlserver) on port 1010 of the address stubs/robot/hosts gives
    /// the code's SQL names, its databases starting with the empty tables of the local database
    /// template. Stop and Start keep the rows.
    /// </summary>
    public sealed class SqlServer : IDisposable
    {
        /// <summary>
        /// Passed as --data and left in place by Stop, so rows survive a Stop and Start. Only
        /// Dispose deletes it.
        /// </summary>
        private readonly string data = Directory.CreateTempSubdirectory("sqlserver").FullName;
        /// <summary>
        /// Resolved once, taking the first address. If the name does not resolve, construction
        /// throws here.
        /// </summary>
        private readonly IPAddress address = Dns.GetHostAddresses("Robotoolssqlmain.synodor.example")[0];
        /// <summary>
        /// Null while the server is stopped; Start and Stop test and set it.
        /// </summary>
        private StandInProcess process;

        public SqlServer()
        {
            // Only this first start passes --template, creating the five listed databases from the
            // template file next to the test binaries. Later Starts reuse the data folder.
            Start("--template", "SW_PRODUCT_LINE,SW_ROBOTOOLS,SW_ROBOTESTS,SW_ROBOT_BIT_TESTS,BI_AGGR_DB=" +
                                Path.Combine(AppContext.BaseDirectory, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME));
        }

        public void Start(params string[] options)
        {
            // A no-op while running, so options given on a second call are ignored.
            if (process != null) return;
            // The stand-in built with the tests: stubs/sqlserver/bin/<configuration>/net10.0
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string stand_in = Path.Combine(RobotStandIn.Repository_folder(), "stubs", "sqlserver", "bin", configuration, "net10.0", "SqlServerStandIn.dll");
            // Arguments: the DLL, the address, port 1010 and the data folder, followed by any
            // extra options such as the template list.
            process = new StandInProcess("SQL Server stand-in listening", null, "dotnet",
                                         new[] { stand_in, "--address", address.ToString(), "--port", "1010", "--data", data }.Concat(options).ToArray());
            // The connection pools forget the failures they met while it was down, which they
            // would otherwise repeat for some seconds without trying
            SqlConnection.ClearAllPools();
        }

        public void Stop()
        {
            // Safe to call twice, because process is null after the first call. The data folder is
            // not touched.
            process?.Dispose();
            process = null;
            // The pooled connections went with it
            SqlConnection.ClearAllPools();
        }

        private SqlConnection Connect(string database)
        {
            // Opens a new connection to the given catalog on every call; callers dispose it.
            SqlConnection connection = new SqlConnection("Data Source=" + address + ",1010;Initial Catalog=" + database + ";User ID=<SERVER_USER>;Password=<SERVER_PASSWORD>");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Replaces the rows of a table: columns "a|b", one value array per row.
        /// </summary>
        public void Fill(string database, string table, string columns, params object[][] rows)
        {
            // Example: columns "Test ID|Test Name" with row {40, "Old test"} first deletes every
            // row. It then runs INSERT INTO [Test Types] ([Test ID], [Test Name]) VALUES (@v0,
            // @v1). With no rows given, the table is only emptied, as the Test Commands call below
            // relies on.
            string[] names = columns.Split('|');
            using (SqlConnection connection = Connect(database))
            {
                // Table and column names are bracketed because they contain spaces.
                new SqlCommand("DELETE FROM [" + table + "]", connection).ExecuteNonQuery();
                foreach (object[] row in rows)
                {
                    SqlCommand insert = new SqlCommand("INSERT INTO [" + table + "] ([" + string.Join("], [", names) + "]) VALUES (" +
                                                       string.Join(", ", names.Select((name, i) => "@v" + i)) + ")", connection);
                    // A null value becomes DBNull, so the column gets SQL NULL. Each row needs at
                    // least as many values as there are names.
                    for (int i = 0; i < names.Length; i++) insert.Parameters.AddWithValue("@v" + i, row[i] ?? DBNull.Value);
                    insert.ExecuteNonQuery();
                }
            }
        }

        public DataTable Select(string database, string query)
        {
            DataTable table = new DataTable();
            using (SqlConnection connection = Connect(database))
                new SqlDataAdapter(query, connection).Fill(table);
            return table;
        }

        public void Dispose()
        {
            // Stops before deleting, so no process still holds files in the data folder.
            Stop();
            Directory.Delete(data, true);
        }
    }

    /// <summary>
    /// Robotools with its servers up: the file-server lines and the SQL Server. Dispose removes the
    /// local database files the background backups wrote.
    /// </summary>
    public sealed class Online : IDisposable
    {
        public const string Local_db = @"C:\RenbeLio\Robotools\Project\Files\Local DB";
        /// <summary>
        /// Computed once per process. Its file list is taken when the fixture is built, before any
        /// test, and Dispose deletes only the files that were not in that list.
        /// </summary>
        private static readonly string local_db_folder = AccessOleDbAPI.File_path(Local_db, "");
        /// <summary>
        /// Field initialisers run in order before the constructor body, so the file servers start,
        /// then the SQL server, then Client_up runs.
        /// </summary>
        public readonly FileServers Files = new FileServers();
        public readonly SqlServer Sql = new SqlServer();
        private readonly DatabaseAPI database_api = Manager.Database_api;
        private readonly string[] local_db_files = Directory.GetFiles(local_db_folder);

        public Online()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Online test", "1");
        }

        /// <summary>
        /// Check_network_connection, and by default the background states it asks for (the local
        /// database backup when online, the renewal after a loss).
        /// </summary>
        public bool Check(bool wait_for_background_thread = true)
        {
            // Each check waits longer for the lines that do not answer, up to 6 s: start at 1 s
            Manager.Check_ftp_connection_timeout = 0;
            // Manager's result is returned only after the optional background wait, so the states
            // the check asked for have finished before callers read the tables.
            bool connected = Manager.Check_network_connection();
            if (wait_for_background_thread) Wait_for_background_thread();
            return connected;
        }

        /// <summary>
        /// Waits until the background thread has gone through the states requested of it.
        /// </summary>
        public static void Wait_for_background_thread()
        {
            // Background_thread_state is a private static field of Manager read by reflection. If
            // it were renamed, GetField would return null and GetValue would fail.
            FieldInfo state = typeof(Manager).GetField("Background_thread_state", BindingFlags.NonPublic | BindingFlags.Static);
            Stopwatch waited = Stopwatch.StartNew();
            // Returns once the state reads Start three times in a row, 100 ms apart; any other
            // state resets the count. Example: Start, another state, Start, Start, Start ends on
            // the fifth read. After 60 s it stops waiting without error.
            for (int idle = 0; idle < 3 && waited.ElapsedMilliseconds < 60000; Thread.Sleep(100))
                idle = (GlobalVariables.BackgroundThreadState)state.GetValue(null) == GlobalVariables.BackgroundThreadState.Start ? idle + 1 : 0;
        }

        public void Dispose()
        {
            // Waits first, so no background work is still backing up or querying when the servers
            // are stopped.
            Wait_for_background_thread();
            Files.Dispose();
            Sql.Dispose();
            // Leaves Manager offline, and hands back the DatabaseAPI captured before any test ran.
            Manager.Network_connection = false;
            Manager.Remote_sql_server_connection = false;
            Manager.Work_offline = false;
            Manager.Database_api = database_api;
            // Deletes only files created during the run; files present at construction stay.
            foreach (string file in Directory.GetFiles(local_db_folder).Except(local_db_files)) File.Delete(file);
        }
    }

    /// <summary>
    /// Online mode: tables, new tests, translations and robot history on the SQL server, and the
    /// local database backup.
    /// </summary>
    public class OnlineTests : IClassFixture<Online>
    {
        private readonly Online online;

        public OnlineTests(Online online)
        {
            this.online = online;
        }

        private void Fill_robotools_tables()
        {
            // Seeds one model, two software versions, one robot message and one BIT error message,
            // which Loaded_tables renders as the string asserted in the first test.
            online.Sql.Fill("SW_PRODUCT_LINE", "Model", "product family id|model id|model name", new object[] { 1, 10, "RS 100" });
            online.Sql.Fill("SW_ROBOTOOLS", "Software Versions", "Robot Type|Configuration|Mainboard Versions|Software Version Release Id|Software Version Test Id|ESB|ROM CRC",
                            new object[] { 1, 101, "3,4", 7, 2, "ESB-A", 1234 }, new object[] { 3, 301, "5", 9, 1, "ESB-X", 5678 });
            online.Sql.Fill("SW_ROBOTOOLS", "Robot Messages", "Message Type|Robot Type|Message Id|Message", new object[] { 1, 1, 12, "Lift the robot" });
            online.Sql.Fill("SW_ROBOT_BIT_TESTS", "Tests Error Messages", "Product Family ID|Test ID|Error Bit Number|Message", new object[] { 1, 5, 0, "Left wheel stuck" });
        }

        private static string Loaded_tables()
        {
            // Each software version renders as Configuration/release id/mainboard versions/first
            // ESB/ROM CRC. The versions, models, messages and BIT messages are separated by
            // semicolons, so one string compares everything Manager loaded.
            return string.Join(";", GlobalVariables.Software_version_table.Select(version => version.Configuration + "/" + version.software_version_release_id + "/" + string.Join(",", version.Mainboard_versions) + "/" + version.esb.FirstOrDefault() + "/" + version.Rom_crc)) + ";" +
                   string.Join(",", GlobalVariables.Robot_models_table.Select(model => model.model_name)) + ";" +
                   string.Join(",", GlobalVariables.Robot_user_messages.Select(message => message.Message_type + " " + message.Message)) + ";" +
                   string.Join(",", GlobalVariables.Bit_error_messages_table.Select(message => message.message));
        }

        [Fact]
        public void Online_check_loads_the_tables_from_the_sql_server()
        {
            Fill_robotools_tables();
            using (EventLog log = new EventLog())
            {
                Assert.True(online.Check());

                ServerPropertiesEvent published = log.Wait<ServerPropertiesEvent>();
                Assert.True(published.Remote_server_connection);
                Assert.False(published.Work_offline);
                // Message type 1 prints as System_failure, and the mainboard list "3,4" comes back
                // as two versions joined again with a comma.
                Assert.Equal("101/7/3,4/ESB-A/1234;301/9/5/ESB-X/5678;RS 100;System_failure Lift the robot;Left wheel stuck", Loaded_tables());
            }
        }

        [Fact]
        public void A_lost_connection_is_tried_again_in_the_background_until_it_is_back()
        {
            // Starts connected. Check(false) below skips the background wait, so the test can
            // watch the background events as they come.
            Assert.True(online.Check());
            using (EventLog log = new EventLog())
            {
                online.Sql.Stop();
                Assert.False(online.Check(false));
                // Its own state: offline on the local database its backup wrote
                Assert.True(log.Wait<ServerPropertiesEvent>().Work_offline);

                // The first background renewal is expected to report the connection still missing,
                // within 30 s.
                Assert.NotNull(log.Wait<ReneweNetworkCommunicationResponseEvent>(renew => !renew.Network_connection, 30000));
                online.Sql.Start();
                // After the restart, a ServerPropertiesEvent with a remote connection shows the
                // background retry reached the server.
                Assert.NotNull(log.Wait<ServerPropertiesEvent>(check => check.Remote_server_connection == true, 30000));
                Assert.True(Manager.Network_connection);
            }
            // Lets the background thread settle so the next test does not meet its leftover work.
            Online.Wait_for_background_thread();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Online_tables_are_backed_up_after_the_downloads_and_offline_mode_loads_them(bool newer_file)
        {
            Fill_robotools_tables();
            // Overwrites the local database file with the empty template, so the backup checked
            // below starts from empty tables.
            File.Copy(Path.Combine(AppContext.BaseDirectory, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME),
                      AccessOleDbAPI.File_path(Online.Local_db, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME), true);
            // With newer_file true a remote news.txt is added. The finally block removes it from
            // both the remote side and the local application folder.
            if (newer_file) File.WriteAllText(online.Files.Remote("news.txt"), "news");
            // Saved because the check may change it; finally restores it.
            bool stm_files_exist = Manager.Stm_files_exist;
            try
            {
                Assert.True(online.Check(false));
                string online_tables = Loaded_tables();
                if (newer_file)
                {
                    // While the file downloads a software version is released: the backup reads the
                    // software versions again from the server
                    online.Sql.Fill("SW_ROBOTOOLS", "Software Versions", "Robot Type|Configuration|Mainboard Versions|Software Version Release Id|Software Version Test Id|ESB|ROM CRC",
                                    new object[] { 1, 101, "3,4", 8, 0, "ESB-A", 1234 }, new object[] { 3, 301, "5", 9, 1, "ESB-X", 5678 });
                    // The expected backup text follows the new release id, so "101/7/3,4/..."
                    // becomes "101/8/3,4/...". The changed test id is not part of Loaded_tables.
                    online_tables = online_tables.Replace("101/7/", "101/8/");
                }
                Online.Wait_for_background_thread();
                // An empty queue shows that every table due for backup was written.
                Assert.Empty(Manager.Remote_sql_server_tables_to_backup);

                // The next start finds no server
                online.Sql.Stop();
                // With the server stopped and the flag cleared, the check acts like a start that
                // finds no server. Offline mode must then load the same tables from the local
                // backup.
                Manager.Network_connection = false;
                Assert.False(online.Check());
                Assert.True(Manager.Work_offline);
                Assert.Equal(online_tables, Loaded_tables());
            }
            finally
            {
                Manager.Work_offline = false;
                Manager.Stm_files_exist = stm_files_exist;
                File.Delete(online.Files.Remote("news.txt"));
                File.Delete(Manager.Application_local_folder_path + "news.txt");
                // Restarted even after a failed assertion, so later tests have their server.
                online.Sql.Start();
            }
        }

        [Theory]
        [InlineData(5.0, 0, "")]
        [InlineData(2.5, 1, "Conversion failed")]
        public void A_new_test_is_inserted_with_its_devices_commands_and_results_or_not_at_all(double min_expected_value, int error_count, string error_message)
        {
            // Existing id 40 means the new test is expected to get 41. The Test Commands Fill has
            // no rows, so it only empties that table.
            online.Sql.Fill("SW_ROBOTESTS", "Test Types", "Test ID|Test Name", new object[] { 40, "Old test" });
            online.Sql.Fill("SW_ROBOTESTS", "Test Commands", "Test Id");
            GlobalVariables.TestType test = new GlobalVariables.TestType
            {
                Test_name = "Wheels", Robot_type = 1, Robot_configuration = new List<int> { 101, 102 }, Required_time = TimeSpan.FromSeconds(90), Software_release_id = 7,
            };
            test.Devices.Add(new GlobalVariables.TestDeviceType { Device_id = 4, Device_type = GlobalVariables.DeviceType.Ate, Device_name = "ATE", Default_com = "COM3" });
            GlobalVariables.TestCommandType command = new GlobalVariables.TestCommandType { Command_id = 1, Command_name = "Spin", Wait_for_result = true };
            // Min_expected_value decides the outcome: 5.0 inserts everything, while 2.5 is
            // expected to fail with a message starting "Conversion failed".
            command.Test_Results.Add(new GlobalVariables.TestResultType { Command_id = 1, Result_name = "Speed", Min_expected_value = min_expected_value, Expected_values = new List<int> { 1, 2 } });
            test.Test_commands.Add(command);

            using (EventLog log = new EventLog())
            {
                Manager.Insert_new_test(new List<GlobalVariables.TestType> { test });

                AddNewTestEvent added = log.Wait<AddNewTestEvent>();
                // The id is 41 in both cases; only Error_count shows whether the insert was kept.
                Assert.Equal((41, error_count), (added.New_test_id, added.Error_count));
                Assert.StartsWith(error_message, added.Error_messages);
            }
            // The expected test ids in each child table: "41" on success, nothing on failure.
            // After a failure, Test Types keeps only 40, so nothing was left half-inserted.
            string inserted = error_count > 0 ? "" : "41";
            Assert.Equal(error_count > 0 ? "40" : "40,41", string.Join(",", online.Sql.Select("SW_ROBOTESTS", "SELECT [Test ID] FROM [Test Types]").Rows.Cast<DataRow>().Select(row => row[0])));
            Assert.Equal(inserted, string.Join(",", online.Sql.Select("SW_ROBOTESTS", "SELECT [Test Id] FROM [Test Devices] WHERE [Default Com] = 'COM3'").Rows.Cast<DataRow>().Select(row => row[0])));
            Assert.Equal(inserted, string.Join(",", online.Sql.Select("SW_ROBOTESTS", "SELECT [Test Id] FROM [Test Commands] WHERE [Command Name] = 'Spin'").Rows.Cast<DataRow>().Select(row => row[0])));
            Assert.Equal(inserted, string.Join(",", online.Sql.Select("SW_ROBOTESTS", "SELECT [Test Id] FROM [Test Results] WHERE [Expected Values] = '1,2'").Rows.Cast<DataRow>().Select(row => row[0])));
        }

        [Fact]
        public void A_new_test_without_devices_or_results_is_inserted_with_its_commands()
        {
            online.Sql.Fill("SW_ROBOTESTS", "Test Types", "Test ID|Test Name", new object[] { 40, "Old test" });
            // No devices, results, required time or release id are set, so only the test row and
            // its command are inserted.
            GlobalVariables.TestType test = new GlobalVariables.TestType { Test_name = "Blades", Robot_type = 1, Robot_configuration = new List<int> { 101 } };
            test.Test_commands.Add(new GlobalVariables.TestCommandType { Command_id = 1, Command_name = "Stop blades" });

            AddNewTestEvent added;
            using (EventLog log = new EventLog())
            {
                Manager.Insert_new_test(new List<GlobalVariables.TestType> { test });

                added = log.Wait<AddNewTestEvent>();
            }
            Assert.Equal(0, added.Error_count);
            // Only a lower bound on the id is checked. The command row must then carry the same
            // id.
            Assert.InRange(added.New_test_id, 41, int.MaxValue);
            Assert.Equal(added.New_test_id.ToString(), string.Join(",", online.Sql.Select("SW_ROBOTESTS", "SELECT [Test Id] FROM [Test Commands] WHERE [Command Name] = 'Stop blades'").Rows.Cast<DataRow>().Select(row => row[0])));
        }

        [Fact]
        public void The_next_test_id_follows_the_last_one_and_with_the_server_down_no_id_or_test_is_given()
        {
            online.Sql.Fill("SW_ROBOTESTS", "Test Types", "Test ID|Test Name", new object[] { 7, "First" }, new object[] { 41, "Last" });

            // The result is the highest Test ID plus one, 41 + 1 = 42, not the row count of 2.
            Assert.Equal(42, Manager.Get_last_test_id());

            online.Sql.Stop();
            try
            {
                // With the server down the next id is -1. Insert_new_test then reports id -1 with
                // one error.
                Assert.Equal(-1, Manager.Get_last_test_id());
                using (EventLog log = new EventLog())
                {
                    Manager.Insert_new_test(new List<GlobalVariables.TestType> { new GlobalVariables.TestType { Test_name = "Wheels", Robot_configuration = new List<int> { 101 } } });

                    AddNewTestEvent added = log.Wait<AddNewTestEvent>(timeout_ms: 30000);
                    Assert.Equal((-1, 1), (added.New_test_id, added.Error_count));
                }
            }
            finally
            {
                // Restarted in finally so a failed assertion does not leave the shared server
                // down.
                online.Sql.Start();
            }
        }

        [Fact]
        public void Sql_lookups_take_a_plain_table_name_and_give_an_empty_value_for_an_id_with_no_row()
        {
            online.Sql.Fill("SW_ROBOTESTS", "Test Types", "Test ID|Test Name", new object[] { 7, "Wheels" });
            Assert.True(online.Check());
            DatabaseAPI sql = Manager.Database_api;
            // Sets the catalog on the DatabaseAPI Manager holds after the check. Dispose puts back
            // the instance captured at fixture start.
            sql.Database_initial_catalog = "SW_ROBOTESTS";

            // Get_column_type takes bare table and column names, while Get_value takes bracketed
            // ones. An id with no row gives an empty string, not null.
            Assert.Equal("int", sql.Get_column_type("Test Types", "Test ID"));
            Assert.Equal("Wheels", sql.Get_value("[Test Types]", "[Test ID]", "7", "[Test Name]"));
            Assert.Equal("", sql.Get_value("[Test Types]", "[Test ID]", "8", "[Test Name]"));
        }

        [Fact]
        public void Testing_parameters_take_one_two_or_four_positions_in_turn()
        {
            GlobalVariables.ApiMessageCommandType message = new GlobalVariables.ApiMessageCommandType("Set", 3, null, new List<GlobalVariables.ApiMessageParameterType>
            {
                new GlobalVariables.ApiMessageParameterType("Mode", GlobalVariables.ApiMessageParameterType.ParameterType.Byte) { Calculated_value = 5 },
                new GlobalVariables.ApiMessageParameterType("Speed", GlobalVariables.ApiMessageParameterType.ParameterType.Short) { Calculated_value = 258 },
                new GlobalVariables.ApiMessageParameterType("Time", GlobalVariables.ApiMessageParameterType.ParameterType.Long) { Calculated_value = -2 },
            });

            // Positions follow in turn. Byte 5 takes position 0. Short 258 takes positions 1,2 as
            // 1,2, since 258 = 1 * 256 + 2, high byte first. Long -2 takes positions 3 to 6 as
            // 255,255,255,254, its four two's-complement bytes high first.
            Assert.Equal("0:5;1,2:1,2;3,4,5,6:255,255,255,254", Manager.Get_testing_param_to_change(3, message));
        }

        private static string Dictionary_text()
        {
            // Each entry renders as index, controller name and source, then "=" and the
            // translation, then max width and font size.
            return string.Join(";", GlobalVariables.Languages_dictionary.Select(translation => translation.Key.Index + " " + translation.Key.Controller_name + " " + translation.Key.Source_string + "=" +
                                                                                             translation.Value + " " + translation.Key.Max_witdh + " " + translation.Key.Font_size));
        }

        [Fact]
        public void Selected_language_comes_from_the_sql_server_and_from_the_settings_at_the_next_start()
        {
            online.Sql.Fill("SW_ROBOTOOLS", "Translations", "Index|Controller Name|English|German|Max Width|Font Size",
                            new object[] { 1, "Ok button", "OK", "Gut", 80.5, 12.0 }, new object[] { 2, "Cancel button", "Cancel", null, null, null });
            Assert.True(online.Check());
            // Loading a language rewrites this setting, so it is saved here and restored and saved
            // in finally.
            string saved = Properties.Settings.Default.Traslation_jason;
            try
            {
                Manager.Get_selected_language(GlobalVariables.LanguagesType.German);
                // Row 2's NULL German, Max Width and Font Size come out as an empty translation
                // and -1 for each number; 12.0 prints as 12.
                Assert.Equal("1 Ok button OK=Gut 80.5 12;2 Cancel button Cancel= -1 -1", Dictionary_text());

                // Clearing the dictionary and loading the defaults must rebuild the same entries
                // from the saved settings, as the next start would.
                GlobalVariables.Languages_dictionary = null;
                Manager.Load_default_app_translations();
                Assert.Equal("1 Ok button OK=Gut 80.5 12;2 Cancel button Cancel= -1 -1", Dictionary_text());
            }
            finally
            {
                Properties.Settings.Default.Traslation_jason = saved;
                Properties.Settings.Default.Save();
            }
        }

        [Fact]
        public void A_new_language_key_goes_into_the_sql_table_once_with_the_next_index()
        {
            online.Sql.Fill("SW_ROBOTOOLS", "Translations", "Index|Controller Name|English|German", new object[] { 1, "Ok button", "OK", "Gut" });
            Assert.True(online.Check());
            string saved = Properties.Settings.Default.Traslation_jason;
            try
            {
                // The background thread inserts each key it is woken for, unless the table has it
                Manager.Add_language_key(new GlobalVariables.TranslationRowType("ok", "Ok button", 80));
                Online.Wait_for_background_thread();
                // A NaN max width is stored as NULL and the font size as 14. The lowercase "ok"
                // key for the existing Ok button adds no row, as the two-row result below shows.
                Manager.Add_language_key(new GlobalVariables.TranslationRowType("Start", "Start button", double.NaN, font_size: 14));
                Online.Wait_for_background_thread();

                Assert.Empty(GlobalVariables.New_translation_keys);
                Assert.Equal("1 Ok button OK   Gut;2 Start button Start  14 ", string.Join(";", online.Sql.Select("SW_ROBOTOOLS", "SELECT * FROM [Translations]").Rows.Cast<DataRow>()
                                  .Select(row => row["Index"] + " " + row["Controller Name"] + " " + row["English"] + " " + row["Max Width"] + " " + row["Font Size"] + " " + row["German"])));
                // The cached highest index for all languages is 2 after the one insert.
                Assert.Equal(2, DatabaseAPI.languages_translation_max_indexes["TranslationRequestType.All_languges"]);
                // The new key is also added to the in-memory dictionary with index 2.
                Assert.Contains(GlobalVariables.Languages_dictionary.Keys, key => key.Source_string == "Start" && key.Index == 2);
            }
            finally
            {
                Properties.Settings.Default.Traslation_jason = saved;
                Properties.Settings.Default.Save();
            }
        }

        [Fact]
        public void Language_table_comes_from_the_sql_server()
        {
            online.Sql.Fill("SW_ROBOTOOLS", "Translations", "Index|Controller Name|English|German|Max Width", new object[] { 1, "Ok button", "OK", "Gut", 80.5 });
            Assert.True(online.Check());
            using (EventLog log = new EventLog())
            {
                Manager.Get_language_table();

                DataRow row = log.Wait<LanguageTableEvent>().Language_table.Rows.Cast<DataRow>().Single();
                // The row keeps its column types: Max Width comes back as double and Index as int.
                Assert.Equal(("OK", "Gut", 80.5, 1), ((string)row["English"], (string)row["German"], (double)row["Max Width"], (int)row["Index"]));
            }
        }

        [Fact]
        public void Robot_history_comes_from_the_sql_server_for_one_serial_number()
        {
            // The first serial number contains an apostrophe. The second row has nulls and must
            // not be returned for that serial number.
            online.Sql.Fill("BI_AGGR_DB", "OperationData_Final_FULL_RS",
                            "Operation Id|Robot Serial Number|Operation Date|product family id|Charge Battery Volt Max|Subzone Passage Enter Detect Enable|Operation Halt Reason ID",
                            new object[] { 5L, "R'1", new DateTime(2024, 5, 1, 10, 30, 0), (short)1, 25.125, true, 3 }, new object[] { 6L, "R2", null, null, null, null, null });
            Assert.True(online.Check());
            using (EventLog log = new EventLog())
            {
                Manager.Get_history_data("R'1");

                GlobalVariables.HistoryDataType history = log.Wait<RobotHistoryEvent>().History_data.Single();
                // Charge Battery Volt Max is filled as a double and compared as decimal 25.125.
                Assert.Equal((5L, new DateTime(2024, 5, 1, 10, 30, 0), (short)1, 25.125m, true, 3),
                             (history.Operation_Id, history.Operation_Date, history.product_family_id, history.Charge_Battery_Volt_Max, history.Subzone_Passage_Enter_Detect_Enable, history.Operation_Halt_Reason_ID));
            }
        }
    }
}

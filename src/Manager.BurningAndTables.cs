/*
 * Burns a new firmware image into a robot's controller and loads test-definition tables from SQL
 * Server into shared in-memory lists. The burn routine frees the robot's serial port and hands an
 * eight-slot settings array to one of two external programmers chosen by robot type. It turns page
 * counts into progress events, reopens the port and publishes a BurningResponseEvent with the
 * outcome. Sql_server_get_tables walks Db_tables and passes each fetched DataTable to that entry's
 * parse delegate; the Insert_..._to_list methods below take exactly that DataTable argument. These
 * loaders share state: tests must be loaded first, then devices, then commands, then results,
 * because each later table attaches to objects already found in Tests_type_table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Server.Events;
using System.IO;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Net.Mail;
using static Server.GlobalVariables;
using System.Runtime.ConstrainedExecution;
using System.Configuration;
using System.Runtime.InteropServices;
using SW_Version_Programmer;
using STM_Software_Programmer;
using System.Data;

namespace Server
{
    public static partial class Manager
    {
        // *************
        // *   Burn    *
        // *************
        private async static Task Burn_new_software_version(RobotType robot_type, string baud_rate, string path, string com_port = null, bool verify = false)
        {
            // The chosen baud rate is written to the application settings and saved before
            // anything else, so it is kept even when the burn later fails or throws. All waits in
            // this method are Thread.Sleep calls, so the calling thread stays blocked for the
            // whole burn.
            Properties.Settings.Default.update_version_baud_rate = baud_rate;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();

            try
            {
                // update_result holds the programmer's m_result. The RMP path reads 1 as still
                // programming and 2 as success, and the RX path also treats only 2 as success.
                int update_result = 0;
                var update_version_data = new string[8];

                // When no port is given, the port the robot link currently uses is taken.
                if (com_port == null) com_port = Robot_api.Communication_device.Get_port_name();
                // The port is released before the external programmer runs: one Close with a 200
                // ms pause, then Close is repeated every 50 ms until it reports true. If it never
                // reports true, this blocks without end.
                Robot_api.Communication_device.Close(); Thread.Sleep(200);
                while (!Robot_api.Communication_device.Close()) { Thread.Sleep(50); }
                path = path.Replace(@"\\", @"\");
                // The settings are fixed by index and labelled by the trailing comments. Slot 3 is
                // always the literal True and slot 7 asks for a single loop. The CPU memory size
                // is taken from the current Robot_info as its integer enum value.
                update_version_data[0] = verify.ToString();    // Verify
                update_version_data[1] = path;                 // Path
                update_version_data[2] = com_port;             // Com
                update_version_data[3] = "True";
                update_version_data[4] = "COMPort";            // Connection type
                update_version_data[5] = baud_rate;            // Baud rate
                update_version_data[6] = ((int)Robot_info.Cpu_memory_size).ToString();     // Cpu memory size
                update_version_data[7] = "1";                                               // Loop

                // The burn parameters are logged before the switch on robot type, so a failed run
                // still records what was attempted.
                Add_data_to_log("Burning Path", path);
                Add_data_to_log("Burning Com", com_port);
                Add_data_to_log("Burning Baud Rate", baud_rate);
                Add_line_to_log_file("Start Burning Proccess", "Robot Type - " + robot_type.ToString() + ", Burning Path - " + path + ", Com - " + com_port + ", baud_rate - " + baud_rate);

                // Only RMP, Handling 2.0 and RX robots are burned. Any other type matches no case,
                // publishes no BurningResponseEvent and goes straight to the final notification.
                switch (robot_type)
                {
                    case RobotType.RMP_robot:
                    case RobotType.Handling_2_0_robot:
                        {
                            try
                            { 
                                // The SW_Version_Programmer form is driven directly through its
                                // methods, and its m_result is polled for completion.
                                SW_Version_Programmer.FormMain software_programmer = new SW_Version_Programmer.FormMain(update_version_data);
                                software_programmer.Start_programming();
                                // Polls every LONG_TIME_FOR_ROBOT_RESPONSE while m_result is 1 and
                                // publishes percent complete. Example: 30 of 120 pages gives 3000
                                // / 120 = 25.0. With zero total pages, the double division gives
                                // NaN or infinity rather than throwing.
                                while (software_programmer.m_result == 1)
                                {
                                    Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                                    uint received_pages = software_programmer.Get_received_pages_number();
                                    uint total_pages = software_programmer.Get_total_pages_number();
                                    double progress = ((double)(received_pages * 100) / total_pages);
                                    Publish(new UpdateProgressBarEvent(ProccesState.burn, progress));
                                }
                                Thread.Sleep(SHORT_TIME_FOR_ROBOT_RESPONSE);
                                update_result = software_programmer.m_result;
                                // The port closed at the start is reopened for the robot link
                                // whatever the result, and the 300 ms wait follows before any
                                // result is published.
                                Robot_api.Communication_device.Open(5);
                                Thread.Sleep(300);
                                if (update_result == 2)
                                {
                                    Publish(new BurningResponseEvent(true, ""));
                                    Add_line_to_log_file("Burning Finish Success", "");
                                }
                                else
                                {
                                    // A failure publishes the programmer's user_info_str when it
                                    // is not empty, otherwise the numeric m_result as text.
                                    if (software_programmer.user_info_str != "")
                                    {
                                        Publish(new BurningResponseEvent(false, software_programmer.user_info_str));
                                    }
                                    else Publish(new BurningResponseEvent(false, update_result.ToString()));
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                // Aborting the burn thread publishes a failure with an empty
                                // reason and turns periodic robot communication back on. On .NET
                                // Framework the abort is rethrown when this catch ends, so the
                                // outer handler then logs the failure too.
                                Publish(new BurningResponseEvent(false, ""));
                                Robot_enable_periodic_communication(true);
                            }
                            catch (Exception e)
                            {
                                // Any other error publishes the last known update_result, which is
                                // still 0 if programming never returned. The error does not reach
                                // the outer handler, so no failure line is logged for it. The port
                                // closed at the start is given back to the robot link.
                                Robot_api.Communication_device.Open(5);
                                Publish(new BurningResponseEvent(false, update_result.ToString()));
                                Robot_enable_periodic_communication(true);
                            }
                        }
                        break;
                    case RobotType.RX_robot:
                        {
                            // The RX path uses the STM programmer, which is built with a null
                            // argument and then started once with the settings array. A start
                            // that fails is logged and burns nothing (update_result 1 is a failure).
                            STM_Software_Programmer.FormMain stm_software_programmer = new STM_Software_Programmer.FormMain(null);
                            try
                            {
                                stm_software_programmer.Start(true, update_version_data);
                            }
                            catch (Exception e)
                            {
                                Catch_exception(e, nameof(Burn_new_software_version));
                                update_result = 1;
                            }

                            if (update_result != 1)
                            {
                                stm_software_programmer.Software_version_program_start();
                                // m_result is read once after Software_version_program_start
                                // returns, so unlike the RMP path no progress events are published.
                                update_result = stm_software_programmer.m_result;
                            }

                            // Reopening the robot port is tried up to five times, waiting
                            // ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME between
                            // attempts. A failure is reported, but the telemetry request below
                            // still runs.
                            bool connection_ok = false;
                            for (int i = 0; i < 5; i++)
                            {
                                if (Robot_api.Communication_device.Open(5))
                                {
                                    connection_ok = true;
                                    break;
                                }
                                else Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                            }
                            if (!connection_ok) Publish(new BurningResponseEvent(false, "Can't Open Comport"));

                            // Request telemetry status for checking burning status
                            Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                            // The request is sent whatever update_result is, and the 1500 ms wait
                            // after it is the only spacing before the success check.
                            Get_robot_telemetry();
                            Thread.Sleep(1500);

                            // Success needs both m_result 2 and an answer from the robot. After
                            // waiting for messages, up to three Robot_dummy(300) attempts are
                            // made, and the first that returns true publishes success.
                            if (update_result == 2)
                            {
                                connection_ok = false;
                                Wait_for_robot_response(false, ROBOT_GET_MESSAGES_DEFAULT_TIME);

                                for (int i = 0; i < 3; i++)
                                {
                                    if (Robot_dummy(300))
                                    {
                                        Add_line_to_log_file("Burning Finish Success", "");
                                        connection_ok = true;
                                        Publish(new BurningResponseEvent(true, ""));
                                        break;
                                    }
                                }
                                // If all three attempts fail, the burn is reported as failed even
                                // though the programmer itself returned 2.
                                if (!connection_ok) Publish(new BurningResponseEvent(false, "Can't Communicate With The Robot"));
                            }
                            else Publish(new BurningResponseEvent(false, ""));
                        }
                        break;
                }

                // Reached after every handled case, including an unmatched robot type and the
                // caught RMP errors. It is skipped only when an exception reaches the outer catch.
                Publish(new UserNotificationEvent(disable_buttons: true));
            }
            catch (Exception e)
            {
                // Errors outside the RMP inner handlers end here, such as those from the RX path
                // or from closing the port. This handler itself publishes no BurningResponseEvent.
                Add_line_to_log_file("Burning Finish Failed", "");
                Catch_exception(e, nameof(Burn_new_software_version));
            }
        }


        // ****************************************************
        // *                  Run sql statements              *
        // ****************************************************
        private static void Sql_server_get_tables(DatabaseAPI db_handler)
        {

            DateTime last_update_date = new DateTime();

            // The handler is shared, so its catalog is reassigned on every pass before the fetch.
            // The order of Db_tables is the load order, which matters for the dependent Insert
            // methods.
            foreach (DbTablesType db_table_entry in Db_tables)
            {
                DataTable db_table = new DataTable();
                db_handler.Database_initial_catalog = db_table_entry.Db_name;
                db_table = db_handler.Get_table(db_table_entry.Table_name, db_table_entry.Column_name_for_sorting); ; // Save data in DataSet to new DataTable
                // The rows come back sorted by the entry's sorting column and are then parsed by
                // that entry's own delegate.
                db_table_entry.Save_table_function(db_table);                                                    // Parse DataTable to objects
                last_update_date = db_handler.Get_last_updated_date_time(db_table_entry.Table_name);
                // Each pass appends one backup record with the fetched table and its last update
                // time. The list is not cleared here, so repeated calls add the same tables again.
                Remote_sql_server_tables_to_backup.Add(new LocalDatabaseBackupType(db_table_entry.Db_name, db_table_entry.Table_name, db_table, last_update_date));
            }

            return;
        }


        /// <summary>
        /// Rebuilds Bit_input_params_table from scratch, one BitTestInputParam per row. Every
        /// column is indexed directly, so a missing column throws. The catch sends a notification,
        /// clears Network_connection and leaves the rows already parsed in the list.
        /// </summary>
        public static void Insert_bit_input_param_table_to_list(DataTable data_table)
        {
            Bit_input_params_table = new List<BitTestInputParam>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    BitTestInputParam new_input_param = new BitTestInputParam();

                    // Integer columns are unboxed with (int), so the column must hold Int32
                    // values. A bigint or smallint value throws InvalidCastException and ends
                    // parsing of the whole table.
                    if (row["Product Family ID"] != DBNull.Value) new_input_param.robot_type = (int)row["Product Family ID"];
                    if (row["Test ID"] != DBNull.Value) new_input_param.test_id = (int)row["Test ID"];
                    if (row["Test Name"] != DBNull.Value) new_input_param.test_name = row["Test Name"].ToString();
                    if (row["Software Release ID"] != DBNull.Value) new_input_param.software_release_id = (int)row["Software Release ID"];
                    if (row["Software Test ID"] != DBNull.Value) new_input_param.software_test_id = (int)row["Software Test ID"];
                    if (row["Mainboard ID"] != DBNull.Value) new_input_param.mainboard_id = (int)row["Mainboard ID"];
                    if (row["API version ID"] != DBNull.Value) new_input_param.api_version_id = (int)row["API version ID"];

                    // Up to 50 name/value pairs are read in order, stopping at the first null
                    // name, so pairs must be contiguous. Example: names 1 and 2 set and 3 null
                    // gives two params, and any set from 4 to 50 are ignored. A name with a null
                    // value throws, because DBNull cannot be cast to int.
                    for (int i = 1; i <= SMART_TEST_MAX_INPUT_PARAM; i++)
                    {
                        if (row["Input Param " + i + " Name"] != DBNull.Value)
                        {
                            BitTestInputParam.InputParam input_param = new BitTestInputParam.InputParam(row["Input Param " + i + " Name"].ToString(), (int)row["Input Param " + i + " Value"]);
                            new_input_param.input_params.Add(input_param);
                        }
                        else break;
                    }

                    Bit_input_params_table.Add(new_input_param);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5353, "Insert Bit input param table");
            }
        }

        /// <summary>
        /// Follows the input-table scheme but keeps only output parameter names, up to 50
        /// contiguous ones, stopping at the first null name.
        /// </summary>
        public static void Insert_bit_output_param_table_to_list(DataTable data_table)
        {
            Bit_output_params_table = new List<BitTestOutputParam>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    BitTestOutputParam new_output_param = new BitTestOutputParam();

                    if (row["Product Family ID"] != DBNull.Value) new_output_param.robot_type = (int)row["Product Family ID"];
                    if (row["Test ID"] != DBNull.Value) new_output_param.test_id = (int)row["Test ID"];
                    if (row["Test Name"] != DBNull.Value) new_output_param.test_name = row["Test Name"].ToString();

                    for (int i = 1; i <= SMART_TEST_MAX_OUTPUT_PARAM; i++)
                    {
                        if (row["Output Param " + i + " Name"] != DBNull.Value)
                        {
                            new_output_param.output_param_names.Add(row["Output Param " + i + " Name"].ToString());
                        }
                        else break;
                    }

                    Bit_output_params_table.Add(new_output_param);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5394, "Insert bit output param table");
            }
        }

        /// <summary>
        /// Builds one BitTestErrorMessage per row with no grouping, so duplicate test and bit pairs
        /// are all kept in row order.
        /// </summary>
        public static void Insert_bit_error_messages_table_to_list(DataTable data_table)
        {
            Bit_error_messages_table = new List<BitTestErrorMessage>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    BitTestErrorMessage new_error = new BitTestErrorMessage();

                    if (row["Product Family ID"] != DBNull.Value) new_error.robot_type = (int)row["Product Family ID"];
                    if (row["Test ID"] != DBNull.Value) new_error.test_id = (int)row["Test ID"];
                    if (row["Error Bit Number"] != DBNull.Value) new_error.error_bit_number = (int)row["Error Bit Number"];
                    if (row["Message"] != DBNull.Value) new_error.message= row["Message"].ToString();

                    Bit_error_messages_table.Add(new_error);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5427, "Insert bit error messages table");
            }
        }

        /// <summary>
        /// Rebuilding Tests_type_table drops any devices, commands and results attached to the
        /// previous list, so those tables must be loaded again after this one. Every column is
        /// optional: Columns.Contains lets a table without a column leave that property at its
        /// default instead of throwing.
        /// </summary>
        public static void Insert_tests_type_table_to_list(DataTable data_table)
        {
            Tests_type_table = new List<TestType>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    TestType test = new TestType();

                    if (data_table.Columns.Contains("Test ID") && row["Test ID"] != DBNull.Value) test.Test_id = (int)row["Test ID"];
                    if (data_table.Columns.Contains("Test Name") && row["Test Name"] != DBNull.Value) test.Test_name = row["Test Name"].ToString();
                    if (data_table.Columns.Contains("Robot Type") && row["Robot Type"] != DBNull.Value) test.Robot_type = (int)row["Robot Type"];
                    // Robot Configuration is stored as one string and converted to a list of ints
                    // by the shared helper.
                    if (data_table.Columns.Contains("Robot Configuration") && row["Robot Configuration"] != DBNull.Value) test.Robot_configuration = GlobalFunctions.Convert_db_string_format_to_List_int(row["Robot Configuration"].ToString());

                    // These two IDs go through int.Parse on the text, so any numeric column type,
                    // or an integer stored as text, is accepted. Non-numeric text throws
                    // FormatException.
                    if (data_table.Columns.Contains("Software Release ID") && row["Software Release ID"] != DBNull.Value) test.Software_release_id = int.Parse(row["Software Release ID"].ToString());
                    if (data_table.Columns.Contains("Software Test ID") && row["Software Test ID"] != DBNull.Value) test.Software_test_id = int.Parse(row["Software Test ID"].ToString());
                    if (data_table.Columns.Contains("Mainboard ID") && row["Mainboard ID"] != DBNull.Value) test.Mainboard_id = (int)row["Mainboard ID"];
                    if (data_table.Columns.Contains("API version ID") && row["API version ID"] != DBNull.Value) test.Api_version_id = (int)row["API version ID"];

                    if (data_table.Columns.Contains("Button Text") && row["Button Text"] != DBNull.Value) test.Button_text = row["Button Text"].ToString();
                    if (data_table.Columns.Contains("Button Image Path") && row["Button Image Path"] != DBNull.Value) test.Button_image_path = row["Button Image Path"].ToString();
                    if (data_table.Columns.Contains("Show In Tests") && row["Show In Tests"] != DBNull.Value) test.Show_in_tests = (bool)row["Show In Tests"];
                    if (data_table.Columns.Contains("Show In Calibrations") && row["Show In Calibrations"] != DBNull.Value) test.Show_in_calibrations = (bool)row["Show In Calibrations"];
                    if (data_table.Columns.Contains("Show In Bit Tests") && row["Show In Bit Tests"] != DBNull.Value) test.Show_in_bit_test = (bool)row["Show In Bit Tests"];
                    if (data_table.Columns.Contains("Show In Bit Calibration") && row["Show In Bit Calibration"] != DBNull.Value) test.Show_in_bit_calibration = (bool)row["Show In Bit Calibration"];

                    if (data_table.Columns.Contains("Test Image Path") && row["Test Image Path"] != DBNull.Value) test.Test_image_path = row["Test Image Path"].ToString();
                    if (data_table.Columns.Contains("Test Message") && row["Test Message"] != DBNull.Value) test.Test_message = row["Test Message"].ToString();

                    if (data_table.Columns.Contains("Show On Debug Mode") && row["Show On Debug Mode"] != DBNull.Value) test.Show_on_debug_mode = (bool)row["Show On Debug Mode"];

                    if (data_table.Columns.Contains("Required Loops") && row["Required Loops"] != DBNull.Value) test.Required_loops = (int)row["Required Loops"];
                    // Required Time must arrive as a TimeSpan, which is how SqlClient returns a
                    // SQL time column; any other type throws InvalidCastException.
                    if (data_table.Columns.Contains("Required Time") && row["Required Time"] != DBNull.Value) test.Required_time = (TimeSpan)row["Required Time"];

                    if (data_table.Columns.Contains("Show On Beta Version") && row["Show On Beta Version"] != DBNull.Value) test.Show_on_beta_version = (bool)row["Show On Beta Version"];
                    if (data_table.Columns.Contains("Show On Release Version") && row["Show On Release Version"] != DBNull.Value) test.Show_on_release_version = (bool)row["Show On Release Version"];
                    if (data_table.Columns.Contains("Show On Dev Version") && row["Show On Dev Version"] != DBNull.Value) test.Show_on_dev_version = (bool)row["Show On Dev Version"];

                    Tests_type_table.Add(test);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5515, "Insert Test type table");
            }
        }

        /// <summary>
        /// Attaches commands to tests already in Tests_type_table instead of building its own list.
        /// Nothing is cleared first, so a second call without reloading tests adds each command
        /// again. Devices must already be loaded, because Device Id is resolved against the test's
        /// Devices.
        /// </summary>
        public static void Insert_test_commands_table_to_list(DataTable data_table)
        {
            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    TestCommandType command = new TestCommandType();
                    if (data_table.Columns.Contains("Test Id") && row["Test Id"] != DBNull.Value) command.Test_id = (int)row["Test Id"];
                    if (data_table.Columns.Contains("Command Id") && row["Command Id"] != DBNull.Value) command.Command_id = (int)row["Command Id"];
                    // The function ID is unboxed straight into the CommandFunctions enum, which
                    // works only when the column type matches the enum's underlying type.
                    if (data_table.Columns.Contains("Command Function Id") && row["Command Function Id"] != DBNull.Value) command.Command_function = (CommandFunctions)row["Command Function Id"];
                    if (data_table.Columns.Contains("Command Name") && row["Command Name"] != DBNull.Value) command.Command_name = row["Command Name"].ToString();
                    if (data_table.Columns.Contains("API Message ID") && row["API Message ID"] != DBNull.Value) command.Api_message_id = (int)row["API Message ID"];
                    if (data_table.Columns.Contains("Api Message Type") && row["Api Message Type"] != DBNull.Value) command.Api_message_type = (int)row["Api Message Type"];
                    // TryParse is used here and for the two button enums below. Text that does not
                    // parse leaves the field at its type's default rather than throwing.
                    if (data_table.Columns.Contains("Sub Api Message Type") && row["Sub Api Message Type"] != DBNull.Value) byte.TryParse(row["Sub Api Message Type"].ToString(), out command.Sub_api_message_type);
                    if (data_table.Columns.Contains("Wait For Result") && row["Wait For Result"] != DBNull.Value) command.Wait_for_result = (bool)row["Wait For Result"];
                    if (data_table.Columns.Contains("Parameters") && row["Parameters"] != DBNull.Value) command.Parameters = row["Parameters"].ToString();
                    if (data_table.Columns.Contains("User Message") && row["User Message"] != DBNull.Value) command.User_message = row["User Message"].ToString();
                    if (data_table.Columns.Contains("Image Path") && row["Image Path"] != DBNull.Value) command.Image_path = row["Image Path"].ToString();
                    if (data_table.Columns.Contains("Pass Next Command") && row["Pass Next Command"] != DBNull.Value) command.Pass_next_command = (int)row["Pass Next Command"];
                    // Fail Next Command is kept as text, whereas Pass Next Command above must be
                    // an int.
                    if (data_table.Columns.Contains("Fail Next Command") && row["Fail Next Command"] != DBNull.Value) command.Fail_next_command = row["Fail Next Command"].ToString();
                    if (data_table.Columns.Contains("Pass User Message") && row["Pass User Message"] != DBNull.Value) command.Pass_user_message = row["Pass User Message"].ToString();
                    if (data_table.Columns.Contains("Pass Image Path") && row["Pass Image Path"] != DBNull.Value) command.Pass_Image_Path = row["Pass Image Path"].ToString();
                    if (data_table.Columns.Contains("Fail User Message") && row["Fail User Message"] != DBNull.Value) command.Fail_user_message = row["Fail User Message"].ToString();
                    if (data_table.Columns.Contains("Fail Image Path") && row["Fail Image Path"] != DBNull.Value) command.Fail_Image_Path = row["Fail Image Path"].ToString();
                    if (data_table.Columns.Contains("Ok Button Text") && row["Ok Button Text"] != DBNull.Value) Enum.TryParse(row["Ok Button Text"].ToString(), out command.Ok_button_text);
                    if (data_table.Columns.Contains("Cancel Button Text") && row["Cancel Button Text"] != DBNull.Value) Enum.TryParse(row["Cancel Button Text"].ToString(), out command.Cancel_button_text);
                    if (data_table.Columns.Contains("Internal Command ID") && row["Internal Command ID"] != DBNull.Value) command.Internal_command_id = (int)row["Internal Command ID"];
                    if (data_table.Columns.Contains("Internal Test ID") && row["Internal Test ID"] != DBNull.Value) command.Internal_test_id = (int)row["Internal Test ID"];
                    if (data_table.Columns.Contains("Max Communication Retry") && row["Max Communication Retry"] != DBNull.Value) command.Max_communication_retry = (int)row["Max Communication Retry"];
                    if (data_table.Columns.Contains("Delay") && row["Delay"] != DBNull.Value) command.Delay = (int)row["Delay"];
                    if (data_table.Columns.Contains("Is Cancel Button Stop Test") && row["Is Cancel Button Stop Test"] != DBNull.Value) command.Is_cancel_button_stop_test = (bool)row["Is Cancel Button Stop Test"];
                    if (data_table.Columns.Contains("Loop Id") && row["Loop Id"] != DBNull.Value) command.Loop_id = (int)row["Loop Id"];
                    if (data_table.Columns.Contains("Device Id") && row["Device Id"] != DBNull.Value)
                    {
                        command.Device_id = (int)row["Device Id"];
                        // The device is found by Test_id, then Device_id. A test ID missing from
                        // Tests_type_table throws and stops the load, while a missing device
                        // leaves Device_type at what Find returns when nothing matches.
                        command.Device_type = Tests_type_table.Find(test => test.Test_id == command.Test_id).Devices.Find(device => device.Device_id == command.Device_id);
                    }
                    // Each command goes to the first test with the same Test_id. A command whose
                    // test is absent throws and aborts the remaining rows, though rows before it
                    // stay attached.
                    Tests_type_table.Find(test => test.Test_id == command.Test_id).Test_commands.Add(command);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5615, "Insert Test commands table");
            }
        }

        /// <summary>
        /// Adds each device to the Devices list of its test, so Tests_type_table must be loaded
        /// first, and this must run before the commands table. Columns are indexed directly, so
        /// every listed column has to exist.
        /// </summary>
        public static void Insert_test_devices_table_to_list(DataTable data_table)
        {
            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    TestDeviceType device = new TestDeviceType();

                    if (row["Test ID"] != DBNull.Value) device.Test_id = (int)row["Test ID"];
                    if (row["Device ID"] != DBNull.Value) device.Device_id = (int)row["Device ID"];
                    // Device Type and Robot Type are unboxed into their enums, and a value with no
                    // named member is still stored as its number.
                    if (row["Device Type"] != DBNull.Value) device.Device_type = (DeviceType)row["Device Type"];
                    if (row["Robot Type"] != DBNull.Value) device.Robot_type = (RobotType)row["Robot Type"];
                    if (row["Device Name"] != DBNull.Value) device.Device_name = row["Device Name"].ToString();
                    // Spaces are removed from the port name, so "COM 3" is stored as "COM3".
                    if (row["Default Com"] != DBNull.Value) device.Default_com = row["Default Com"].ToString().Replace(" ", "");

                    Tests_type_table.Find(test => test.Test_id == device.Test_id).Devices.Add(device);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5652, "Insert Test devices table");
            }
        }

        /// <summary>
        /// Attaches each result to a command within its test, so tests and commands must already be
        /// loaded.
        /// </summary>
        public static void Insert_test_results_table_to_list(DataTable data_table)
        {
            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    TestResultType test_result = new TestResultType();

                    if (row["Test Id"] != DBNull.Value) test_result.Test_id = (int)row["Test Id"];
                    if (row["Command Id"] != DBNull.Value) test_result.Command_id = (int)row["Command Id"];
                    if (row["Result Name"] != DBNull.Value) test_result.Result_name = row["Result Name"].ToString();
                    if (row["Result Index"] != DBNull.Value) test_result.Result_index = (int)row["Result Index"];
                    if (row["Min Expected Value"] != DBNull.Value) test_result.Min_expected_value = (int)row["Min Expected Value"];
                    if (row["Max Expected Value"] != DBNull.Value) test_result.Max_expected_value = (int)row["Max Expected Value"];
                    // A row with Expected Values also sets Result_function to Equal_to_value. Rows
                    // without it leave Result_function at the default that TestResultType gives.
                    if (row["Expected Values"] != DBNull.Value)
                    {
                        test_result.Expected_values = GlobalFunctions.Convert_db_string_format_to_List_int(row["Expected Values"].ToString());
                        test_result.Result_function = TestResultFunctions.Equal_to_value;
                    }
                    if (row["Analize Function"] != DBNull.Value) test_result.Analize_function = (ResultAnalizeFunction)row["Analize Function"];
                    if (row["Sampling Time"] != DBNull.Value) test_result.Sampling_time = (int)row["Sampling Time"];
                    if (row["Sampling Number"] != DBNull.Value) test_result.Sampling_number = (int)row["Sampling Number"];
                    if (row["Sampling Delay"] != DBNull.Value) test_result.Sampling_delay = (int)row["Sampling Delay"];
                    if (row["Sampling Timeout"] != DBNull.Value) test_result.Sampling_timeout = (int)row["Sampling Timeout"];
                    if (row["Required Value Min"] != DBNull.Value) test_result.Required_value_min = (int)row["Required Value Min"];
                    if (row["Required Value Max"] != DBNull.Value) test_result.Required_value_max = (int)row["Required Value Max"];
                    // Loop Id is optional. When the column is absent, Loop_id keeps its default,
                    // and the target command is then matched on that default.
                    if (data_table.Columns.Contains("Loop Id") && row["Loop Id"] != DBNull.Value) test_result.Loop_id = (int)row["Loop Id"];


                    // The command must match both Command_id and Loop_id, so a command repeated in
                    // several loops gets its own results. A missing test or command makes the
                    // chained access throw and ends the load.
                    Tests_type_table.Find(test => test.Test_id == test_result.Test_id).Test_commands.Find(command => command.Command_id == test_result.Command_id && command.Loop_id == test_result.Loop_id).Test_Results.Add(test_result);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5720, "Insert Test results table");
            }
        }

        /// <summary>
        /// Rebuilds Robot_models_table. Unlike the other loaders, a failure here is reported
        /// through Show_user_message instead of Send_notifications.
        /// </summary>
        public static void Insert_model_table_to_list(DataTable data_table)
        {
            Robot_models_table = new List<RobotModel>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    RobotModel model = new RobotModel();

                    // The lowercase column names still resolve, because DataRow lookup by name
                    // falls back to a case-insensitive match.
                    if (row["product family id"] != DBNull.Value) model.robot_type = (int)row["product family id"];
                    if (row["model id"] != DBNull.Value) model.model_id = (int)row["model id"];
                    if (row["model name"] != DBNull.Value) model.model_name = row["model name"].ToString();
                    if (row["product line name"] != DBNull.Value) model.product_line_name = row["product line name"].ToString();

                    Robot_models_table.Add(model);
                }
            }
            catch (Exception e)
            {
                Show_user_message("SQL DATA", "There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5754, "Insert model table");
            }
        }

        /// <summary>
        /// Rebuilds Software_version_table with one entry per row. Any failure stops the table at
        /// the first bad row, and the rows before it are kept.
        /// </summary>
        public static void Insert_software_versions_table_to_list(DataTable data_table)
        {
            Software_version_table = new List<SoftwareVerions>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    SoftwareVerions software_version = new SoftwareVerions();

                    if (row["Robot Type"] != DBNull.Value) software_version.Robot_type = (int)row["Robot Type"];
                    if (row["Configuration"] != DBNull.Value) software_version.Configuration = (int)row["Configuration"];

                    // Mainboard Versions and ESB are stored as delimited strings. The shared
                    // GlobalFunctions helpers expand them into an int list and a list,
                    // respectively.
                    if (row["Mainboard Versions"] != DBNull.Value) software_version.Mainboard_versions = GlobalFunctions.Convert_db_string_format_to_List_int(row["Mainboard Versions"].ToString());
                    if (row["Software Version Path"] != DBNull.Value) software_version.Software_version_path = row["Software Version Path"].ToString();

                    if (row["Software Version Release Id"] != DBNull.Value) software_version.software_version_release_id = (int)row["Software Version Release Id"];
                    if (row["Software Version Test Id"] != DBNull.Value) software_version.software_version_test_id = (int)row["Software Version Test Id"];

                    if (row["ESB"] != DBNull.Value) software_version.esb = GlobalFunctions.Convert_db_string_format_to_List(row["ESB"].ToString());
                    if (row["Comments"] != DBNull.Value) software_version.comments = row["Comments"].ToString();
                    if (row["ROM CRC"] != DBNull.Value) software_version.Rom_crc = (int)row["ROM CRC"];
                    // Cpu Memory Size is read as text and parsed by Enum.Parse, which accepts a
                    // member name or a number, even one with no named member. Anything else throws
                    // ArgumentException, which the catch below handles and which ends the whole
                    // table.
                    if (row["Cpu Memory Size"] != DBNull.Value) software_version.cpu_memory_size = (RobotCpuMemorySize)Enum.Parse(typeof(RobotCpuMemorySize), (row["Cpu Memory Size"].ToString()));

                    Software_version_table.Add(software_version);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, MethodBase.GetCurrentMethod().Name, 5806, "Insert software version");
            }
        }
    }
}

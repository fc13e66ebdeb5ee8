/*
 * Coordinates robot testing and station setup. It starts built-in robot tests and routes their
 * results to the bit-test or diagnostic handler using the shared Is_bit_test flag. It reads
 * numeric results out of a device's RobotAPI response table and turns error bitmasks into messages
 * using GlobalVariables tables. It cancels running tests and writes new test definitions to SQL
 * Server as one transactional batch. It also fills in missing user settings, mirrors them into
 * static flags, and builds the map of remote files that are newer or different from the local
 * copies. Start_bit_test must run before result handling so that the error lists and the routing
 * flag are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using Server.API;
using Server.Properties;
using STM_Software_Programmer;
using Server.Events;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Prepares shared state and asks the robot to start a built-in test; param_to_change, when
        /// given, carries parameter overrides keyed by id and is passed through unchanged to
        /// Robot_start_bit.
        /// </summary>
        public static void Start_bit_test(Byte test_type, int test_id, Dictionary<int, string> param_to_change = null)
        {
            // Test_result_handler reads this flag to send incoming results to Bit_result_handler
            // instead of the diagnostic handler.
            Is_bit_test = true;
            // Fresh lists replace those of any earlier test, so messages never carry over between
            // runs; Stop_test_by_system_failure relies on this list being non-null.
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();
            Robot_api.Robot_start_bit(test_type, test_id, param_to_change, true, LONG_TIME_FOR_ROBOT_RESPONSE, 3);
        }

        /// <summary>
        /// The device type's hash code (an enum's underlying value) selects the entry in Devices,
        /// which must be a RobotAPI or the call fails on null. Response_info is indexed by the
        /// position Get_index_of_enum_value gives for the Telemetry message, and index picks the
        /// parameter within that response.
        /// </summary>
        public static long Get_telemetry_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[device.Device_type.GetHashCode()] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;
        }

        /// <summary>
        /// Reads the value the same way as Get_telemetry_result, but from the response slot of the
        /// Miscellaneous message.
        /// </summary>
        public static long Get_miscellaneous_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[device.Device_type.GetHashCode()] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Miscellaneous")].api_parameters[index].parameter;
        }

        /// <summary>
        /// Reads the value the same way as Get_telemetry_result, but from the response slot of the
        /// Eeprom_param_get message.
        /// </summary>
        public static long Get_eeprom_param_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[device.Device_type.GetHashCode()] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Eeprom_param_get")].api_parameters[index].parameter;
        }

        /// <summary>
        /// Passes the button the user chose in a dialog on to Testing, which is waiting for that
        /// answer.
        /// </summary>
        public static void User_response_ready(GlobalVariables.DialogsUserButton user_selected_button)
        {
            Testing.User_response_ready(user_selected_button);
        }

        /// <summary>
        /// Routes one result set according to Is_bit_test, which Start_bit_test sets. Only the
        /// bit-test path uses the test id and the output names and values; the diagnostic path gets
        /// just the error and warning masks and the smart_test flag.
        /// </summary>
        public static void Test_result_handler(int bit_test_id, List<string> output_names, List<string> output_values, long bit_errors, long bit_warnings, bool smart_test)
        {
            if (Is_bit_test)
                Testing.Bit_result_handler(bit_test_id, output_names, output_values, bit_errors, bit_warnings);
            else
                Testing.Diagnostic_bit_result_handler(bit_errors, bit_warnings, smart_test);
        }

        /// <summary>
        /// Gathers the input parameters defined for test_type on the connected robot type and
        /// publishes them as two parallel lists, so keys[i] belongs with values[i].
        /// </summary>
        public static void Get_bit_test_input_params(int test_type)
        {
            List<string> keys = new List<string>();
            List<string> values = new List<string>();

            // Every table entry that matches both robot type and test id adds its parameters, so
            // duplicate names can appear in the published lists.
            foreach (GlobalVariables.BitTestInputParam param in GlobalVariables.Bit_input_params_table)
            {
                if (param.robot_type == Robot_info.Robot_type.GetHashCode() && param.test_id == test_type)
                {
                    foreach (GlobalVariables.BitTestInputParam.InputParam input_param in param.input_params)
                    {
                        keys.Add(input_param.param_name);
                        values.Add(input_param.param_value.ToString());
                    }
                }
            }
            // Publishes the result as an event instead of returning it; a test with no matching
            // entries publishes two empty lists.
            Publish(new BitTestInputsEvent(keys, values));
        }

        /// <summary>
        /// Does the same lookup as the overload above, but for an explicit robot type, and returns
        /// a name-to-value dictionary instead of publishing an event.
        /// </summary>
        public static Dictionary<string, string> Get_bit_test_input_params(int test_type, GlobalVariables.RobotType robot_type)
        {
            Dictionary<string, string> bit_input_params = new Dictionary<string, string>();

            foreach (GlobalVariables.BitTestInputParam param in GlobalVariables.Bit_input_params_table)
            {
                if (param.robot_type == robot_type.GetHashCode() && param.test_id == test_type)
                {
                    foreach (GlobalVariables.BitTestInputParam.InputParam input_param in param.input_params)
                    {
                        // Dictionary.Add throws ArgumentException if two matching entries share a
                        // parameter name, so names must be unique per test and robot type.
                        bit_input_params.Add(input_param.param_name, input_param.param_value.ToString());
                    }
                }
            }
            return bit_input_params;
        }

        /// <summary>
        /// Converts a test type name to its numeric id with Get_index_of_enum_value on
        /// BitNormalType, then decodes as the overload below does.
        /// </summary>
        public static List<string> Get_bit_error_messages(string bit_test_type, GlobalVariables.RobotType robot_type, long error_number)
        {
            return Get_bit_error_messages(Get_index_of_enum_value("BitNormalType", bit_test_type), robot_type, error_number);
        }

        /// <summary>
        /// Turns an error bitmask into messages. It first builds a bit-number-to-message table for
        /// this test and robot type, then walks bits 0 to 31 from lowest to highest. For example,
        /// error_number 5 (binary 101) has bits 0 and 2 set, so it yields the messages for bits 0
        /// and 2, in that order, if the table has them.
        /// </summary>
        public static List<string> Get_bit_error_messages(int bit_test_id, GlobalVariables.RobotType robot_type, long error_number)
        {
            // bit_mask is the mask for the current bit and doubles on each pass: 1, 2, 4 and so on up
            // to bit 31. Bits of error_number above 31 are never examined.
            long bit_mask = 1;
            int total_error_bits = 32;

            Dictionary<int, string> bit_errors_table = new Dictionary<int, string>();
            List<string> bit_error_messages = new List<string>();

            foreach (GlobalVariables.BitTestErrorMessage error_message in GlobalVariables.Bit_error_messages_table)
            {

                if (error_message.test_id == bit_test_id && error_message.robot_type == robot_type.GetHashCode())
                {
                    // Add throws if the message table lists the same bit number twice for one test
                    // and robot type.
                    bit_errors_table.Add(error_message.error_bit_number, error_message.message);
                }

            }

            for (int i = 0; i < total_error_bits; i++)
            {
                if ((error_number & bit_mask) != 0)
                {
                    // A set bit with no message defined is skipped without notice, so an unknown
                    // error can produce an empty list.
                    if (bit_errors_table.ContainsKey(i))
                    {
                        bit_error_messages.Add(bit_errors_table[i]);
                    }
                }
                bit_mask <<= 1;
            }
            return bit_error_messages;
        }

        /// <summary>
        /// Ends the wait for a bit result early and records the failure text with the test's error
        /// messages.
        /// </summary>
        public static void Stop_test_by_system_failure(string system_failure)
        {
            // The list stays null until Start_bit_test first runs, so the message is dropped if no
            // test has started yet.
            if (GlobalVariables.Bit_errors_messages != null)
                GlobalVariables.Bit_errors_messages.Add(system_failure);

            // Clearing this flag releases whichever code is waiting on Wait_for_bit_result for a
            // result.
            Wait_for_bit_result = false;
        }

        /// <summary>
        /// Cancels the running test. It marks the test as canceled and, unless told not to, sends
        /// the robot a cancel press that suits its type; pass false when the robot must not be
        /// contacted.
        /// </summary>
        public static void Cancel_diagnostic_proccess(bool send_stop_to_robot = true)
        {
            try
            {
                // The flag is set before any robot I/O, so the test loop sees the cancel even if
                // sending the button fails.
                Testing.Test_canceled = true;
                if (send_stop_to_robot)
                {
                    Byte button_cancel;
                    // Each robot type names its cancel button in a different enum, and RC and RX
                    // also use different entries of the same enum.
                    switch (Robot_info.Robot_type)
                    {
                        case GlobalVariables.RobotType.RC_robot:
                            button_cancel = (Byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop_cancel");
                            break;

                        case GlobalVariables.RobotType.RS_robot:
                            button_cancel = (Byte)Get_index_of_enum_value("MenuButtonsIndex", "button_cancel");
                            break;

                        case GlobalVariables.RobotType.RX_robot:
                            button_cancel = (Byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop");
                            break;

                        default:
                            button_cancel = 50;
                            break;
                    }

                    Robot_fake_button_press(button_cancel);
                    // RX robots also get an automatic-operation command with a single zero byte
                    // after the stop press.
                    if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                    {
                        // Gives the robot 400 ms to handle the stop press before the next command
                        // is sent.
                        Thread.Sleep(400);
                        Robot_api.Robot_automatic_operation(new List<byte> { 0 });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported through Catch_exception, so a failed cancel never
                // reaches the caller; Test_canceled stays set regardless.
                Catch_exception(ex, "Cancel_diagnostic_proccess", 3203, "");
            }
        }

        /// <summary>
        /// Writes each test definition, with its devices, commands and result limits, as a single
        /// T-SQL batch inside one transaction. The batch returns the new test id and any error,
        /// which are published as an AddNewTestEvent.
        /// </summary>
        public static void Insert_new_test(List<GlobalVariables.TestType> tests)
        {
            StringBuilder query;

            // Uses the first server in Sql_server_dns_list that accepts a connection and stops
            // looking after it; if none answers, Remote_sql_server_connection keeps its earlier
            // value and no new SqlAPI is made.
            foreach (GlobalVariables.SqlParamType sql_param in Sql_server_dns_list)
            {
                if (Check_sql_connection(sql_param.Dns_path, sql_param.User_name, sql_param.Password, sql_param.Port))
                {
                    // The port is appended directly to the DNS path to form Database_path.
                    Database_api = new SqlAPI() { Database_path = sql_param.Dns_path + sql_param.Port, Database_username = sql_param.User_name, Database_password = sql_param.Password, Database_initial_catalog = Local_sql_server_path.Default_db };
                    Remote_sql_server_connection = true;
                    break;
                }
            }
            // Whatever catalog was chosen at connection time, the inserts always target the
            // SW_ROBOTESTS catalog.
            Database_api.Database_initial_catalog = "SW_ROBOTESTS";
            query = new StringBuilder();
            // The whole batch runs in one TRY block and one transaction, so a failing insert rolls
            // back every test in the list, not only the one that failed.
            query.Append("BEGIN TRY ");
            query.Append("BEGIN TRANSACTION ");
            // @NewTestId is declared once per batch and overwritten for each test, so the final
            // SELECT returns the id of the last test inserted.
            query.Append("declare @NewTestId as int ");
            if (Remote_sql_server_connection)
            {
                try
                {
                    foreach (GlobalVariables.TestType test in tests)
                    {
                        query.Append("INSERT INTO [Test Types]");
                        query.Append(" (");
                        // Starts at column 1, so the first entry of Column_names is left out of
                        // the insert list; the values below supply one entry for each remaining
                        // column, in the same order.
                        for (int column = 1; column < GlobalVariables.SqlServerRobotestTestTypeTableColumnNames.Column_names.Count(); column++)
                        {
                            if (column == GlobalVariables.SqlServerRobotestTestTypeTableColumnNames.Column_names.Count() - 1)
                                query.Append("[" + GlobalVariables.SqlServerRobotestTestTypeTableColumnNames.Column_names[column] + "]");
                            else
                                query.Append("[" + GlobalVariables.SqlServerRobotestTestTypeTableColumnNames.Column_names[column] + "],");
                        }
                        query.Append(") ");
                        query.Append("VALUES(");
                        //Insert to test types table
                        query.Append(Get_valid_sql_row_value(test.Test_name) + ",");
                        query.Append(Get_valid_sql_row_value(test.Robot_type.GetHashCode().ToString()) + ",");
                        // Joins the configuration ids with commas and drops the trailing comma,
                        // for example [1, 3] becomes "1,3"; an empty list gives an empty string,
                        // which Get_valid_sql_row_value writes as NULL.
                        string Robot_configuration_str = string.Empty;
                        foreach (int configuration_type in test.Robot_configuration)
                        {
                            Robot_configuration_str += configuration_type.ToString() + ",";
                        }
                        if (Robot_configuration_str.EndsWith(","))
                            Robot_configuration_str = Robot_configuration_str.Remove(Robot_configuration_str.Length - 1);
                        query.Append(Get_valid_sql_row_value(Robot_configuration_str) + ",");
                        query.Append(Get_valid_sql_row_value(test.Required_loops) + ",");
                        query.Append(Get_valid_sql_row_value(test.Required_time) + ",");
                        query.Append(Get_valid_sql_row_value(test.Software_release_id) + ",");
                        query.Append(Get_valid_sql_row_value(test.Software_test_id) + ",");
                        query.Append(Get_valid_sql_row_value(test.Mainboard_id) + ",");
                        query.Append(Get_valid_sql_row_value(test.Api_version_id));

                        query.Append(") ");
                        // @@IDENTITY holds the identity just created by the Test Types insert, and
                        // every device, command and result row below uses it as its test id.
                        query.Append("set @NewTestId = @@IDENTITY ");
                        // A test with no devices inserts none: an empty VALUES list is not valid SQL
                        if (test.Devices.Count() > 0)
                        {
                            query.Append("INSERT INTO [Test Devices]");
                            query.Append(" (");
                            // Unlike the Test Types list, device column names are written without
                            // brackets and start at index 0, the column that receives @NewTestId.
                            for (int column = 0; column < GlobalVariables.SqlServerTestDevicesTableColumnNames.Column_names.Count(); column++)
                            {
                                if (column == GlobalVariables.SqlServerTestDevicesTableColumnNames.Column_names.Count() - 1)
                                    query.Append(GlobalVariables.SqlServerTestDevicesTableColumnNames.Column_names[column]);
                                else
                                    query.Append(GlobalVariables.SqlServerTestDevicesTableColumnNames.Column_names[column] + ",");
                            }
                            query.Append(") ");
                            query.Append("VALUES");
                            // All devices go into one multi-row VALUES list, with commas only between
                            // rows.
                            for (int device = 0; device < test.Devices.Count(); device++)
                            {
                                query.Append("(");
                                query.Append("@NewTestId,");
                                query.Append(Get_valid_sql_row_value(test.Devices[device].Device_id) + ",");
                                query.Append(Get_valid_sql_row_value(test.Devices[device].Device_type.GetHashCode()) + ",");
                                query.Append(Get_valid_sql_row_value(test.Devices[device].Robot_type.GetHashCode()) + ",");
                                query.Append(Get_valid_sql_row_value(test.Devices[device].Device_name) + ",");
                                query.Append(Get_valid_sql_row_value(test.Devices[device].Default_com));
                                query.Append(") ");
                                if (device != test.Devices.Count() - 1)
                                    query.Append(",");
                            }
                        }
                        // Each command gets its own INSERT into Test Commands followed by its own
                        // multi-row INSERT into Test Results.
                        for (int command = 0; command < test.Test_commands.Count(); command++)
                        {
                            query.Append("INSERT INTO [Test Commands]");
                            query.Append(" (");
                            for (int column = 0; column < GlobalVariables.SqlServerTestCommandsTableColumnNames.Column_names.Count(); column++)
                            {
                                if (column == GlobalVariables.SqlServerTestCommandsTableColumnNames.Column_names.Count() - 1)
                                    query.Append("[" + GlobalVariables.SqlServerTestCommandsTableColumnNames.Column_names[column] + "]");
                                else
                                    query.Append("[" + GlobalVariables.SqlServerTestCommandsTableColumnNames.Column_names[column] + "],");
                            }
                            query.Append(") ");
                            query.Append("VALUES");
                            query.Append("(");
                            // The first value is the test id from @NewTestId; the rest follow the
                            // order of the command column names.
                            query.Append("@NewTestId,");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Command_id) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Loop_id) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Command_function.GetHashCode()) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Command_name) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Api_message_id) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Api_message_type) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Sub_api_message_type) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Wait_for_result) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Parameters) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].User_message) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Image_path) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Pass_next_command) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Fail_next_command) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Pass_user_message) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Fail_user_message) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Pass_Image_Path) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Fail_Image_Path) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Ok_button_text) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Cancel_button_text) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Internal_command_id) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Internal_test_id) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Max_communication_retry) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Delay) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Is_cancel_button_stop_test) + ",");
                            query.Append(Get_valid_sql_row_value(test.Test_commands[command].Device_id));

                            query.Append(") ");
                            // The result limits are inserted right after their command, in the
                            // same batch, so they share the same @NewTestId. A command with no results
                            // inserts none.
                            if (test.Test_commands[command].Test_Results.Count() > 0)
                            {
                                query.Append("INSERT INTO [Test Results]");
                                query.Append(" (");
                                for (int column = 0; column < GlobalVariables.SqlServerTestResultsTableColumnNames.Column_names.Count(); column++)
                                {
                                    if (column == GlobalVariables.SqlServerTestResultsTableColumnNames.Column_names.Count() - 1)
                                        query.Append(GlobalVariables.SqlServerTestResultsTableColumnNames.Column_names[column]);
                                    else
                                        query.Append(GlobalVariables.SqlServerTestResultsTableColumnNames.Column_names[column] + ",");
                                }
                                query.Append(") ");
                                query.Append("VALUES");
                                // One VALUES row per result, with commas between rows.
                                for (int results = 0; results < test.Test_commands[command].Test_Results.Count(); results++)
                                {
                                    query.Append("(");
                                    query.Append("@NewTestId,");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Command_id) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Result_index) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Loop_id) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Result_name) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Min_expected_value) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Max_expected_value) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Analize_function.GetHashCode()) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Sampling_time) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Sampling_number) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Sampling_delay) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Sampling_timeout) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Required_value_min) + ",");
                                    query.Append(Get_valid_sql_row_value(test.Test_commands[command].Test_Results[results].Required_value_max) + ",");
                                    // Joins the expected values the same way as the robot
                                    // configuration, so [0, 2, 5] is stored as "0,2,5".
                                    string Expected_values_str = string.Empty;
                                    foreach (int expected_value in test.Test_commands[command].Test_Results[results].Expected_values)
                                    {
                                        Expected_values_str += expected_value.ToString() + ",";
                                    }
                                    if (Expected_values_str.EndsWith(","))
                                        Expected_values_str = Expected_values_str.Remove(Expected_values_str.Length - 1);
                                    query.Append(Get_valid_sql_row_value(Expected_values_str));

                                    query.Append(") ");
                                    if (results != test.Test_commands[command].Test_Results.Count() - 1)
                                        query.Append(",");
                                }
                            }
                        }
                    }
                    // Commit happens only if every insert succeeded; otherwise control jumps to
                    // the CATCH block, which rolls back.
                    query.Append("COMMIT TRAN ");
                    query.Append("END TRY ");
                    // The final SELECT runs on both paths. On success the error variables were
                    // never given values, so they come back NULL, which the reads below turn into
                    // 0 and an empty string.
                    query.Append("BEGIN CATCH IF (@@TRANCOUNT > 0 ) DECLARE @ErrorMessage NVARCHAR(4000) = ERROR_MESSAGE() DECLARE @ErrorCount INT = @@TRANCOUNT ROLLBACK TRAN END CATCH SELECT @NewTestId As NewTestId,@ErrorCount As ErrorCount,@ErrorMessage As ErrorMessages;");
                    // Send_query returns the final SELECT as a DataTable; only its first row is
                    // read.
                    System.Data.DataTable result = Database_api.Send_query(query.ToString());

                    // A NULL test id (the first insert failed) is published as -1 with the error
                    int new_test_id = result.Rows[0]["NewTestId"] is DBNull ? -1 : (int)result.Rows[0]["NewTestId"];
                    int error_count = result.Rows[0]["ErrorCount"] is DBNull ? 0 : (int)result.Rows[0]["ErrorCount"];
                    String error_messages = result.Rows[0]["ErrorMessages"] is DBNull ? "" : result.Rows[0]["ErrorMessages"].ToString();

                    // Subscribers get the new id together with the error count and text, so a
                    // rollback is reported as an event, not as an exception.
                    Publish(new AddNewTestEvent(new_test_id, error_count, error_messages));
                }
                catch (Exception ex)
                {
                    // No answer from the server (the query failed): reported as no test inserted
                    Catch_exception(ex, "Insert_new_test");
                    Publish(new AddNewTestEvent(-1, 1, ex.Message));
                }
            }

        }

        /// <summary>
        /// Turns any value into a quoted SQL literal for the generated batch. Null or empty text
        /// becomes NULL without quotes. One leading and one trailing single quote are removed, then
        /// the remaining quotes are doubled: O'Brien becomes 'O''Brien', and 'abc' becomes 'abc'
        /// rather than '''abc'''.
        /// </summary>
        private static string Get_valid_sql_row_value(object value)
        {
            string value_str = string.Empty;

            // This test uses ToString, so a value whose text is empty is stored as NULL as well;
            // numbers such as 0 are still quoted, as '0'.
            if (value == null || value.ToString() == string.Empty)
                return "NULL";

            value_str = value.ToString();

            if (value_str.StartsWith("'"))
                value_str = value_str.Substring(1);

            if (value_str.EndsWith("'"))
                value_str = value_str.Substring(0, value_str.Length - 1);

            // Doubling quotes keeps an apostrophe inside the value from ending the literal early.
            return "'" + value_str.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Fills any missing user setting with a default and saves it, copies the settings into the
        /// static flags the service reads, and writes a dump of all settings to the log file. A
        /// failure in the first part skips the remaining defaults and flags, but the log dump still
        /// runs.
        /// </summary>
        private static void Check_for_user_setting_exist()
        {
            try
            {
                // The baud rate used for updates is stored as text and defaults to 19200.
                if (Settings.Default.update_version_baud_rate == null)
                {
                    Settings.Default.update_version_baud_rate = "19200";
                    Settings.Default.Save();
                }
                if (Settings.Default.Last_used_com_ports == null)
                {
                    Settings.Default.Last_used_com_ports = new System.Collections.Specialized.StringCollection();
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                // Makes sure at least one COM port is remembered: the first port the communication
                // device reports, or COM1 if it reports none.
                if (Settings.Default.Last_used_com_ports.Count == 0)
                {
                    if (Robot_api != null && Robot_api.Communication_device.Get_ports_name().Count > 0)
                        Settings.Default.Last_used_com_ports.Add(Robot_api.Communication_device.Get_ports_name()[0]);
                    else
                        Settings.Default.Last_used_com_ports.Add("COM1");
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                // Only the most recently used port is added to the search list used to look for
                // the robot.
                Search_robot_com_ports.Add(Settings.Default.Last_used_com_ports[0]);

                if (Settings.Default.Dealer_logo_image_path == null)
                {
                    Settings.Default.Dealer_logo_image_path = "";
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                // Indexing by name is used here instead of the typed property so that a missing
                // value reads as null rather than as a default of the value type.
                if (Settings.Default["Remote_access_session_id"] == null)
                {
                    Settings.Default.Remote_access_session_id = 0;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Remote_access_staion_name"] == null)
                {
                    Settings.Default.Remote_access_staion_name = "";
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Remote_access_robot_serial_number"] == null)
                {
                    Settings.Default.Remote_access_robot_serial_number = "";
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Enable_excel_file"] == null)
                {
                    Settings.Default.Enable_excel_file = true;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["debug_auto_start_enable"] == null)
                {
                    Settings.Default.debug_auto_start_enable = true;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Robot_sleep_mode_enable"] == null)
                {
                    Settings.Default.Robot_sleep_mode_enable = true;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Debug_window_show_raw_data"] == null)
                {
                    Settings.Default.Debug_window_show_raw_data = true;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Debug_window_show_selection"] == null)
                {
                    Settings.Default.Debug_window_show_selection = true;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Debug_window_show_graph"] == null)
                {
                    Settings.Default.Debug_window_show_graph = true;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                if (Settings.Default["Selected_language"] == null)
                {
                    Settings.Default.Selected_language = GlobalVariables.LanguagesType.English.GetHashCode();
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }
                // The stored integer is cast back to LanguagesType, so it must be one of that
                // enum's values.
                GlobalVariables.Selected_language = (GlobalVariables.LanguagesType)Settings.Default.Selected_language;
                // Excel output is always off while a debugger is attached, whatever the saved
                // setting says.
                Enable_excel_file = !Get_debug_mode() && Settings.Default.Enable_excel_file;
                Debug_auto_start_enable = Settings.Default.debug_auto_start_enable;
                Robot_sleep_mode_enable = Settings.Default.Robot_sleep_mode_enable;
                Debug_show_raw_data_window = Settings.Default.Debug_window_show_raw_data;
                Debug_show_selection_window = Settings.Default.Debug_window_show_selection;
                Debug_show_graph_window = Settings.Default.Debug_window_show_graph;
            }
            catch (Exception ex)
            {

            }

            // Builds a "name: value" line for each setting. Collections get their name on one line
            // and their items joined with no separator on the next.
            try
            {
                string user_settings = string.Empty;
                foreach (System.Configuration.SettingsProperty currentProperty in Settings.Default.Properties)
                {
                    // A string is not an ICollection, so only collection settings such as
                    // Last_used_com_ports take the first branch.
                    System.Collections.ICollection value_collection = Settings.Default[currentProperty.Name] as System.Collections.ICollection;
                    if (value_collection is System.Collections.ICollection)
                    {
                        user_settings += currentProperty.Name + ":";
                        user_settings += Environment.NewLine;

                        foreach (object current_collection_value in value_collection)
                        {
                            user_settings += current_collection_value.ToString();
                        }

                        user_settings += Environment.NewLine;
                    }
                    else
                    {
                        user_settings += currentProperty.Name + ": " + Settings.Default[currentProperty.Name];
                        user_settings += Environment.NewLine;
                    }
                }
                // Failures while building or writing the dump are ignored and do not affect the
                // loaded settings.
                Add_line_to_log_file("User Settings", user_settings);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the baud rate, the remembered COM ports, and the distance and time formats from
        /// the saved settings into a new ServerSettingsInfo.
        /// </summary>
        private static GlobalVariables.ServerSettingsInfo Get_server_settings_info()
        {
            GlobalVariables.ServerSettingsInfo all_saved_settings = new GlobalVariables.ServerSettingsInfo();
            // The StringCollection is copied into an array and then a list, so changes to the
            // returned list do not touch the saved settings.
            string[] default_com_ports = new string[Settings.Default.Last_used_com_ports.Count];
            all_saved_settings.update_version_baud_rate = Settings.Default.update_version_baud_rate;
            Settings.Default.Last_used_com_ports.CopyTo(default_com_ports, 0);
            all_saved_settings.Last_used_com_ports = default_com_ports.ToList();
            all_saved_settings.distance_format_feet = Settings.Default.distance_format_feet;
            all_saved_settings.time_format_twelve_hours = Settings.Default.time_format_twelve_hours;
            all_saved_settings.Dealer_logo_image_path = Settings.Default.Dealer_logo_image_path;

            return all_saved_settings;
        }

        /// <summary>
        /// Returns the in-memory copy in GlobalVariables, which can differ from Settings.Default
        /// until Set_server_settings saves a change.
        /// </summary>
        public static GlobalVariables.ServerSettingsInfo Get_server_settings()
        {
            return GlobalVariables.Server_settings;
        }

        /// <summary>
        /// Writes the given values into the saved settings and saves them; the COM port list is
        /// replaced as a whole, not merged.
        /// </summary>
        private static void Set_server_settings_info(GlobalVariables.ServerSettingsInfo new_settings)
        {
            Settings.Default.update_version_baud_rate = new_settings.update_version_baud_rate;
            System.Collections.Specialized.StringCollection default_com_ports = new System.Collections.Specialized.StringCollection();
            // A null Last_used_com_ports makes ToArray throw, so callers must always pass a list,
            // even an empty one.
            default_com_ports.AddRange(new_settings.Last_used_com_ports.ToArray());
            Settings.Default.Last_used_com_ports = default_com_ports;
            Settings.Default.distance_format_feet = new_settings.distance_format_feet;
            Settings.Default.time_format_twelve_hours = new_settings.time_format_twelve_hours;
            Settings.Default.Dealer_logo_image_path = new_settings.Dealer_logo_image_path;
            Settings.Default.Save();
            Settings.Default.Reload();
        }
        /// <summary>
        /// Updates the in-memory copy first and then saves the same object, so Get_server_settings
        /// and the stored settings agree afterwards.
        /// </summary>
        public static void Set_server_settings(GlobalVariables.ServerSettingsInfo new_settings)
        {
            GlobalVariables.Server_settings = new_settings;
            Set_server_settings_info(GlobalVariables.Server_settings);
        }

        /// <summary>
        /// Rebuilds Remote_server_files_to_download, which maps the HTTP URL of each remote file to
        /// the local path where it belongs. A file is listed when it is missing locally, older than
        /// the remote copy, or a different size. It only acts when Network_connection is true, and
        /// it then always signals the background thread.
        /// </summary>
        private static void Check_for_new_files_to_download(GlobalVariables.ProjectType project_type)
        {
            if (Network_connection)
            {
                FtpAPI Ftp_api = new FtpAPI("<FTP_USER>", "<FTP_PASSWORD>");
                // The map is replaced on every call, so entries from an earlier check never carry
                // over.
                Remote_server_files_to_download = new Dictionary<string, string>();
                List<GlobalVariables.FtpFileInfoType> ftp_files_info = new List<GlobalVariables.FtpFileInfoType>();
                try
                {
                    // First pass: the files listed directly under the remote root folder.
                    ftp_files_info = Ftp_api.Get_info_files(Ftp_server_folder_path);
                    foreach (GlobalVariables.FtpFileInfoType ftp_file_info in ftp_files_info)
                    {
                        System.IO.FileInfo local_file_info = new System.IO.FileInfo(Application_local_folder_path + ftp_file_info.Path.Trim('/'));
                        // Reaching web.config ends the first pass, so files listed after it are
                        // never checked.
                        if (local_file_info.Name == "web.config")
                        {
                            break;
                        }
                        // Both forms of the local path must resolve inside the application folder;
                        // a remote path such as ../x resolves outside it and is skipped.
                        if (!Is_inside_folder(Application_local_folder_path, local_file_info.FullName) || !Is_inside_folder(Application_local_folder_path, Application_local_folder_path + ftp_file_info.Path.Replace('/', '\\')))
                        {
                            continue;
                        }
                        if (!System.IO.File.Exists(Application_local_folder_path + ftp_file_info.Path.Replace('/', '\\')))
                        {
                            Remote_server_files_to_download.Add(Http_server_folder_path + ftp_file_info.Path, Application_local_folder_path + ftp_file_info.Path.Replace('/', '\\'));
                        }
                        else if (local_file_info.LastWriteTime < ftp_file_info.Date_time || local_file_info.Length != ftp_file_info.Size)
                        {
                            // The stale local copy is deleted before being queued, so the old file
                            // is gone even if the download later fails.
                            local_file_info.Delete();
                            Remote_server_files_to_download.Add(Http_server_folder_path + ftp_file_info.Path, Application_local_folder_path + ftp_file_info.Path.Replace('/', '\\'));
                            // A newer database template also clears every file in the local
                            // database folder.
                            if (ftp_file_info.Path == "Local DB Tamplate.zip")
                            {
                                Delete_all_files(Application_local_folder_path + "Local DB\\");
                            }
                        }
                    }

                    // Second pass: each configured subfolder is compared file by file with its
                    // local copy under the same folder name.
                    foreach (string Folder_to_download in Folders_to_download_from_remote_server)
                    {
                        ftp_files_info = Ftp_api.Get_all_files(Ftp_server_folder_path + Folder_to_download + "/");
                        foreach (GlobalVariables.FtpFileInfoType ftp_file_info in ftp_files_info)
                        {
                            System.IO.FileInfo local_file_info = new System.IO.FileInfo(Application_local_folder_path + Folder_to_download + "\\" + ftp_file_info.Path.Trim('/'));
                            if (!Is_inside_folder(Application_local_folder_path, local_file_info.FullName) || !Is_inside_folder(Application_local_folder_path, Application_local_folder_path + Folder_to_download + "\\" + ftp_file_info.Path.Replace('/', '\\')))
                            {
                                continue;
                            }
                            // Unlike the first pass, stale files in these folders are queued
                            // without first deleting the local copy.
                            if (!System.IO.File.Exists(Application_local_folder_path + Folder_to_download + "\\" + ftp_file_info.Path.Trim('/')) || local_file_info.LastWriteTime < ftp_file_info.Date_time || local_file_info.Length != ftp_file_info.Size)
                            {
                                Remote_server_files_to_download.Add(Http_server_folder_path + Folder_to_download + "/" + ftp_file_info.Path, Application_local_folder_path + Folder_to_download + "\\" + ftp_file_info.Path.Replace('/', '\\'));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in either pass marks the network as down and publishes a
                    // ServerPropertiesEvent that reports the FTP failure; files queued before the
                    // failure stay in the map.
                    Network_connection = false;
                    Publish(new ServerPropertiesEvent(GlobalVariables.Tests_type_table, GlobalVariables.Software_version_table, "FTP Connection Failed", Network_connection, Work_offline));
                }
                // Signaled after both success and failure, so the robot background thread always
                // resumes once the check is done: in Download_files, whose steps end in the local
                // database backup, or, with nothing to download (Download_files would be skipped),
                // in that backup itself.
                Background_thread_state = Remote_server_files_to_download.Count > 0 ? GlobalVariables.BackgroundThreadState.Download_files : GlobalVariables.BackgroundThreadState.Download_loacl_db;
                Robot_background_thread_pause_event.Set();
            }
        }

        /// <summary>
        /// True only while a debugger is attached to the process; the settings code uses it to turn
        /// off Excel output.
        /// </summary>
        public static bool Get_debug_mode()
        {
            return System.Diagnostics.Debugger.IsAttached;
        }

        /// <summary>
        /// Tells whether path resolves to a location under base_folder. Both are made absolute, and
        /// the base gets a trailing separator so that C:\App does not match C:\AppOld\file.txt. The
        /// comparison ignores case, and an empty base means the current directory.
        /// </summary>
        private static bool Is_inside_folder(string base_folder, string path)
        {
            // The code's Windows separators count as separators on every system.
            string full_base = System.IO.Path.GetFullPath(string.IsNullOrEmpty(base_folder) ? "." : base_folder.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            if (!full_base.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                full_base += System.IO.Path.DirectorySeparatorChar;
            // GetFullPath resolves .. segments first, so C:\App\..\x becomes C:\x and fails the
            // prefix test.
            return System.IO.Path.GetFullPath(path.Replace('\\', System.IO.Path.DirectorySeparatorChar)).StartsWith(full_base, StringComparison.OrdinalIgnoreCase);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server.Events;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Runs the diagnostic tests of GlobalVariables.Tests_type_table, on a thread of its own. A test
    /// runs Required_loops loops (at least one); loop n runs the commands of Loop_id n, or those of
    /// loop 1 when it has none, in Command_id order. After a command that passes, the loop goes on
    /// to Pass_next_command, after one that fails (or times out) to Fail_next_command: 0 or "Next"
    /// is the command that follows, another number the command of that id, anything else (an
    /// empty Fail_next_command, "End") ends the loop. A loop ends as its last command did, and a
    /// failed loop ends the test. Every result, every command and the test's end are published as
    /// rows of the test's tree (UpdateTestTreeEvent).
    /// </summary>
    public static class Testing
    {
        public static bool Test_canceled;
        private static DialogsUserButton user_button;
        /// <summary>
        /// The error and warning bitmaps of the last BIT a test ran, and whether they came.
        /// </summary>
        private static long[] bit_result = new long[2];
        private static bool bit_result_received;
        /// <summary>
        /// The value the last result was judged on: what Save_configuration_parameter writes.
        /// </summary>
        private static double last_value;

        public static Task Start_test(int test_id)
        {
            Test_canceled = false;
            return Task.Run(() => Run_test(GlobalVariables.Tests_type_table.Find(test => test.Test_id == test_id)));
        }

        public static void User_response_ready(DialogsUserButton user_selected_button)
        {
            user_button = user_selected_button;
            Manager.Wait_for_user_response = false;
        }

        /// <summary>
        /// A BIT started on its own (Manager.Start_bit_test): the messages of its error bits, and a
        /// BIT tree of its outputs, error messages and warnings.
        /// </summary>
        public static void Bit_result_handler(int bit_test_id, List<string> output_names, List<string> output_values, long bit_errors, long bit_warnings)
        {
            string test_name;
            Manager.Get_enum_as_dictionary(DeviceType.Robot, Manager.Robot_info.Robot_type, "BitNormalType").TryGetValue(bit_test_id, out test_name);
            for (int bit = 0; bit < 32; bit++)
                if ((bit_errors >> bit & 1) != 0) GlobalVariables.Bit_test_errors_bit.Add(bit);
            GlobalVariables.Bit_errors_messages.AddRange(Manager.Get_bit_error_messages(bit_test_id, Manager.Robot_info.Robot_type, bit_errors));

            List<TestTreeType> rows = output_values.Select((value, index) => new TestTreeType(bit_test_id, 0, index, TestState.Pass, test_name, "",
                                                                                              index < output_names.Count ? output_names[index] : index.ToString(), value)).ToList();
            rows.AddRange(GlobalVariables.Bit_errors_messages.Select(message => new TestTreeType(bit_test_id, 0, -1, TestState.Fail, test_name, "", message, "")));
            rows.Add(new TestTreeType(bit_test_id, 0, -1, bit_errors == 0 && GlobalVariables.Bit_errors_messages.Count == 0 ? TestState.Finish_Success : TestState.Finish_Fail, test_name, "", "Warnings", bit_warnings.ToString()));
            foreach (TestTreeType row in rows)
                Manager.Publish(new UpdateTestTreeEvent(row, 1, false, false));
            Manager.Wait_for_bit_result = false;
        }

        /// <summary>
        /// The BIT of a test's Bit command: its results are the error (index 0) and warning (1)
        /// bitmaps; the messages of its error bits join Bit_errors_messages.
        /// </summary>
        public static void Diagnostic_bit_result_handler(long bit_errors, long bit_warnings, bool smart_test)
        {
            bit_result = new long[] { bit_errors, bit_warnings };
            bit_result_received = true;
            GlobalVariables.Bit_errors_messages.AddRange(Manager.Get_bit_error_messages(RobotAPI.Bit_test_id, Manager.Robot_info.Robot_type, bit_errors));
            Manager.Wait_for_bit_result = false;
        }

        private static void Run_test(TestType test)
        {
            // A test device not connected yet is connected on its default port
            foreach (TestDeviceType device in test.Devices.Where(device => device.Device_type != DeviceType.Robot))
            {
                RobotAPI device_api = Manager.Devices[(int)device.Device_type] as RobotAPI;
                if (device_api == null || !device_api.Communication_device.Is_open())
                    Manager.Add_new_device(device.Device_type, ConnectionType.Serial_port, device.Robot_type, device.Default_com);
            }
            test.Test_tree.Clear();
            test.Test_state = TestState.InProgress;
            TestState state = TestState.Finish_Success;
            int loop = 0;
            while (++loop <= Math.Max(test.Required_loops, 1) && state == TestState.Finish_Success)
                state = Run_commands(test, Loop_commands(test, loop), loop);
            test.Test_state = state;
            Publish(test, null, -1, state, "", "", loop - 1);
        }

        private static List<TestCommandType> Loop_commands(TestType test, int loop)
        {
            List<TestCommandType> commands = test.Test_commands.FindAll(command => command.Loop_id == loop);
            return (commands.Count > 0 ? commands : test.Test_commands.FindAll(command => command.Loop_id == 1)).OrderBy(command => command.Command_id).ToList();
        }

        private static TestState Run_commands(TestType test, List<TestCommandType> commands, int loop)
        {
            TestState state = TestState.Pass;
            for (int index = 0; index >= 0 && index < commands.Count && !Test_canceled; )
            {
                state = Run_command(test, commands[index], loop);
                index = Next_index(commands, index, state == TestState.Pass ? commands[index].Pass_next_command.ToString() : commands[index].Fail_next_command);
            }
            return Test_canceled ? TestState.Canceled : state == TestState.Pass ? TestState.Finish_Success : TestState.Finish_Fail;
        }

        private static int Next_index(List<TestCommandType> commands, int index, string next_command)
        {
            int command_id;
            if (next_command == "0" || next_command == NextCommandType.Next.ToString())
                return index + 1;
            return int.TryParse(next_command, out command_id) ? commands.FindIndex(command => command.Command_id == command_id) : -1;
        }

        private static TestState Run_command(TestType test, TestCommandType command, int loop)
        {
            test.Current_command = command;
            command.Command_state = TestState.InProgress;
            TestDeviceType device = command.Device_type ?? new TestDeviceType();
            string value = string.Empty;
            Thread.Sleep(command.Delay);
            switch (command.Command_function)
            {
                case CommandFunctions.Sub_test:
                    // The other test's commands, or the one Internal_command_id names
                    TestType sub_test = GlobalVariables.Tests_type_table.Find(other => other.Test_id == command.Internal_test_id);
                    command.Internal_test_result = Run_commands(sub_test, Loop_commands(sub_test, loop).FindAll(other => command.Internal_command_id == 0 || other.Command_id == command.Internal_command_id), loop);
                    command.Command_state = command.Internal_test_result == TestState.Finish_Success ? TestState.Pass : TestState.Fail;
                    break;
                case CommandFunctions.User_message:
                case CommandFunctions.User_question:
                    command.Command_state = Ask_user(test, command);
                    value = user_button.ToString();
                    break;
                default:
                    command.Command_state = Send(command, device) ? Judge_results(test, command, device, loop) : TestState.TimeOut;
                    break;
            }
            if (Test_canceled)
                command.Command_state = TestState.Canceled;
            Publish(test, command, -1, command.Command_state, "", value, loop);

            bool passed = command.Command_state == TestState.Pass;
            if ((passed ? command.Pass_user_message : command.Fail_user_message) != string.Empty && !Test_canceled)
                Manager.Show_user_message(test.Test_name, passed ? command.Pass_user_message : command.Fail_user_message, passed ? command.Pass_Image_Path : command.Fail_Image_Path);
            return command.Command_state;
        }

        /// <summary>
        /// Shows the prompt and waits for the user's button. A question passes on its ok button
        /// only; the cancel button stops the test where Is_cancel_button_stop_test says so.
        /// </summary>
        private static TestState Ask_user(TestType test, TestCommandType command)
        {
            user_button = DialogsUserButton.None;
            Manager.Wait_for_user_response = true;
            Manager.Show_user_message(test.Test_name, command.User_message, command.Image_path);
            while (Manager.Wait_for_user_response && !Test_canceled)
                Thread.Sleep(10);
            if (user_button == command.Cancel_button_text && command.Is_cancel_button_stop_test)
                Test_canceled = true;
            return command.Command_function == CommandFunctions.User_question && user_button != command.Ok_button_text ? TestState.Fail : TestState.Pass;
        }

        /// <summary>
        /// Sends the command to its device, again up to Max_communication_retry times while no
        /// answer comes. True once it is answered, and at once for a command that waits for no
        /// result.
        /// </summary>
        private static bool Send(TestCommandType command, TestDeviceType device)
        {
            RobotAPI device_api = (RobotAPI)Manager.Devices[(int)device.Device_type];
            int waiting_time = command.Wait_for_result ? Manager.LONG_TIME_FOR_ROBOT_RESPONSE : 0;
            // A configuration parameter is the EEPROM parameter Api_message_type
            List<byte> parameters = command.Command_function == CommandFunctions.Read_configuration_parameter
                ? GlobalFunctions.Convert_short_value_to_byte_array((short)command.Api_message_type).Concat(new[] { (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id }).ToList()
                : Command_bytes(command.Parameters);
            for (int retry = 0; retry < Math.Max(command.Max_communication_retry, 1) && !Test_canceled; retry++)
            {
                bool answered;
                switch (Message_name(command, device))
                {
                    case "Telemetry":
                        answered = Manager.Telemetry_send(device, true, waiting_time);
                        break;
                    case "Eeprom_param_get":
                        answered = Manager.Eeprom_param_get(device, Manager.Get_api_message_id("Eeprom_param_get", device.Device_type), parameters, true, waiting_time);
                        break;
                    case "Eeprom_param_set" when command.Command_function == CommandFunctions.Save_configuration_parameter:
                        answered = device_api.Robot_set_eeprom_param(command.Api_message_type, (uint)last_value, true, waiting_time);
                        break;
                    case "Bit":
                        // The BIT's inputs are those of the BIT input table, by their order there
                        int bit_test_id = parameters.FirstOrDefault();
                        bit_result_received = false;
                        Manager.Bit_send(device, command.Sub_api_message_type, bit_test_id, Manager.Get_bit_test_input_params(bit_test_id, device.Robot_type).Values
                                                                                                   .Select((input, index) => new { input, index }).ToDictionary(entry => entry.index, entry => entry.input));
                        while (Manager.Wait_for_bit_result && !Test_canceled)
                            Thread.Sleep(10);
                        answered = bit_result_received;
                        break;
                    default:
                        answered = Manager.Device_send_api_message(device, command.Api_message_id, parameters, true, waiting_time);
                        break;
                }
                if (answered || !command.Wait_for_result)
                    return true;
            }
            return false;
        }

        private static string Message_name(TestCommandType command, TestDeviceType device)
        {
            switch (command.Command_function)
            {
                case CommandFunctions.Read_configuration_parameter:
                    return "Eeprom_param_get";
                case CommandFunctions.Save_configuration_parameter:
                    return "Eeprom_param_set";
                default:
                    return Manager.Get_api_message_id(command.Api_message_id, device.Device_type);
            }
        }

        /// <summary>
        /// The packet bytes of Parameters, which holds each byte's position and value in the form
        /// Manager.Get_testing_param_to_change writes.
        /// </summary>
        private static List<byte> Command_bytes(string parameters)
        {
            List<byte> bytes = new List<byte>();
            foreach (DBComplexStringParse entry in GlobalFunctions.Convert_db_string_to_complex_list(parameters))
            {
                for (int index = 0; index < entry.range1.Count; index++)
                {
                    while (bytes.Count <= entry.range1[index])
                        bytes.Add(0);
                    bytes[entry.range1[index]] = (byte)entry.range2[index];
                }
            }
            return bytes;
        }

        private static TestState Judge_results(TestType test, TestCommandType command, TestDeviceType device, int loop)
        {
            TestState state = TestState.Pass;
            foreach (TestResultType result in command.Test_Results)
            {
                result.Result_state = Judge(result, () => Read_result(command, device, result.Result_index), () => Send(command, device));
                Publish(test, command, result.Result_index, result.Result_state, result.Result_name, result.Result_values.ToString(), loop,
                        result.Min_expected_value?.ToString(), result.Max_expected_value?.ToString());
                if (result.Result_state != TestState.Pass)
                    state = TestState.Fail;
            }
            return state;
        }

        private static double Read_result(TestCommandType command, TestDeviceType device, int index)
        {
            switch (Message_name(command, device))
            {
                case "Telemetry":
                    return Manager.Get_telemetry_result(device, index);
                case "Miscellaneous":
                    return Manager.Get_miscellaneous_result(device, index);
                case "Eeprom_param_get":
                    return Manager.Get_eeprom_param_result(device, index);
                case "Bit":
                    return bit_result[index];
                default:
                    return ((RobotAPI)Manager.Devices[(int)device.Device_type]).Response_info[command.Api_message_id].api_parameters[index].parameter;
            }
        }

        /// <summary>
        /// Takes Sampling_number samples (at least one): the first Sampling_delay ms after the
        /// answer, each next one Sampling_time ms after the last, the device asked again for each.
        /// The samples' Analize_function value passes or fails by Result_function. With a
        /// Sampling_timeout, a result that fails is sampled again until it passes, or ends as
        /// TimeOut once that many ms have passed.
        /// </summary>
        private static TestState Judge(TestResultType result, Func<double> read, Func<bool> send_again)
        {
            Stopwatch elapsed = Stopwatch.StartNew();
            Thread.Sleep(result.Sampling_delay);
            while (true)
            {
                List<double> samples = new List<double> { read() };
                while (samples.Count < result.Sampling_number)
                {
                    Thread.Sleep(result.Sampling_time);
                    send_again();
                    samples.Add(read());
                }
                last_value = Analyse(result.Analize_function, samples);
                result.Result_values = last_value;
                if (Passes(result, last_value))
                    return TestState.Pass;
                if (result.Sampling_timeout == null || Test_canceled)
                    return TestState.Fail;
                if (elapsed.ElapsedMilliseconds >= result.Sampling_timeout)
                    return TestState.TimeOut;
                Thread.Sleep(result.Sampling_time);
                send_again();
            }
        }

        private static double Analyse(ResultAnalizeFunction function, List<double> samples)
        {
            switch (function)
            {
                case ResultAnalizeFunction.Min_value:
                    return samples.Min();
                case ResultAnalizeFunction.Max_value:
                    return samples.Max();
                case ResultAnalizeFunction.Avg_value:
                    return samples.Average();
                case ResultAnalizeFunction.Delta:
                    return samples.Max() - samples.Min();
                case ResultAnalizeFunction.Added_value:
                    return samples.Sum();
                default:
                    return samples.Last();
            }
        }

        /// <summary>
        /// Between_Thresholds: within the expected min and max; Wait_for_value: within the required
        /// min and max; Equal_to_value: one of the expected values. A bound left null is open (a
        /// comparison with null is false).
        /// </summary>
        private static bool Passes(TestResultType result, double value)
        {
            switch (result.Result_function)
            {
                case TestResultFunctions.Equal_to_value:
                    return result.Expected_values.Any(expected => expected == value);
                case TestResultFunctions.Wait_for_value:
                    return !(value < result.Required_value_min) && !(value > result.Required_value_max);
                default:
                    return !(value < result.Min_expected_value) && !(value > result.Max_expected_value);
            }
        }

        private static void Publish(TestType test, TestCommandType command, int result_index, TestState state, string result_name, string value, int loop,
                                    string min_value = null, string max_value = null)
        {
            TestTreeType row = new TestTreeType(test.Test_id, command == null ? 0 : command.Command_id, result_index, state, test.Test_name,
                                                command == null ? string.Empty : command.Command_name, result_name, value, min_value, max_value);
            test.Test_tree.Add(row);
            Manager.Publish(new UpdateTestTreeEvent(row, loop, false, true, test.Show_in_calibrations));
        }
    }
}

using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// Diagnostic tests (Testing) defined with Add_temp_test, run on the robot and test device
    /// stand-ins. The multimeter's readings rise by 10 from 12000 (DC voltage) or 470 (resistance)
    /// each time its mode is set.
    /// </summary>
    public class DiagnosticTestTests : IDisposable, IClassFixture<AteAndMultimeterStandIns>
    {
        private readonly EventLog events = new EventLog();
        private RobotStandIn robot;
        private static readonly TestDeviceType robot_device = new TestDeviceType { Device_id = 1, Device_type = DeviceType.Robot, Robot_type = RobotType.RS_robot };
        private static readonly TestDeviceType ate = new TestDeviceType { Device_id = 2, Device_type = DeviceType.Ate, Default_com = RobotStandIn.Port_names[1] };
        private static readonly TestDeviceType meter = new TestDeviceType { Device_id = 3, Device_type = DeviceType.Mulitimeter, Default_com = RobotStandIn.Port_names[3] };

        public DiagnosticTestTests()
        {
            // As the table load leaves it when the database holds no tests
            if (Tests_type_table == null)
                Manager.Insert_tests_type_table_to_list(new DataTable());
            // The robot's API gives the ids of the messages the devices share with it
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS_robot);
        }

        public void Dispose()
        {
            // Cancels a run that may still be going, for example after a failed assertion, before
            // its ports are closed.
            Manager.Cancel_diagnostic_proccess(false);
            Manager.Close_com_port(true);
            foreach (DeviceType device_type in new[] { DeviceType.Ate, DeviceType.Mulitimeter })
            {
                // For both the ATE and the multimeter, the device is released and its slot in
                // Devices is emptied.
                Manager.Release_device(device_type, ConnectionType.Serial_port);
                Manager.Devices[(int)device_type] = null;
            }
            robot?.Dispose();
            events.Dispose();
        }

        private void Start_robot()
        {
            robot = new RobotStandIn("RS");
            // The port is passed at once, so no search runs.
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS_robot, RobotStandIn.Port_name);
        }

        private static TestType Test(int test_id, params TestCommandType[] commands)
        {
            // Devices holds each distinct device the commands name, in order of first use.
            return new TestType { Test_id = test_id, Test_name = "Test " + test_id, Test_commands = commands.ToList(), Devices = commands.Select(command => command.Device_type).Distinct().ToList() };
        }

        private static TestCommandType Api(int command_id, TestDeviceType device, int message_id, string parameters, params TestResultType[] results)
        {
            // Every Api command waits for its device's answer before it is judged.
            return new TestCommandType { Command_id = command_id, Command_name = "Command " + command_id, Command_function = CommandFunctions.Api, Device_type = device,
                                         Api_message_id = message_id, Parameters = parameters, Wait_for_result = true, Test_Results = results.ToList() };
        }

        private static TestCommandType Prompt(int command_id, CommandFunctions function, string message)
        {
            // A question's OK button is Yes and a message's is Ok. For both, Cancel stops the
            // test, as the cancel theory checks.
            return new TestCommandType { Command_id = command_id, Command_name = "Command " + command_id, Command_function = function, User_message = message,
                                         Ok_button_text = function == CommandFunctions.User_question ? DialogsUserButton.Yes : DialogsUserButton.Ok,
                                         Cancel_button_text = DialogsUserButton.Cancel, Is_cancel_button_stop_test = true };
        }

        private static TestResultType Result(int index, double? min = null, double? max = null, params int[] expected_values)
        {
            TestResultType result = new TestResultType { Result_index = index, Result_name = "Result " + index, Min_expected_value = min, Max_expected_value = max };
            // Expected values switch the result to Equal_to_value; without them only Min and Max
            // judge it.
            if (expected_values.Length > 0)
            {
                result.Expected_values = expected_values.ToList();
                result.Result_function = TestResultFunctions.Equal_to_value;
            }
            return result;
        }

        private static TestType Run(TestType test, Action while_running = null)
        {
            Manager.Add_temp_test(test);
            Task run = Manager.Start_test(test.Test_id);
            while_running?.Invoke();
            // Wait returns false if the run has not ended within 10 s, which fails the test
            // instead of hanging it.
            Assert.True(run.Wait(10000));
            return test;
        }

        /// <summary>
        /// Sets the multimeter on DC voltage, then reads it with the given results.
        /// </summary>
        private TestType Measure(params TestResultType[] results)
        {
            // After mode "0:0" the readings start at 12000 and rise by 10, so a single telemetry
            // read gives 12000.
            return Run(Test(9100, Api(1, meter, (int)MultimeterAPI.ApiMessageId.Measure_mode_set, "0:0"), Api(2, meter, (int)MultimeterAPI.ApiMessageId.Telemetry, "", results)));
        }

        private TestTreeType Row(int loop, int command_id, int result_index)
        {
            // Single throws if the row is missing or published twice, so each command and result
            // yields exactly one row per loop.
            return events.All<UpdateTestTreeEvent>().Single(e => e.Loop_id == loop && e.Test_tree.Command_id == command_id && e.Test_tree.Result_index == result_index).Test_tree;
        }

        [Fact]
        public void A_test_runs_on_the_robot_and_a_device_branches_loops_and_is_canceled()
        {
            Start_robot();
            TestType test = Test(9001,
                                 Prompt(1, CommandFunctions.User_message, "Put the robot on the ATE"),
                                 Api(2, ate, (int)AteAPI.ApiMessageId.Miscellaneous, "0,1,2:0,0,1", Result(0, expected_values: 1)),   // robot power relay on
                                 Api(3, ate, (int)AteAPI.ApiMessageId.Power_supply_set, "0,1:100,0"),                                // 25.6 V
                                 Api(4, ate, (int)AteAPI.ApiMessageId.Telemetry, "", Result(0, 25000, 26000)),
                                 Api(5, robot_device, (int)RsAPI.ApiMessageId.Eeprom_param_get, "0,1,2:0,3,254", Result(3, expected_values: 0)),  // language 2
                                 Prompt(6, CommandFunctions.User_message, "Not asked: the failure goes on at command 7"),
                                 Api(7, robot_device, (int)RsAPI.ApiMessageId.Eeprom_param_get, "0,1,2:0,5,254", Result(5, 50, 60)));           // mowing height 55
            // Index 4 is command 5; its failure jumps to command 7 and skips prompt 6.
            test.Test_commands[4].Fail_next_command = "7";
            // Loop 1 runs through; loop 2 is canceled at its first prompt.
            test.Required_loops = 2;

            Run(test, () =>
            {
                Assert.NotNull(events.Wait<UserMessageEvent>(e => e.Message == "Put the robot on the ATE"));
                Manager.User_response_ready(DialogsUserButton.Ok);
                // The second loop is canceled at its prompt
                Assert.True(SpinWait.SpinUntil(() => events.All<UserMessageEvent>().Count(e => e.Message == "Put the robot on the ATE") == 2, 5000));
                Manager.Cancel_diagnostic_proccess();
            });

            // Traced: the relay result is 1; the power supply reads 25600, inside 25000..26000;
            // the language reads 2 against the expected 0, so it fails; the mowing height reads
            // 55, inside 50..60.
            Assert.Equal((TestState.Pass, "1"), (Row(1, 2, 0).Result_status, Row(1, 2, 0).Result_value));
            Assert.Equal((TestState.Pass, "25600"), (Row(1, 4, 0).Result_status, Row(1, 4, 0).Result_value));
            Assert.Equal((TestState.Fail, "2"), (Row(1, 5, 3).Result_status, Row(1, 5, 3).Result_value));
            Assert.DoesNotContain(events.All<UpdateTestTreeEvent>(), e => e.Test_tree.Command_id == 6);
            Assert.Equal((TestState.Pass, "55"), (Row(1, 7, 5).Result_status, Row(1, 7, 5).Result_value));
            // Result index -1 marks a command's own row rather than one of its results.
            Assert.Equal(TestState.Canceled, Row(2, 1, -1).Result_status);
            TestTreeType end = events.All<UpdateTestTreeEvent>().Last().Test_tree;
            // Command id 0 marks the test's own row, which is the last one published.
            Assert.Equal((9001, 0, TestState.Canceled), (end.Test_id, end.Command_id, end.Result_status));
            Assert.Equal(TestState.Canceled, test.Test_state);
        }

        [Theory]
        [InlineData(ResultAnalizeFunction.Recived_value, 12020)]
        [InlineData(ResultAnalizeFunction.Min_value, 12000)]
        [InlineData(ResultAnalizeFunction.Max_value, 12020)]
        [InlineData(ResultAnalizeFunction.Avg_value, 12010)]
        [InlineData(ResultAnalizeFunction.Delta, 20)]
        [InlineData(ResultAnalizeFunction.Added_value, 36030)]
        public void Each_analyse_function_combines_the_samples(ResultAnalizeFunction function, double value)
        {
            // With min equal to max, the result passes only if the combined value is exactly this.
            // The three samples are 12000, 12010 and 12020: the last received is 12020, the
            // minimum 12000, the maximum 12020, the average 12010, the delta 20 and the sum 36030.
            TestResultType result = Result(0, value, value);
            result.Analize_function = function;
            result.Sampling_number = 3;

            Assert.Equal(TestState.Finish_Success, Measure(result).Test_state);
            Assert.Equal(value, result.Result_values);
        }

        [Theory]
        [InlineData(12000.0, 12000.0, "", TestState.Pass)]
        [InlineData(null, 11999.0, "", TestState.Fail)]
        [InlineData(null, null, "11990,12000", TestState.Pass)]
        [InlineData(null, null, "12010", TestState.Fail)]
        public void A_result_passes_within_its_thresholds_or_on_one_of_its_expected_values(double? min, double? max, string expected_values, TestState state)
        {
            // "11990,12000" becomes two expected values and "" none, which leaves the thresholds
            // to decide. The single reading of 12000 fails the 11999 maximum and also fails
            // against an expected 12010.
            TestResultType result = Result(0, min, max, GlobalFunctions.Convert_db_string_format_to_List_int(expected_values).ToArray());

            TestType test = Measure(result);
            Assert.Equal(state, result.Result_state);
            Assert.Equal(state == TestState.Pass ? TestState.Finish_Success : TestState.Finish_Fail, test.Test_state);
        }

        [Theory]
        [InlineData(12050, 3000, TestState.Pass)]      // reached at the sixth reading
        [InlineData(99999, 300, TestState.TimeOut)]
        [InlineData(99999, null, TestState.Fail)]      // without a timeout it is judged once
        public void A_result_is_sampled_again_until_it_passes_or_its_sampling_timeout_passes(int required_min, int? timeout, TestState state)
        {
            // Readings are taken until one reaches the required minimum. The sixth reading, 12000
            // + 5 × 10 = 12050, meets 12050 within 3000 ms; 99999 is never met, ending in TimeOut
            // after 300 ms, or in Fail with no timeout.
            TestResultType result = new TestResultType { Result_function = TestResultFunctions.Wait_for_value, Required_value_min = required_min, Sampling_timeout = timeout, Sampling_time = 10 };

            Measure(result);
            Assert.Equal(state, result.Result_state);
        }

        [Theory]
        [InlineData(true, "", "1", TestState.Finish_Fail)]        // a failure ends the test unless it names a next command
        [InlineData(true, "Next", "1,2,3", TestState.Finish_Success)]
        [InlineData(true, "3", "1,3", TestState.Finish_Success)]
        [InlineData(false, "3", "1,3", TestState.Finish_Success)]
        public void A_command_goes_on_to_its_pass_or_fail_next_command(bool fails, string next_command, string commands_run, TestState state)
        {
            // A maximum of 0 makes the 12000 reading fail; with no maximum and no expected values
            // it passes.
            TestCommandType first = Api(1, meter, (int)MultimeterAPI.ApiMessageId.Telemetry, "", Result(0, max: fails ? 0 : null));
            if (fails)
                first.Fail_next_command = next_command;
            else
                first.Pass_next_command = int.Parse(next_command);

            TestType test = Run(Test(9300, first, Api(2, meter, (int)MultimeterAPI.ApiMessageId.Telemetry, ""), Api(3, meter, (int)MultimeterAPI.ApiMessageId.Telemetry, "")));
            // Command rows, meaning index -1 and not the test's own id 0, in publishing order list
            // the commands run. With no fail target only command 1 runs; "Next" runs 2 and 3; "3"
            // skips 2.
            Assert.Equal(commands_run, string.Join(",", events.All<UpdateTestTreeEvent>().Where(e => e.Test_tree.Command_id != 0 && e.Test_tree.Result_index == -1).Select(e => e.Test_tree.Command_id)));
            Assert.Equal(state, test.Test_state);
        }

        [Fact]
        public void A_command_that_gets_no_answer_times_out_after_its_retries()
        {
            // The ATE ignores a relay command without its relay and state
            TestCommandType command = Api(1, ate, (int)AteAPI.ApiMessageId.Miscellaneous, "", Result(0));
            // With two retries the command times out, after at least twice
            // LONG_TIME_FOR_ROBOT_RESPONSE but within 10 s.
            command.Max_communication_retry = 2;
            Stopwatch elapsed = Stopwatch.StartNew();

            TestType test = Run(Test(9400, command));
            Assert.Equal((TestState.TimeOut, TestState.Finish_Fail), (command.Command_state, test.Test_state));
            Assert.InRange(elapsed.ElapsedMilliseconds, 2 * Manager.LONG_TIME_FOR_ROBOT_RESPONSE, 10000);
        }

        [Theory]
        [InlineData(DialogsUserButton.Yes, TestState.Pass, TestState.Finish_Success)]
        [InlineData(DialogsUserButton.No, TestState.Fail, TestState.Finish_Fail)]
        [InlineData(DialogsUserButton.Cancel, TestState.Canceled, TestState.Canceled)]
        public void A_question_passes_on_its_ok_button_and_its_cancel_button_stops_the_test(DialogsUserButton button, TestState command_state, TestState test_state)
        {
            TestCommandType question = Prompt(1, CommandFunctions.User_question, "Do the wheels turn?");
            // Shown only when the answer is No.
            question.Fail_user_message = "Check the drive motors";

            TestType test = Run(Test(9500, question), () =>
            {
                Assert.NotNull(events.Wait<UserMessageEvent>(e => e.Message == "Do the wheels turn?"));
                Manager.User_response_ready(button);
            });
            Assert.Equal((command_state, test_state), (question.Command_state, test.Test_state));
            Assert.Equal(button == DialogsUserButton.No, events.All<UserMessageEvent>().Any(e => e.Message == "Check the drive motors"));
        }

        [Fact]
        public void A_measured_value_is_saved_as_a_configuration_parameter_and_read_back_in_a_sub_test()
        {
            Start_robot();
            // The sub-test is registered first so that command 4 can run it; it reads
            // configuration parameter type 5 and expects 470.
            Manager.Add_temp_test(Test(9601, new TestCommandType { Command_id = 1, Command_function = CommandFunctions.Read_configuration_parameter, Device_type = robot_device,
                                                                   Api_message_type = 5, Wait_for_result = true, Test_Results = { Result(5, expected_values: 470) } }));

            // "0:2" puts the meter on resistance, so command 2 reads 470 and command 3 saves it as
            // parameter type 5.
            TestType test = Run(Test(9600, Api(1, meter, (int)MultimeterAPI.ApiMessageId.Measure_mode_set, "0:2"),
                                     Api(2, meter, (int)MultimeterAPI.ApiMessageId.Telemetry, "", Result(0)),
                                     new TestCommandType { Command_id = 3, Command_function = CommandFunctions.Save_configuration_parameter, Device_type = robot_device,
                                                           Api_message_type = 5, Wait_for_result = true },
                                     new TestCommandType { Command_id = 4, Command_function = CommandFunctions.Sub_test, Internal_test_id = 9601 }));
            Assert.Equal(TestState.Finish_Success, test.Test_state);
            TestTreeType read_back = events.All<UpdateTestTreeEvent>().Single(e => e.Test_tree.Test_id == 9601 && e.Test_tree.Result_index == 5).Test_tree;
            Assert.Equal((TestState.Pass, "470"), (read_back.Result_status, read_back.Result_value));
        }

        [Fact]
        public void A_bit_command_is_judged_on_the_robot_s_error_bitmap_with_the_input_table_s_limits()
        {
            Start_robot();
            // Fills Manager's BIT tables, giving the bit command the 400 mA input limit and its
            // error messages.
            BitTestTests.Load_bit_tables();
            // The mow motor's 300 mA is under the table's 400 mA (the robot's own limit is 200 mA)
            TestType test = Run(Test(9700, Api(1, robot_device, (int)RsAPI.ApiMessageId.Bit, "0:2", Result(0, expected_values: 0))));

            Assert.Equal(TestState.Finish_Success, test.Test_state);
            Assert.Empty(Bit_errors_messages);
        }

        [Fact]
        public void A_system_failure_ends_the_wait_for_a_bit_command()
        {
            Start_robot();
            BitTestTests.Load_bit_tables();
            // The wire sensors' test answers after 2 s
            TestCommandType bit = Api(1, robot_device, (int)RsAPI.ApiMessageId.Bit, "0:3", Result(0, expected_values: 0));

            TestType test = Run(Test(9701, bit), () =>
            {
                // The failure is raised only once the bit command is waiting, so that it ends that
                // wait.
                Assert.True(SpinWait.SpinUntil(() => Manager.Wait_for_bit_result, 2000));
                Manager.Stop_test_by_system_failure("Wire cut");
            });
            // An ended wait counts as a time-out of the command, and the test fails.
            Assert.Equal((TestState.TimeOut, TestState.Finish_Fail), (bit.Command_state, test.Test_state));
            Assert.Contains("Wire cut", Bit_errors_messages);
        }
    }
}

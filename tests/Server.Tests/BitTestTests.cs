using System;
using System.Data;
using System.Linq;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The robot's built-in tests (BIT) on the robot stand-in, with BIT tables loaded as the
    /// database gives them.
    /// </summary>
    public class BitTestTests : IDisposable
    {
        /// <summary>
        /// Collects the events published while one test runs, so Wait and All can find them; Wait
        /// returns null when nothing matches in time, which is why the results are passed to
        /// Assert.NotNull.
        /// </summary>
        private readonly EventLog events = new EventLog();
        /// <summary>
        /// Stays null until Connect runs; the error-message theory never connects, and Dispose
        /// skips Let_go in that case.
        /// </summary>
        private RobotStandIn robot;

        public BitTestTests()
        {
            // xUnit builds a new instance for each test, so the tables are loaded again before
            // every test, including the one that never connects.
            Load_bit_tables();
        }

        /// <summary>
        /// RS (product family 1): the mow motor's BIT (test 2) has an input limit of 400 mA and one
        /// output; the BIT of all (test 0) names its error bits.
        /// </summary>
        internal static void Load_bit_tables()
        {
            // Input Param 1 is "Mow current max" = 400 and Input Param 2 Name is null, so the mow
            // motor BIT has exactly one input, as the published-inputs test expects.
            Manager.Insert_bit_input_param_table_to_list(Table("Product Family ID,Test ID,Test Name,Software Release ID,Software Test ID,Mainboard ID,API version ID," +
                                                               "Input Param 1 Name,Input Param 1 Value,Input Param 2 Name",
                                                               new object[] { 1, 2, "Bit_mow_motor", 301, 7, 2, 1, "Mow current max", 400, null }));
            Manager.Insert_bit_output_param_table_to_list(Table("Product Family ID,Test ID,Test Name,Output Param 1 Name,Output Param 2 Name",
                                                                new object[] { 1, 2, "Bit_mow_motor", "Mow motor current", null }));
            // Test 2 gives bit 0 a message; test 0 gives bits 0 and 2 messages. Error number 5
            // (binary 101) therefore yields both test-0 messages, and 8 (bit 3 only) yields none.
            Manager.Insert_bit_error_messages_table_to_list(Table("Product Family ID,Test ID,Error Bit Number,Message",
                                                                  new object[] { 1, 2, 0, "Mow motor over current" },
                                                                  new object[] { 1, 0, 0, "Left motor over current" },
                                                                  new object[] { 1, 0, 2, "Mow motor over current" }));
        }

        /// <summary>
        /// Every column is typed object so that ints and strings mix freely. A null value stands
        /// for an empty database cell and is stored as DBNull.Value, as a table read from the
        /// database would hold it.
        /// </summary>
        private static DataTable Table(string columns, params object[][] rows)
        {
            DataTable table = new DataTable();
            // Names are split on bare commas without trimming, so a name must neither contain a
            // comma nor have a space after one.
            foreach (string column in columns.Split(','))
                table.Columns.Add(column, typeof(object));
            foreach (object[] row in rows)
                table.Rows.Add(row.Select(value => value ?? DBNull.Value).ToArray());
            return table;
        }

        /// <summary>
        /// Connects the RS stand-in as the start does.
        /// </summary>
        private void Connect()
        {
            robot = new RobotStandIn("RS");
            ConnectedRobot.Same_robot();
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Bit test", "1");
            Manager.Find_robot(true, RobotStandIn.Port_name);
            // The connection event for RS comes first; the first EEPROM string response then marks
            // the end of the communication start, after which requests can be sent.
            Assert.NotNull(events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RS_robot));
            Assert.NotNull(events.Wait<EepromStringResponseEvent>());
        }

        public void Dispose()
        {
            if (robot != null)
            {
                ConnectedRobot.Let_go();
                robot.Dispose();
            }
            events.Dispose();
        }

        [Theory]
        [InlineData(false, "Mow motor over current")]   // by name, with the robot's own limit (200 mA)
        [InlineData(true, null)]                        // by id, with the input table's limit (400 mA)
        public void A_bit_returns_the_messages_of_its_error_bits_and_publishes_its_outputs(bool table_inputs, string error_message)
        {
            Connect();
            // The periodic packets go on meanwhile, each with ids of its own
            Manager.Robot_enable_telemetry(true, 20);
            // The input values come back in table order and are keyed by position, so "400" goes
            // in under key 0.
            if (table_inputs)
                Manager.Start_bit_test(0, 2, Manager.Get_bit_test_input_params(2, GlobalVariables.RobotType.RS_robot).Values
                                                    .Select((value, index) => new { value, index }).ToDictionary(input => input.index, input => input.value));
            else
                Manager.Start_bit_test(0, "Bit_mow_motor");

            // The non-test row named "Warnings" marks the end of the BIT, so every later check
            // sees the finished state.
            UpdateTestTreeEvent end = events.Wait<UpdateTestTreeEvent>(e => !e.Is_test && e.Test_tree.Result_Name == "Warnings");
            Assert.NotNull(end);
            // The flag is false again once the BIT's answer has been handled.
            Assert.False(Manager.Wait_for_bit_result);
            Assert.Equal(error_message == null ? GlobalVariables.TestState.Finish_Success : GlobalVariables.TestState.Finish_Fail, end.Test_tree.Result_status);
            // With the robot's 200 mA limit, the reported 300 mA sets bit 0, whose message comes
            // from test 2's row; with the table's 400 mA no bit is set and the list stays empty.
            Assert.Equal(error_message == null ? new string[0] : new[] { error_message }, GlobalVariables.Bit_errors_messages);
            GlobalVariables.TestTreeType output = events.Wait<UpdateTestTreeEvent>(e => e.Test_tree.Result_Name == "Mow motor current").Test_tree;
            // The output row carries the BIT's name and the value 300 under the output table's
            // name "Mow motor current".
            Assert.Equal(("Bit_mow_motor", "300"), (output.Test_Name, output.Result_value));
            Assert.Single(robot.Requests("Bit"));
        }

        [Fact]
        public void A_bit_stopped_by_a_system_failure_ends_failed()
        {
            Connect();
            // The wire sensors' test answers after 2 s, without error bits
            Manager.Start_bit_test(0, "Bit_wire_sensors");
            // The failure comes right after the start, well before the 2 s answer, so the end row
            // reflects the failure and not the robot's reply.
            Manager.Stop_test_by_system_failure("Wire cut");

            UpdateTestTreeEvent end = events.Wait<UpdateTestTreeEvent>(e => !e.Is_test && e.Test_tree.Result_Name == "Warnings");
            Assert.Equal(GlobalVariables.TestState.Finish_Fail, end.Test_tree.Result_status);
            // The failure's own text appears as a separate row in state Fail.
            Assert.Contains(events.All<UpdateTestTreeEvent>(), e => e.Test_tree.Result_Name == "Wire cut" && e.Test_tree.Result_status == GlobalVariables.TestState.Fail);
        }

        [Fact]
        public void The_input_params_of_a_bit_of_the_connected_robot_are_published()
        {
            Connect();
            // Without a robot type the call publishes the connected robot's inputs as an event.
            // With RC, a family with no loaded row, the call returns nothing.
            Manager.Get_bit_test_input_params(2);

            BitTestInputsEvent inputs = events.Wait<BitTestInputsEvent>();
            Assert.Equal(new[] { "Mow current max" }, inputs.Keys);
            Assert.Equal(new[] { "400" }, inputs.Values);
            Assert.Empty(Manager.Get_bit_test_input_params(2, GlobalVariables.RobotType.RC_robot));
        }

        [Theory]
        [InlineData(5L, new[] { "Left motor over current", "Mow motor over current" })]   // bits 0 and 2, lowest first
        [InlineData(8L, new string[0])]                                                    // bit 3 has no message
        public void Error_messages_follow_the_set_bits_of_the_error_number(long error_number, string[] messages)
        {
            // Only the device is added, with no connection, so the messages come from the loaded
            // table alone; "Bit_all" is the BIT of all, test 0.
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);

            Assert.Equal(messages, Manager.Get_bit_error_messages("Bit_all", GlobalVariables.RobotType.RS_robot, error_number));
        }
    }
}

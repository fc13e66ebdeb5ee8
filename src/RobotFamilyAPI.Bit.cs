using System;
using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// The robot's built-in tests (BIT). A request carries the test (a member of the family's
    /// BitNormalType), its kind, and the input values to change, each as its index and a 4-byte
    /// value. The robot acknowledges it, runs the test and then sends a Bit packet: the test, its
    /// error and warning bitmaps (4 bytes each), the smart-test flag and its output values (4 bytes
    /// each, named by the BIT output table).
    /// </summary>
    public abstract partial class RobotFamilyAPI
    {
        /// <summary>
        /// The id of the family's BIT of that name; -1 for none.
        /// </summary>
        public override int Get_bit_test_id(string test_name)
        {
            Type bit_tests = Device_enum("BitNormalType");
            return Enum.IsDefined(bit_tests, test_name) ? (int)Enum.Parse(bit_tests, test_name) : -1;
        }

        public override void Robot_start_bit(byte bit_test_type, string test_name, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3)
        {
            Robot_start_bit(bit_test_type, Get_bit_test_id(test_name), param_to_change, wait_for_ack, max_waiting_time, max_retry);
        }

        /// <summary>
        /// Sends the request until the robot acknowledges it (up to max_retry times); the result
        /// ends Manager's wait for it, as a robot that never acknowledges does.
        /// </summary>
        public override void Robot_start_bit(byte bit_test_type, int test_id, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3)
        {
            List<byte> parameters = new List<byte> { (byte)test_id, bit_test_type };
            foreach (KeyValuePair<int, string> input in param_to_change ?? new Dictionary<int, string>())
            {
                parameters.Add((byte)input.Key);
                parameters.AddRange(GlobalFunctions.Convert_long_value_to_byte_array((uint)int.Parse(input.Value)));
            }
            Manager.Wait_for_bit_result = true;
            for (int retry = 0; retry < max_retry; retry++)
            {
                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Bit", GlobalVariables.DeviceType.Robot), 0, 0, parameters));
                if (!wait_for_ack || Wait_for_acknowledge(max_waiting_time))
                    return;
            }
            Manager.Stop_test_by_system_failure("The robot did not answer the BIT request");
        }

        public override void Analyze_incoming_bit_message(byte[] incoming_packet)
        {
            Bit_test_id = incoming_packet[6];
            long bit_errors = GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 7);
            long bit_warnings = GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 11);
            Is_smart_test = incoming_packet[15] != 0;
            List<string> output_values = new List<string>();
            for (int index = 16; index + 4 < incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE]; index += 4)
                output_values.Add(GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, index).ToString());
            GlobalVariables.BitTestOutputParam outputs = GlobalVariables.Bit_output_params_table?.Find(output => output.robot_type == (int)Robot_type && output.test_id == Bit_test_id);
            Manager.Test_result_handler(Bit_test_id, outputs != null ? outputs.output_param_names : new List<string>(), output_values, bit_errors, bit_warnings, Is_smart_test);
        }
    }
}

/*
 * Checks the byte conversions, the packet checksum, the database list string formats, and
 * RobotAPI's packet building and parsing. Multi-byte values travel most significant byte first and
 * can be read back as signed. The robot test builds a packet with Robot_prepare_packet_to_send,
 * then feeds a hand-made answer through Analyze_incoming_communication_packet. The parsed value of
 * that answer lands in the static RobotAPI.Requested_eeprom_param_value.
 */
using System.Linq;
using Xunit;

namespace Server.Tests
{
    public class GlobalFunctionsTests
    {
        [Fact]
        public void Values_travel_most_significant_byte_first_and_read_back_signed()
        {
            // 0x1234 splits into 0x12 then 0x34, and 0xFFFFFFFE into FF FF FF FE.
            Assert.Equal(new byte[] { 0x12, 0x34 }, GlobalFunctions.Convert_short_value_to_byte_array(0x1234));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, GlobalFunctions.Convert_long_value_to_byte_array(0xFFFFFFFE));

            byte[] packet = { 0, 0xFF, 0xFE, 0xFF, 0xFF, 0xFF, 0xFE };
            // Reads two bytes from offset 1, 0xFF and 0xFE, giving 0xFFFE = 65534. As a short this
            // is 65534 - 65536 = -2.
            Assert.Equal(0xFFFE, GlobalFunctions.Convert_byte_array_to_ushort_value(packet, 1));
            Assert.Equal(-2, GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(packet, 1)));
            // The four bytes from offset 3 are FF FF FF FE, which reads as -2 signed.
            Assert.Equal(-2, GlobalFunctions.Convert_byte_array_to_slong_value(packet, 3));
            Assert.Equal(-1, GlobalFunctions.Convert_ubyte_to_sbyte(0xFF));
        }

        [Fact]
        public void Checksum_covers_every_byte_but_the_last()
        {
            byte[] packet = { 170, 7, 30, 0x80, 0x90, 0x10, 0 };
            // Even though the whole length is passed, the last byte (the checksum slot) is left
            // out. The sum is 170+7+30+128+144+16 = 495, and 495 % 256 = 239.
            Assert.Equal((byte)((170 + 7 + 30 + 0x80 + 0x90 + 0x10) % 256), GlobalFunctions.Check_sum(packet, packet.Length));
        }

        [Fact]
        public void Database_lists_are_comma_separated()
        {
            // The empty item between two commas is skipped, and the space before 22 does not stop
            // it from parsing.
            Assert.Equal(new[] { 1, 22, 3 }, GlobalFunctions.Convert_db_string_format_to_List_int("1, 22,,3"));
            var entry = new GlobalVariables.DBComplexStringParse();
            entry.range1.AddRange(new[] { 1, 2 });
            entry.range2.AddRange(new[] { 0, 9 });
            var first = new GlobalVariables.DBComplexStringParse();
            first.range1.Add(0);
            first.range2.Add(5);
            // Entries are joined by ';'. Within an entry, range1 and range2 are separated by ':',
            // and values within a range by ','.
            Assert.Equal("0:5;1,2:0,9", GlobalFunctions.Convert_db_complex_list_to_string(new() { first, entry }));
        }

        [Fact]
        public void Robot_packets_carry_their_length_and_checksum_and_read_back()
        {
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            RobotAPI robot = Manager.Robot_api;

            int set_id = Manager.Get_api_message_id("Eeprom_param_set");
            byte[] packet = robot.Robot_prepare_packet_to_send(set_id, 0x12, 0x34, GlobalFunctions.Convert_long_value_to_byte_array(0xFFFFFFFE).ToList(),
                                                               0x0102, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id);
            // The second byte, 14, is the packet's full length including the trailing checksum.
            // The packet order differs from the argument order: id, 0x12, 0x34, then the 0x0102
            // value as 01 02, then the bitmap byte, then the four value bytes.
            Assert.Equal(new byte[] { 170, 14, 30, (byte)set_id, 0x12, 0x34, 0x01, 0x02, 0xFE, 0xFF, 0xFF, 0xFF, 0xFE }, packet[..^1]);
            // The checksum is taken over packet[1] = 14 bytes, so it covers every byte before
            // itself.
            Assert.Equal(GlobalFunctions.Check_sum(packet, packet[1]), packet[^1]);

            // The robot's answer to a parameter read, through the incoming analyser
            byte[] answer = { 170, 11, 30, (byte)Manager.Get_api_message_id("Eeprom_param_get"), 0x12, 0x34, 0xFF, 0xFF, 0xFF, 0xFE, 0 };
            // The checksum is computed over all 11 bytes, which leaves out index 10, and is then
            // stored at index 10.
            answer[10] = GlobalFunctions.Check_sum(answer, answer.Length);
            robot.Analyze_incoming_communication_packet(answer);
            // Bytes 6 to 9, FF FF FF FE, are read as the signed value -2.
            Assert.Equal(-2, RobotAPI.Requested_eeprom_param_value);
            answer[9] = 0x05; // the checksum no longer fits: ignored
            robot.Analyze_incoming_communication_packet(answer);
            Assert.Equal(-2, RobotAPI.Requested_eeprom_param_value);
        }
    }
}

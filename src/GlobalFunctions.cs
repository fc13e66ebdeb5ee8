using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    /// <summary>
    /// Conversions shared by the device APIs and the table loaders. Multi-byte values travel in
    /// the robot packets with the most significant byte first: a short 0x1234 is sent as 0x12,
    /// 0x34, which is why RobotAPI puts the low byte of a string id in the second packet id.
    /// </summary>
    public static class GlobalFunctions
    {
        /// <summary>
        /// Checksum of a packet of packet_length bytes: the sum, modulo 256, of every byte before
        /// the last one, which is where the checksum itself goes.
        /// </summary>
        public static byte Check_sum(byte[] packet, int packet_length)
        {
            int sum = 0;
            for (int index = 0; index < packet_length - 1; index++)
                sum += packet[index];
            return (byte)sum;
        }

        public static byte[] Convert_short_value_to_byte_array(short value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] Convert_long_value_to_byte_array(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static ushort Convert_byte_array_to_ushort_value(byte[] array, int start_index)
        {
            return (ushort)((array[start_index] << 8) | array[start_index + 1]);
        }

        public static uint Convert_byte_array_to_ulong_value(byte[] array, int start_index)
        {
            return ((uint)array[start_index] << 24) | ((uint)array[start_index + 1] << 16) |
                   ((uint)array[start_index + 2] << 8) | array[start_index + 3];
        }

        /// <summary>
        /// Reads four bytes as a signed 32-bit value.
        /// </summary>
        public static long Convert_byte_array_to_slong_value(byte[] array, int start_index)
        {
            return Convert_ulong_to_slong(Convert_byte_array_to_ulong_value(array, start_index));
        }

        public static sbyte Convert_ubyte_to_sbyte(byte value)
        {
            return unchecked((sbyte)value);
        }

        public static short Convert_ushort_to_short(ushort value)
        {
            return unchecked((short)value);
        }

        public static int Convert_ulong_to_slong(uint value)
        {
            return unchecked((int)value);
        }

        /// <summary>
        /// "Factory_default_software" becomes "Factory default software".
        /// </summary>
        public static string Convert_enum_item_to_string(string enum_item)
        {
            return enum_item.Replace('_', ' ');
        }

        /// <summary>
        /// A database list is stored as one string with its items separated by commas, such as
        /// "1,2,3". Empty items are skipped.
        /// </summary>
        public static List<string> Convert_db_string_format_to_List(string db_string)
        {
            return db_string.Split(',').Select(item => item.Trim()).Where(item => item != string.Empty).ToList();
        }

        public static List<int> Convert_db_string_format_to_List_int(string db_string)
        {
            return Convert_db_string_format_to_List(db_string).Select(int.Parse).ToList();
        }

        /// <summary>
        /// Stores each entry as its positions and its values, each a database list, joined by ':';
        /// the entries are separated by ';'. Positions 1 and 2 holding 0 and 9 give "1,2:0,9".
        /// </summary>
        public static string Convert_db_complex_list_to_string(List<GlobalVariables.DBComplexStringParse> complex_list)
        {
            return string.Join(";", complex_list.Select(item => string.Join(",", item.range1) + ":" + string.Join(",", item.range2)));
        }

        /// <summary>
        /// The counterpart of Convert_db_complex_list_to_string: "0:5;1,2:0,9" gives position 0
        /// holding 5, and positions 1 and 2 holding 0 and 9.
        /// </summary>
        public static List<GlobalVariables.DBComplexStringParse> Convert_db_string_to_complex_list(string db_string)
        {
            return db_string.Split(';').Where(entry => entry.Contains(':'))
                            .Select(entry => new GlobalVariables.DBComplexStringParse() { range1 = Convert_db_string_format_to_List_int(entry.Split(':')[0]),
                                                                                         range2 = Convert_db_string_format_to_List_int(entry.Split(':')[1]) })
                            .ToList();
        }
    }
}

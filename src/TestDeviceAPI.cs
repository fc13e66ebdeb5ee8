using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    /// <summary>
    /// A test device (ATE, docking station, multimeter) on its own serial line. It speaks the
    /// robot's packets, and the messages it shares with the robot keep the robot's ids, because
    /// RobotAPI sends them (Robot_get_telemetry) and Manager reads their answers
    /// (Get_telemetry_result) under those ids. Each device class declares its ApiMessageId and the
    /// enums that name the values of its answers: TelemetryIndex for Telemetry, MiscellaneousType
    /// for Miscellaneous, EepromParameterId for Eeprom_param_get.
    /// </summary>
    public abstract class TestDeviceAPI : RobotAPI
    {
        protected TestDeviceAPI(GlobalVariables.ConnectionType connection_type, GlobalVariables.DeviceType device_type, string com_port)
            : base(connection_type, device_type, GlobalVariables.RobotType.None, com_port)
        {
        }

        protected override List<string> Message_results(string name)
        {
            string enum_name = name == "Telemetry" ? "TelemetryIndex" : name == "Miscellaneous" ? "MiscellaneousType" : name == "Eeprom_param_get" ? "EepromParameterId" : null;
            return enum_name == null ? new List<string>() : Enum.GetNames(Device_enum(enum_name)).ToList();
        }

        /// <summary>
        /// An acknowledge and an EEPROM value are read as the robot's; any other answer carries
        /// 4-byte values, which go into the message's response slot in order.
        /// </summary>
        public override void Analyze_incoming_communication_packet(byte[] incoming_packet)
        {
            try
            {
                int length = incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE];
                if (length < 7 || incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_TYPE] != GlobalVariables.API_MSG_TYPE_UART || incoming_packet[length - 1] != GlobalFunctions.Check_sum(incoming_packet, length))
                    return;
                int message_id = incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_ID];
                switch (Enum.GetName(Device_enum("ApiMessageId"), message_id))
                {
                    case null:
                        return;
                    case "Acknowledge":
                        Analyze_incoming_acknowledge_message(incoming_packet);
                        break;
                    case "Eeprom_param_get":
                        Analyze_incoming_eeprom_param_get_message(incoming_packet, message_id);
                        break;
                    default:
                        for (int index = 0; 6 + index * 4 + 4 < length; index++)
                            Response_info[message_id].api_parameters[index].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, 6 + index * 4);
                        break;
                }
                Response_info[message_id].packet_id[0] = incoming_packet[4];
                Response_info[message_id].packet_id[1] = incoming_packet[5];
                Api_params_returned.Set();
            }
            catch (Exception error)
            {
                Manager.Catch_exception(error, "Analyze_incoming_communication_packet");
            }
        }
    }
}

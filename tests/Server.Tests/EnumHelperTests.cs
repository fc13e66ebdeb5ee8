/*
 * Tests the Manager helpers that find an enum by name inside the device API classes and turn it
 * into an index, a maximum, a list, a dictionary or a list of message descriptions. The lookups
 * that take only an enum name are checked after an RS robot has been added with Add_new_device.
 * The dictionary and API-name lookups instead take the device type and robot type as arguments.
 * xUnit fixes no order between tests, so each test that needs a robot adds one itself.
 */
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The helpers that find the enums nested in the device API classes by name.
    /// </summary>
    public class EnumHelperTests
    {
        [Fact]
        public void The_robot_api_enums_are_found_by_name()
        {
            // Registers an RS robot over a serial port before the lookups that take only an enum
            // name.
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);

            // The value name is expected at index 1 of EepromStringId.
            Assert.Equal(1, Manager.Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER"));
            // -1 is the not-found answer. This value name gets it, and so does an enum name that
            // does not exist (next line).
            Assert.Equal(-1, Manager.Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_NONE"));
            Assert.Equal(-1, Manager.Get_index_of_enum_value("NoSuchEnum", "button_cancel"));
            // Get_max_value_of_enum returns 3 for EepromStringId.
            Assert.Equal(3, Manager.Get_max_value_of_enum("EepromStringId"));
            // The lookup works both ways: the numeric message id constant gives back the message
            // name, and a message name gives back its numeric id (next line).
            Assert.Equal("Robot_configuration", Manager.Get_api_message_id(GlobalVariables.API_MSG_TYPE_ROBOT_CONFIGURATION));
            Assert.Equal((int)Virtual_Robot.ApiMessageId.Telemetry, Manager.Get_api_message_id("Telemetry"));
            // The list is empty until a robot connects, unless the last robot's is asked for
            Assert.Empty(Manager.Get_enum_as_list("TelemetryIndex"));
            // Passing true asks for the last robot's list, which already holds the values even
            // though no robot is connected.
            Assert.Contains("software_version_test_id", Manager.Get_enum_as_list("TelemetryIndex", true));
        }

        [Fact]
        public void Enum_dictionaries_come_from_the_class_of_the_device_and_robot_type()
        {
            // The same enum name gives a different dictionary for each robot type. RX and RC hold
            // different names at key 1, RS gives an empty dictionary, and a GSM device gives
            // nothing for ApiMessageId.
            var rx_buttons = Manager.Get_enum_as_dictionary(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RX_robot, "FakeButtonPressType");
            Assert.Equal("button_stop", rx_buttons[1]);
            Assert.Equal("button_stop_cancel", Manager.Get_enum_as_dictionary(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RC_robot, "FakeButtonPressType")[1]);
            Assert.Empty(Manager.Get_enum_as_dictionary(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RS_robot, "FakeButtonPressType"));
            Assert.Empty(Manager.Get_enum_as_dictionary(GlobalVariables.DeviceType.Gsm, GlobalVariables.RobotType.None, "ApiMessageId"));
        }

        [Theory]
        [InlineData(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RS_robot)]
        [InlineData(GlobalVariables.DeviceType.Ate, GlobalVariables.RobotType.None)]
        [InlineData(GlobalVariables.DeviceType.Docking_station, GlobalVariables.RobotType.None)]
        [InlineData(GlobalVariables.DeviceType.Mulitimeter, GlobalVariables.RobotType.None)]
        public void Each_device_api_name_is_its_class(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type)
        {
            // Assembly.GetType returns null for a name that matches no type, so NotNull shows that
            // each returned API name is a full type name in Manager's assembly.
            Assert.NotNull(typeof(Manager).Assembly.GetType(Manager.Get_api_name_of_device(device_type, robot_type)));
        }

        [Fact]
        public void Get_api_messges_lists_the_messages_of_every_device()
        {
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            // The result is indexed by device type and robot type; each entry is a list of
            // messages with a name, an id, typed parameters and result value names.
            var messages = Manager.Get_api_messges();

            var rx_set = messages[GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RX_robot]
                         .Find(message => message.Name == "Eeprom_param_set");
            // The id stored on the message equals the one the name lookup gives.
            Assert.Equal(Manager.Get_api_message_id("Eeprom_param_set"), rx_set.Api_message_id);
            Assert.Equal(new[] { GlobalVariables.ApiMessageParameterType.ParameterType.Short, GlobalVariables.ApiMessageParameterType.ParameterType.Byte,
                                 GlobalVariables.ApiMessageParameterType.ParameterType.Long },
                         rx_set.Parameters.ConvertAll(parameter => parameter.Type));
            // The first parameter's Values dictionary is keyed by enum value names.
            Assert.True(rx_set.Parameters[0].Values.ContainsKey("API_EEPROM_PARAM_ID_ROBOT_MODEL_ID"));
            var meter_telemetry = messages[GlobalVariables.DeviceType.Mulitimeter, GlobalVariables.RobotType.None].Find(message => message.Name == "Telemetry");
            // Result_Values keeps the names in order: reading first, then mode.
            Assert.Equal(new[] { "reading", "mode" }, meter_telemetry.Result_Values);
            Assert.Contains(messages[GlobalVariables.DeviceType.Ate, GlobalVariables.RobotType.None], message => message.Name == "Power_supply_set");
        }
    }
}

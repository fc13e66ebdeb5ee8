namespace Server
{
    /// <summary>
    /// The RX robot family (57600 baud, see ComPort). It keeps its model id in the EEPROM
    /// (Robot_mainboard_replacement) and stops on button_stop.
    /// </summary>
    public class RxAPI : RobotFamilyAPI
    {
        public RxAPI(GlobalVariables.ConnectionType connection_type, string com_port)
            : base(connection_type, GlobalVariables.RobotType.RX_robot, com_port)
        {
        }

        public static RxAPI Instance(GlobalVariables.ConnectionType connection_type, string com_port)
        {
            return Instance_of<RxAPI>(connection_type, com_port);
        }

        protected override int[] User_setting_ids
        {
            get
            {
                return new[] { (int)EepromParameterId.API_EEPROM_PARAM_ID_LANGUAGE, (int)EepromParameterId.API_EEPROM_PARAM_ID_DISTANCE_UNITS,
                               (int)EepromParameterId.API_EEPROM_PARAM_ID_MOWING_HEIGHT, (int)EepromParameterId.API_EEPROM_PARAM_ID_RAIN_SENSOR_ENABLE,
                               (int)EepromParameterId.API_EEPROM_PARAM_ID_ANTI_THEFT_ENABLE };
            }
        }

        public enum ApiMessageId
        {
            A2d = 1, Telemetry, Bit, Acknowledge, Dummy, Eeprom_param_get, Eeprom_param_set, Factory_default, Eeprom_string_get,
            Menu_place_set, Fake_button_press, Eeprom_param_get_default, Final_test_enable, Reset, Robot_configuration, Sleep,
            Charge_prepare, Charge_exit, Mow_motor, Drive_navigation, Automatic_operation, Miscellaneous, eeprom_string_set,
            drive_motor, eeprom_params_get, remote_control, user_message, special_information, external_data,
            eeprom_default_params_get, eeprom_params_set, eeprom_params_get_1, robot_operation_information_get, rom_memory_test
        }

        public enum EepromParameterId
        {
            API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP, API_EEPROM_PARAM_ID_SOFTWARE_VERSION, API_EEPROM_PARAM_ID_ENABLE_GSM,
            API_EEPROM_PARAM_ID_LANGUAGE, API_EEPROM_PARAM_ID_DISTANCE_UNITS, API_EEPROM_PARAM_ID_MOWING_HEIGHT,
            API_EEPROM_PARAM_ID_RAIN_SENSOR_ENABLE, API_EEPROM_PARAM_ID_ANTI_THEFT_ENABLE,
            API_EEPROM_PARAM_ID_ROBOT_MODEL_ID
        }

        public enum EepromStringId
        {
            API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER, API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER,
            API_EEPROM_STRING_ID_ROBOT_NAME, API_EEPROM_STRING_ID_BLUETOOTH_DEVICE_NAME
        }

        public enum TelemetryIndex { battery_state, battery_voltage, charging_current, robot_state, wire_signal, software_version_test_id }

        public enum AnalogDataIndex { battery_voltage, charger_voltage, left_motor_current, right_motor_current, mow_motor_current }

        public enum MiscellaneousType { external_communication, eeprom_param_id_number, bluetooth_mainboard_serial_number, bluetooth_device_name }

        public enum MiscellaneousEepromParameterType { eeprom_param_number }

        public enum ExternalDataType { current_date_and_time }

        public enum BitNormalType { Bit_all, Bit_drive_motors, Bit_mow_motor, Bit_wire_sensors, Bit_bumpers, Bit_lift_sensors }

        public enum FakeButtonPressType { button_go, button_stop, button_home }
    }
}

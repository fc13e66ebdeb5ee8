namespace Server
{
    /// <summary>
    /// The RC robot family (19200 baud, see ComPort). Its cancel press is button_stop_cancel, also
    /// after setting the date (Manager.Set_robot_date_time).
    /// </summary>
    public class RcAPI : RobotFamilyAPI
    {
        public RcAPI(GlobalVariables.ConnectionType connection_type, string com_port)
            : base(connection_type, GlobalVariables.RobotType.RC_robot, com_port)
        {
        }

        public static RcAPI Instance(GlobalVariables.ConnectionType connection_type, string com_port)
        {
            return Instance_of<RcAPI>(connection_type, com_port);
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
            API_EEPROM_PARAM_ID_RAIN_SENSOR_ENABLE, API_EEPROM_PARAM_ID_ANTI_THEFT_ENABLE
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

        public enum BitNormalType { Bit_all, Bit_drive_motors, Bit_mow_motor, Bit_wire_sensors, Bit_bumpers }

        public enum FakeButtonPressType { button_go, button_stop_cancel, button_home }

        public enum RobotButtonsIndex { button_go, button_stop_cancel, button_home }
    }
}

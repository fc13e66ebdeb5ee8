/*
 * Gives the robot families the behaviour they share by reading each family's nested enums by name,
 * so one body of code serves every family. Instance_of keeps a single object per family in a
 * static map and refills the GlobalVariables tables on each call, so the tables follow the family
 * requested last. Message_results and Message_parameters describe each message's answer and
 * payload by message name. Incoming telemetry and miscellaneous packets are split into four-byte
 * values stored by position in Response_info. Lawn options and logs are decoded from the EEPROM
 * values cached in GlobalVariables.Eeprom_param_values, and writes go through Update_eeprom,
 * changing the cache only when a write succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Server
{
    /// <summary>
    /// What the robot families (RsAPI, RcAPI, RxAPI, RkAPI) share. Each family declares its own
    /// nested enums (ApiMessageId, EepromParameterId, EepromStringId, TelemetryIndex,
    /// AnalogDataIndex...), because Manager finds them by name on the family's class; this class
    /// reads them the same way.
    /// </summary>
    public abstract partial class RobotFamilyAPI : RobotAPI
    {
        /// <summary>
        /// Keyed by the concrete family type, so RcAPI and RkAPI each get one entry; entries are
        /// never removed, so a family keeps its object for the life of the process.
        /// </summary>
        private static readonly Dictionary<Type, RobotFamilyAPI> instances = new Dictionary<Type, RobotFamilyAPI>();

        protected RobotFamilyAPI(GlobalVariables.ConnectionType connection_type, GlobalVariables.RobotType robot_type, string com_port)
            : base(connection_type, GlobalVariables.DeviceType.Robot, robot_type, com_port)
        {
            // The first robot API made gives the tables until a found robot's family takes over (Instance)
            if (GlobalVariables.Telemetry_data_dictionary == null)
                Fill_robot_tables();
        }

        /// <summary>
        /// The EEPROM parameters the user can change, saved and loaded as user settings.
        /// </summary>
        protected abstract int[] User_setting_ids { get; }

        /// <summary>
        /// The one API object of family T, made on first use and otherwise set on the given
        /// connection and port; its tables become the ones Manager reads.
        /// </summary>
        protected static T Instance_of<T>(GlobalVariables.ConnectionType connection_type, string com_port) where T : RobotFamilyAPI
        {
            // On reuse only the connection changes; the object and its other state stay as they
            // were.
            RobotFamilyAPI instance;
            if (instances.TryGetValue(typeof(T), out instance))
            {
                instance.Connection_type = connection_type;
                instance.Set_Connection_Type(connection_type, com_port);
            }
            else
            {
                // Activator.CreateInstance needs a public constructor taking (connection_type,
                // com_port) on T; its constructor fills the tables only if no family has filled
                // them yet.
                instance = (T)Activator.CreateInstance(typeof(T), connection_type, com_port);
                instances[typeof(T)] = instance;
            }
            // Runs on both paths, so the requested family overwrites any earlier family's tables;
            // after RcAPI.Instance, a call to RkAPI.Instance leaves eight EEPROM parameters
            // instead of thirty-four.
            instance.Fill_robot_tables();
            return (T)instance;
        }

        /// <summary>
        /// The GlobalVariables tables of the connected robot: names to indexes of the telemetry,
        /// string and analog responses, the EEPROM parameters and the user settings.
        /// </summary>
        public void Fill_robot_tables()
        {
            GlobalVariables.Telemetry_data_dictionary = Enum_dictionary("TelemetryIndex");
            GlobalVariables.Eeprom_string_dictionary = Enum_dictionary("EepromStringId");
            GlobalVariables.Analog_data_dictionary = Enum_dictionary("AnalogDataIndex");
            Type parameter_ids = Device_enum("EepromParameterId");
            // A new list each time, so calling this after the EEPROM was read drops the values
            // that the lawn options and logs decode.
            GlobalVariables.Eeprom_param_values = Enum.GetValues(parameter_ids).Cast<object>()
                .Select(parameter => new GlobalVariables.APIEepromParameterType(parameter.ToString(), (int)parameter)).ToList();
            // Enum.GetName turns each id back into its name, e.g. 3 into
            // API_EEPROM_PARAM_ID_LANGUAGE; each setting starts at 0.
            GlobalVariables.User_settings_dictionary = User_setting_ids
                .Select(parameter_id => new GlobalVariables.UserSettingType(parameter_id, Enum.GetName(parameter_ids, parameter_id), 0)).ToList();
        }

        /// <summary>
        /// The names of the values each answer carries (Build_api_messages).
        /// </summary>
        protected override List<string> Message_results(string name)
        {
            // Cases must match the ApiMessageId names exactly; a message not listed here has no
            // results.
            switch (name)
            {
                case "A2d":
                    return Enum_dictionary("AnalogDataIndex").Keys.ToList();
                case "Telemetry":
                    return Enum_dictionary("TelemetryIndex").Keys.ToList();
                case "Acknowledge":
                    return new List<string> { "packet_id_1", "packet_id_2" };
                case "Robot_configuration":
                    return new List<string> { "family_type", "software_configuration_id", "software_version_release_id", "mainboard_version" };
                case "Eeprom_param_get":
                case "Eeprom_param_get_default":
                    return new List<string> { "value" };
                case "Eeprom_string_get":
                    return new List<string> { "string" };
                case "user_message":
                    return new List<string> { "user_message", "stop_reason", "system_failure" };
                case "rom_memory_test":
                    return new List<string> { "crc" };
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// What follows the packet ids of each message, as Robot_prepare_packet_to_send lays it out.
        /// </summary>
        protected override List<GlobalVariables.ApiMessageParameterType> Message_parameters(string name)
        {
            // The order of the Add calls is the byte order in the packet; Byte, Short and Long are
            // one, two and four bytes. For Eeprom_param_set that is the parameter id in two bytes,
            // a bitmap byte and a four-byte value. Messages not listed carry no parameters.
            var parameters = new List<GlobalVariables.ApiMessageParameterType>();
            switch (name)
            {
                case "A2d":
                    parameters.Add(Parameter("action", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    break;
                case "special_information":
                    parameters.Add(Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    break;
                case "Bit":
                    parameters.Add(Parameter("test", GlobalVariables.ApiMessageParameterType.ParameterType.Byte, Device_enum("BitNormalType")));
                    break;
                case "Factory_default":
                    parameters.Add(Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Byte, typeof(FactoryDefaultType)));
                    break;
                case "Eeprom_param_get":
                case "Eeprom_param_get_default":
                case "Eeprom_param_set":
                    parameters.Add(Parameter("parameter", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Device_enum("EepromParameterId")));
                    parameters.Add(Parameter("bitmap", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    if (name == "Eeprom_param_set")
                        parameters.Add(Parameter("value", GlobalVariables.ApiMessageParameterType.ParameterType.Long));
                    break;
                case "Eeprom_string_get":
                case "eeprom_string_set":
                    parameters.Add(Parameter("string", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Device_enum("EepromStringId")));
                    parameters.Add(Parameter("bitmap", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    if (name == "eeprom_string_set")
                        parameters.Add(Parameter("length", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    break;
                case "eeprom_params_get":
                case "eeprom_default_params_get":
                case "eeprom_params_get_1":
                    parameters.Add(Parameter("first_parameter", GlobalVariables.ApiMessageParameterType.ParameterType.Short));
                    parameters.Add(Parameter("last_parameter", GlobalVariables.ApiMessageParameterType.ParameterType.Short));
                    break;
                case "Miscellaneous":
                    parameters.Add(Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Device_enum("MiscellaneousType")));
                    break;
                case "external_data":
                    parameters.Add(Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Device_enum("ExternalDataType")));
                    break;
                case "Fake_button_press":
                    parameters.Add(Parameter("button", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    parameters.Add(Parameter("bitmap", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    break;
                case "Menu_place_set":
                    parameters.Add(Parameter("bitmap", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    parameters.Add(Parameter("place", GlobalVariables.ApiMessageParameterType.ParameterType.Short));
                    break;
                case "remote_control":
                    parameters.Add(Parameter("pwm", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    break;
            }
            return parameters;
        }

        /// <summary>
        /// Telemetry: a four-byte value for each TelemetryIndex, in its order.
        /// </summary>
        public override void Analyze_incoming_telemetry_message(byte[] incoming_packet)
        {
            // The packet's message id byte picks the Response_info entry; values start at index 6,
            // right after the header.
            Fill_values(Response_info[incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_ID]], incoming_packet, 6);
        }

        /// <summary>
        /// Miscellaneous: its type (two bytes), then a four-byte value for each member of the type's
        /// enum (MiscellaneousEepromParameterType for eeprom_param_id_number), in its order.
        /// </summary>
        public override void Analyze_incoming_miscellaneous_message(byte[] incoming_packet)
        {
            // Starts at 8, two bytes later than telemetry, to skip the type.
            Fill_values(Response_info[incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_ID]], incoming_packet, 8);
        }

        /// <summary>
        /// Value i is read from first_value_index + 4i and stored in api_parameters[i], so the
        /// response needs an entry for every value the packet carries. With a size byte of 31 and a
        /// start of 6, i runs 0 to 5 (6 + 20 + 4 = 30 &lt; 31), giving six values.
        /// </summary>
        private static void Fill_values(GlobalVariables.ResponseInfoType response, byte[] incoming_packet, int first_value_index)
        {
            // The values end before the checksum
            for (int index = 0; first_value_index + 4 * index + 4 < incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE]; index++)
                response.api_parameters[index].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, first_value_index + 4 * index);
        }

        public override Dictionary<int, string> Get_eeprom_param_names() { return Names("EepromParameterId"); }
        public override Dictionary<int, string> Get_eeprom_string_names() { return Names("EepromStringId"); }
        public override Dictionary<int, string> Get_miscellaneous_names() { return Names("MiscellaneousType"); }
        public override Dictionary<int, string> Get_api_messages_names() { return Names("ApiMessageId"); }

        /// <summary>
        /// Turns name to value into value to name; no two members of these enums share a value, so
        /// ToDictionary never meets a repeated key. For ApiMessageId this gives 1 to A2d and 34 to
        /// rom_memory_test.
        /// </summary>
        private Dictionary<int, string> Names(string enum_name)
        {
            return Enum_dictionary(enum_name).ToDictionary(entry => entry.Value, entry => entry.Key);
        }

        /// <summary>
        /// Mow_motor carries the run time in seconds (two bytes), then the pwm and direction bytes.
        /// </summary>
        public override void Mow_motors_enable(short time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            // Six bytes in all: the run time in two bytes, then the pwm bytes before the direction
            // bytes.
            List<byte> parameters = GlobalFunctions.Convert_short_value_to_byte_array(time).ToList();
            parameters.AddRange(new[] { left_pwm, right_pwm, left_direction, right_direction });
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Mow_motor"), 0, 0, parameters));
        }

        public override void Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm)
        {
            // Directions come before pwm here, the reverse of the Mow_motor layout.
            List<byte> parameters = new List<byte> { left_direction, right_direction, left_pwm, right_pwm };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("drive_motor"), 0, 0, parameters));
        }

        #region Lawn options and logs
        // They live in the EEPROM parameters, as last read into GlobalVariables.Eeprom_param_values:
        // the lawn options of RS and RC are PROGRAM_ENABLE (bit 0 program, 1 shown, 2 and 3 the
        // inactive times), INACTIVE_TIME_1 and _2 (from << 16 | to, minutes of the day),
        // INACTIVE_DAYS and PROGRAM_ZONES (a bit a day from Sunday, a bit a zone) and ZONE_AREAS
        // (four bits a zone: its area's index in Zone_area_name_in_meters / _in_feet); RX's
        // schedule is PROGRAM_ENABLE (bit 0) and PROGRAM_SUNDAY... (departure minute << 16 | mowing
        // time in 10 minutes << 8 | zone). The logs are STOP_EVENT_1... (reason << 24 | zone << 16 |
        // operation minutes) and BATTERY_RUN_TIME_1... (minutes); an empty value is no entry.

        public override string[] Zone_area_name_in_meters { get { return new[] { "Unknown", "Up to 200 m²", "200 - 500 m²", "500 - 1000 m²", "Over 1000 m²" }; } }
        public override string[] Zone_area_name_in_feet { get { return new[] { "Unknown", "Up to 2000 ft²", "2000 - 5000 ft²", "5000 - 10000 ft²", "Over 10000 ft²" }; } }

        /// <summary>
        /// Null when the family has no parameter of that name.
        /// </summary>
        private static GlobalVariables.APIEepromParameterType Eeprom_parameter(string name)
        {
            return GlobalVariables.Eeprom_param_values.Find(parameter => parameter.Parameter_name == "API_EEPROM_PARAM_ID_" + name);
        }

        private static uint Eeprom_value(string name)
        {
            // The stored int is taken bit for bit, so -1 reads as 0xFFFFFFFF.
            return (uint)Eeprom_parameter(name).Parameter_value;
        }

        /// <summary>
        /// Writes the value, reads it back and keeps it; false if the robot does not hold it.
        /// </summary>
        private bool Set_eeprom_value(string name, uint value)
        {
            // The cache changes only after Update_eeprom returns true, so a failed write leaves
            // the old value in it.
            GlobalVariables.APIEepromParameterType parameter = Eeprom_parameter(name);
            if (!Update_eeprom(parameter.Parameter_id, unchecked((int)value)))
                return false;
            parameter.Parameter_value = unchecked((int)value);
            return true;
        }

        /// <summary>
        /// Values of a day's minute count or more give midnight; 90 gives 01:30.
        /// </summary>
        private static TimeSpan Minute_of_day(uint minute)
        {
            return minute < GlobalVariables.TIME_MINUTE_IN_DAY ? TimeSpan.FromMinutes(minute) : TimeSpan.Zero;
        }

        private static string Day_parameter(int day)
        {
            // A Days member named Monday gives PROGRAM_MONDAY.
            return "PROGRAM_" + ((GlobalVariables.Days)day).ToString().ToUpper();
        }

        /// <summary>
        /// True only for a family with a day-0 PROGRAM_ entry; it chooses between the zone form and
        /// the schedule form of the lawn options.
        /// </summary>
        private bool Has_schedule { get { return Eeprom_parameter(Day_parameter(0)) != null; } }

        private static DataTable Table(string[] columns)
        {
            DataTable table = new DataTable();
            foreach (string column in columns)
                table.Columns.Add(column);
            return table;
        }

        public override GlobalVariables.LawnOptionsInfo Get_lawn_options_info()
        {
            if (Lawn_options_table_columns == null || Has_schedule)
                return null;
            // Times pack from << 16 | to in minutes: 0x01E00294 is 480 and 660, from 08:00 to
            // 11:00; enable 5 sets the program and inactive time 1.
            uint enable = Eeprom_value("PROGRAM_ENABLE"), time_1 = Eeprom_value("INACTIVE_TIME_1"), time_2 = Eeprom_value("INACTIVE_TIME_2");
            GlobalVariables.LawnOptionsInfo info = new GlobalVariables.LawnOptionsInfo
            {
                program_enable = (enable & 1) != 0, show_program_enable = (enable & 2) != 0,
                incative_time1_enable = (enable & 4) != 0, incative_time2_enable = (enable & 8) != 0,
                inactive_hour_from_1 = Minute_of_day(time_1 >> 16), inactive_hour_to_1 = Minute_of_day(time_1 & 0xFFFF),
                inactive_hour_from_2 = Minute_of_day(time_2 >> 16), inactive_hour_to_2 = Minute_of_day(time_2 & 0xFFFF)
            };
            // Day d is bit d: INACTIVE_DAYS 0x41 marks days 0 and 6.
            for (int day = 0; day < info.inactive_days.Length; day++)
                info.inactive_days[day] = (Eeprom_value("INACTIVE_DAYS") >> day & 1) != 0;
            for (int zone = 0; zone < info.program_zones_enabled.Length; zone++)
                info.program_zones_enabled[zone] = (Eeprom_value("PROGRAM_ZONES") >> zone & 1) != 0;
            return info;
        }

        public override GlobalVariables.LawnOptionsAlternativeInfo Get_lawn_options_alternative_info()
        {
            if (Lawn_options_table_columns == null || !Has_schedule)
                return null;
            GlobalVariables.LawnOptionsAlternativeInfo info = new GlobalVariables.LawnOptionsAlternativeInfo { program_schedule_on_off = (Eeprom_value("PROGRAM_ENABLE") & 1) != 0 };
            for (int day = 0; day < info.active_days.Length; day++)
            {
                // Bytes 0 and 1 are read as the departure and byte 2 as the mowing time in tens of
                // minutes, the same layout that Send_lawn_options_info packs.
                byte[] value = GlobalFunctions.Convert_long_value_to_byte_array(Eeprom_value(Day_parameter(day)));
                ushort departure = GlobalFunctions.Convert_byte_array_to_ushort_value(value, 0);
                info.active_days[day] = departure != GlobalVariables.PRGORAM_MOW_DEPARTURE_TIME_NOT_SET;
                info.departure_time[day] = Minute_of_day(departure);
                // Byte 2 of 9 gives 90 minutes, shown as 1:30.
                info.mow_time_required[day] = TimeSpan.FromMinutes(value[2] * 10).ToString(@"h\:mm");
                info.active_zones[day] = value[GlobalVariables.ACTIVE_ZONE_NOT_SET_INDEX];
            }
            return info;
        }

        /// <summary>
        /// A row a zone (area and program) or, with a schedule, a row a day.
        /// </summary>
        public override DataTable Get_lawn_options_table()
        {
            // Null columns mean the family keeps no lawn options.
            if (Lawn_options_table_columns == null)
                return null;
            DataTable table = Table(Lawn_options_table_columns);
            GlobalVariables.LawnOptionsAlternativeInfo schedule = Get_lawn_options_alternative_info();
            if (schedule != null)
            {
                for (int day = 0; day < schedule.active_days.Length; day++)
                {
                    int zone = schedule.active_zones[day];
                    // An inactive day gets an empty departure, and a zone number of
                    // ZONE_ALL_ZONE_NUMBER or more gets an empty zone.
                    table.Rows.Add(((GlobalVariables.Days)day).ToString(), schedule.active_days[day] ? schedule.departure_time[day].ToString(@"hh\:mm") : "",
                                   schedule.mow_time_required[day], zone < GlobalVariables.ZONE_ALL_ZONE_NUMBER ? GlobalVariables.Zone_name[zone] : "");
                }
                return table;
            }
            GlobalVariables.LawnOptionsInfo info = Get_lawn_options_info();
            // Zone z uses bits 4z to 4z+3 of ZONE_AREAS: 0x0321 gives area indexes 1, 2 and 3 to
            // zones 0, 1 and 2.
            for (int zone = 0; zone < GlobalVariables.ZONE_ALL_ZONE_NUMBER; zone++)
                table.Rows.Add(GlobalVariables.Zone_name[zone], Convert_area_robot_to_pc(Eeprom_value("ZONE_AREAS") >> (4 * zone) & 0xF), info.program_zones_enabled[zone]);
            return table;
        }

        public override bool Send_lawn_options_info(GlobalVariables.LawnOptionsInfo lawn_options_info)
        {
            if (Lawn_options_table_columns == null || Has_schedule)
                return false;
            GlobalVariables.LawnOptionsInfo info = lawn_options_info;
            uint enable = (info.program_enable ? 1u : 0) | (info.show_program_enable ? 2u : 0) | (info.incative_time1_enable ? 4u : 0) | (info.incative_time2_enable ? 8u : 0);
            uint days = 0, zones = 0;
            for (int day = 0; day < info.inactive_days.Length; day++)
                days |= info.inactive_days[day] ? 1u << day : 0;
            for (int zone = 0; zone < info.program_zones_enabled.Length; zone++)
                zones |= info.program_zones_enabled[zone] ? 1u << zone : 0;
            // The && stops at the first failed write; writes made before it stay on the robot and
            // in the cache.
            return Set_eeprom_value("PROGRAM_ENABLE", enable) &&
                   Set_eeprom_value("INACTIVE_TIME_1", (uint)info.inactive_hour_from_1.TotalMinutes << 16 | (uint)info.inactive_hour_to_1.TotalMinutes) &&
                   Set_eeprom_value("INACTIVE_TIME_2", (uint)info.inactive_hour_from_2.TotalMinutes << 16 | (uint)info.inactive_hour_to_2.TotalMinutes) &&
                   Set_eeprom_value("INACTIVE_DAYS", days) && Set_eeprom_value("PROGRAM_ZONES", zones);
        }

        public override bool Send_lawn_options_info(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            if (Lawn_options_table_columns == null || !Has_schedule)
                return false;
            GlobalVariables.LawnOptionsAlternativeInfo info = lawn_options_alt_info;
            // The loop ends at the first failed write, and the result reports it.
            bool success = Set_eeprom_value("PROGRAM_ENABLE", info.program_schedule_on_off ? 1u : 0);
            for (int day = 0; day < info.active_days.Length && success; day++)
            {
                TimeSpan mowing_time;
                // A string that does not parse leaves zero, which is stored as a mowing time of 0.
                TimeSpan.TryParse(info.mow_time_required[day], out mowing_time);
                uint departure = info.active_days[day] ? (uint)info.departure_time[day].TotalMinutes : GlobalVariables.PRGORAM_MOW_DEPARTURE_TIME_NOT_SET;
                uint zone = info.active_days[day] ? (uint)info.active_zones[day] : GlobalVariables.ACTIVE_ZONE_NOT_SET_VALUE;
                // Minutes become tens of minutes: "1:30" is 90 minutes and stores 9 in byte 2.
                success = Set_eeprom_value(Day_parameter(day), departure << 16 | (uint)(mowing_time.TotalMinutes / 10) << 8 | (zone & 0xFF));
            }
            return success;
        }

        /// <summary>
        /// A row for each operation stop event the robot holds: its number, reason, zone and
        /// operation time.
        /// </summary>
        public override DataTable Get_operation_events_log_table()
        {
            if (Operation_events_log_table_columns == null)
                return null;
            DataTable table = Table(Operation_events_log_table_columns);
            // Entries are numbered from 1; an EMPTY_EEPROM value adds no row, so the row numbers
            // can skip.
            for (int entry = 1; entry <= SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE; entry++)
            {
                uint value = Eeprom_value("STOP_EVENT_" + entry);
                if (value == EMPTY_EEPROM)
                    continue;
                // 0x0302005A is reason 3, zone 2 and 90 minutes, shown as 1:30; a reason or zone
                // with no name is shown as its number.
                uint reason = value >> 24, zone = value >> 16 & 0xFF;
                table.Rows.Add(entry, reason < GlobalVariables.Operation_stop_reason_type_name.Length ? GlobalVariables.Operation_stop_reason_type_name[reason] : reason.ToString(),
                               zone < GlobalVariables.ZONE_ALL_ZONE_NUMBER ? GlobalVariables.Zone_name[zone] : zone.ToString(), TimeSpan.FromMinutes(value & 0xFFFF).ToString(@"h\:mm"));
            }
            return table;
        }

        /// <summary>
        /// A row for each battery run time the robot holds.
        /// </summary>
        public override DataTable Get_battery_run_time_log_table()
        {
            if (Battery_run_time_log_table_columns == null)
                return null;
            DataTable table = Table(Battery_run_time_log_table_columns);
            for (int entry = 1; entry <= BATTERY_RUN_TIME_HISTORY_SIZE; entry++)
            {
                uint value = Eeprom_value("BATTERY_RUN_TIME_" + entry);
                // 125 minutes is shown as 2:05.
                if (value != EMPTY_EEPROM)
                    table.Rows.Add(entry, TimeSpan.FromMinutes(value).ToString(@"h\:mm"));
            }
            return table;
        }

        public override void Erase_operation_log()
        {
            Erase_log("STOP_EVENT_", SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE);
        }

        public override void Erase_battery_run_time_log()
        {
            Erase_log("BATTERY_RUN_TIME_", BATTERY_RUN_TIME_HISTORY_SIZE);
        }

        private void Erase_log(string name, int size)
        {
            // Ends at the first number the family does not hold, so a family with no such entries
            // writes nothing.
            for (int entry = 1; entry <= size && Eeprom_parameter(name + entry) != null; entry++)
                Robot_set_eeprom_param(Eeprom_parameter(name + entry).Parameter_id, EMPTY_EEPROM, true);
        }
        #endregion

        private Dictionary<string, int> Enum_dictionary(string enum_name)
        {
            // Name to value, in the enum's order: TelemetryIndex gives battery_state 0 up to
            // software_version_test_id 5.
            Type enum_type = Device_enum(enum_name);
            return Enum.GetNames(enum_type).ToDictionary(name => name, name => (int)Enum.Parse(enum_type, name));
        }
    }
}

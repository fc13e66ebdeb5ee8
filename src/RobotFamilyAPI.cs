using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    /// <summary>
    /// What the robot families (RsAPI, RcAPI, RxAPI, RkAPI) share. Each family declares its own
    /// nested enums (ApiMessageId, EepromParameterId, EepromStringId, TelemetryIndex,
    /// AnalogDataIndex...), because Manager finds them by name on the family's class; this class
    /// reads them the same way.
    /// </summary>
    public abstract class RobotFamilyAPI : RobotAPI
    {
        private static readonly Dictionary<Type, RobotFamilyAPI> instances = new Dictionary<Type, RobotFamilyAPI>();

        protected RobotFamilyAPI(GlobalVariables.ConnectionType connection_type, GlobalVariables.RobotType robot_type, string com_port)
            : base(connection_type, GlobalVariables.DeviceType.Robot, robot_type, com_port)
        {
            // One response slot for each message id, indexed by the id
            int last_message_id = Enum.GetValues(Family_enum("ApiMessageId")).Cast<int>().Max();
            for (int message_id = 0; message_id <= last_message_id; message_id++)
                Response_info.Add(new GlobalVariables.ResponseInfoType() { api_message_id = message_id });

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
            RobotFamilyAPI instance;
            if (instances.TryGetValue(typeof(T), out instance))
            {
                instance.Connection_type = connection_type;
                instance.Set_Connection_Type(connection_type, com_port);
            }
            else
            {
                instance = (T)Activator.CreateInstance(typeof(T), connection_type, com_port);
                instances[typeof(T)] = instance;
            }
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
            Type parameter_ids = Family_enum("EepromParameterId");
            GlobalVariables.Eeprom_param_values = Enum.GetValues(parameter_ids).Cast<object>()
                .Select(parameter => new GlobalVariables.APIEepromParameterType(parameter.ToString(), (int)parameter)).ToList();
            GlobalVariables.User_settings_dictionary = User_setting_ids
                .Select(parameter_id => new GlobalVariables.UserSettingType(parameter_id, Enum.GetName(parameter_ids, parameter_id), 0)).ToList();
        }

        /// <summary>
        /// Every message of the family with what follows its packet ids, as Robot_prepare_packet_to_send
        /// lays it out, and the names of the values its answer carries.
        /// </summary>
        public override List<GlobalVariables.ApiMessageCommandType> Build_api_messages()
        {
            Type message_ids = Family_enum("ApiMessageId");
            return Enum.GetNames(message_ids)
                       .Select(name => new GlobalVariables.ApiMessageCommandType(name, (int)Enum.Parse(message_ids, name),
                                                                                 Message_results(name), Message_parameters(name)))
                       .ToList();
        }

        private List<string> Message_results(string name)
        {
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

        private List<GlobalVariables.ApiMessageParameterType> Message_parameters(string name)
        {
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
                    parameters.Add(Parameter("test", GlobalVariables.ApiMessageParameterType.ParameterType.Byte, Family_enum("BitNormalType")));
                    break;
                case "Factory_default":
                    parameters.Add(Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Byte, typeof(FactoryDefaultType)));
                    break;
                case "Eeprom_param_get":
                case "Eeprom_param_get_default":
                case "Eeprom_param_set":
                    parameters.Add(Parameter("parameter", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Family_enum("EepromParameterId")));
                    parameters.Add(Parameter("bitmap", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    if (name == "Eeprom_param_set")
                        parameters.Add(Parameter("value", GlobalVariables.ApiMessageParameterType.ParameterType.Long));
                    break;
                case "Eeprom_string_get":
                case "eeprom_string_set":
                    parameters.Add(Parameter("string", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Family_enum("EepromStringId")));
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
                    parameters.Add(Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Family_enum("MiscellaneousType")));
                    break;
                case "external_data":
                    parameters.Add(Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Short, Family_enum("ExternalDataType")));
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
        /// A parameter of the given size; with choices, one of the enum's members.
        /// </summary>
        private static GlobalVariables.ApiMessageParameterType Parameter(string name, GlobalVariables.ApiMessageParameterType.ParameterType type, Type choices = null)
        {
            if (choices == null)
                return new GlobalVariables.ApiMessageParameterType(name, type);
            return new GlobalVariables.ApiMessageParameterType(name, type, GlobalVariables.ApiMessageParameterType.ParameterOptions.List,
                                                               Enum.GetNames(choices).ToList(), Enum.GetValues(choices).Cast<int>().ToList());
        }

        /// <summary>
        /// The family's nested enum of that name; a family without it has an empty one.
        /// </summary>
        private Type Family_enum(string name)
        {
            return GetType().GetNestedType(name) ?? typeof(NoMembers);
        }

        private Dictionary<string, int> Enum_dictionary(string enum_name)
        {
            Type enum_type = Family_enum(enum_name);
            return Enum.GetNames(enum_type).ToDictionary(name => name, name => (int)Enum.Parse(enum_type, name));
        }

        private enum NoMembers { }
    }
}

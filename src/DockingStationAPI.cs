using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// The docking station: it charges a docked robot and drives the perimeter wire's signal. Its
    /// charging current limit and wire signal level live in its EEPROM, read and written as the
    /// robot's parameters are.
    /// </summary>
    public class DockingStationAPI : TestDeviceAPI
    {
        public DockingStationAPI(GlobalVariables.ConnectionType connection_type, string com_port)
            : base(connection_type, GlobalVariables.DeviceType.Docking_station, com_port)
        {
        }

        public enum ApiMessageId { Telemetry = 2, Acknowledge = 4, Eeprom_param_get = 6, Eeprom_param_set = 7, Charging_enable = 40 }

        public enum TelemetryIndex { charging_voltage, charging_current, wire_signal }

        public enum EepromParameterId { API_EEPROM_PARAM_ID_CHARGING_CURRENT_LIMIT, API_EEPROM_PARAM_ID_WIRE_SIGNAL_LEVEL }

        protected override List<GlobalVariables.ApiMessageParameterType> Message_parameters(string name)
        {
            var parameters = new List<GlobalVariables.ApiMessageParameterType>();
            switch (name)
            {
                case "Eeprom_param_get":
                case "Eeprom_param_set":
                    parameters.Add(Parameter("parameter", GlobalVariables.ApiMessageParameterType.ParameterType.Short, typeof(EepromParameterId)));
                    parameters.Add(Parameter("bitmap", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    if (name == "Eeprom_param_set")
                        parameters.Add(Parameter("value", GlobalVariables.ApiMessageParameterType.ParameterType.Long));
                    break;
                case "Charging_enable":
                    parameters.Add(Parameter("enable", GlobalVariables.ApiMessageParameterType.ParameterType.Byte));
                    break;
            }
            return parameters;
        }
    }
}

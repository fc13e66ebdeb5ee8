using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// The ATE (automatic test equipment): a bench supply that powers the robot's board, and relays
    /// that switch the supply, the charger and a load. Miscellaneous sets a relay (its type) on or
    /// off and answers with the state of every relay; Telemetry answers with the supply's voltage
    /// and current.
    /// </summary>
    public class AteAPI : TestDeviceAPI
    {
        public AteAPI(GlobalVariables.ConnectionType connection_type, string com_port)
            : base(connection_type, GlobalVariables.DeviceType.Ate, com_port)
        {
        }

        public enum ApiMessageId { Telemetry = 2, Acknowledge = 4, Miscellaneous = 22, Power_supply_set = 40 }

        public enum TelemetryIndex { supply_voltage, supply_current }

        public enum MiscellaneousType { relay_robot_power, relay_charger, relay_load }

        protected override List<GlobalVariables.ApiMessageParameterType> Message_parameters(string name)
        {
            switch (name)
            {
                case "Miscellaneous":
                    return new List<GlobalVariables.ApiMessageParameterType> { Parameter("type", GlobalVariables.ApiMessageParameterType.ParameterType.Short, typeof(MiscellaneousType)),
                                                                               Parameter("state", GlobalVariables.ApiMessageParameterType.ParameterType.Byte) };
                case "Power_supply_set":
                    return new List<GlobalVariables.ApiMessageParameterType> { Parameter("millivolts", GlobalVariables.ApiMessageParameterType.ParameterType.Short) };
                default:
                    return new List<GlobalVariables.ApiMessageParameterType>();
            }
        }
    }
}

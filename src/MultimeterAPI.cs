/*
 * Describes the bench multimeter to the shared TestDeviceAPI. Its enums give the message ids, the
 * order of the telemetry fields and the measure modes, and Message_parameters lists what each
 * named message carries.
 */
using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// The bench multimeter: Measure_mode_set chooses what it measures, Telemetry answers with the
    /// reading and the mode.
    /// </summary>
    public class MultimeterAPI : TestDeviceAPI
    {
        public MultimeterAPI(GlobalVariables.ConnectionType connection_type, string com_port)
            : base(connection_type, GlobalVariables.DeviceType.Mulitimeter, com_port)
        {
        }

        public enum ApiMessageId { Telemetry = 2, Acknowledge = 4, Measure_mode_set = 40 }

        public enum TelemetryIndex { reading, mode }

        public enum MeasureModeType { dc_voltage, dc_current, resistance }

        protected override List<GlobalVariables.ApiMessageParameterType> Message_parameters(string name)
        {
            if (name == "Measure_mode_set")
                return new List<GlobalVariables.ApiMessageParameterType> { Parameter("mode", GlobalVariables.ApiMessageParameterType.ParameterType.Byte, typeof(MeasureModeType)) };
            // Every other name, Telemetry and Acknowledge included, gets an empty list, meaning no
            // parameters. Only Measure_mode_set carries a value: one byte holding a
            // MeasureModeType.
            return new List<GlobalVariables.ApiMessageParameterType>();
        }
    }
}

/*
 * Carries a telemetry reply: a response info list and integer values keyed by string. The
 * constructor keeps both references as given, not copies.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class TelemetryResponseEvent : BaseEventArgs
    {
        public List<GlobalVariables.ResponseInfoType> Response_info;
        public Dictionary<string, int> Telemetry_data_dictionary;
        public TelemetryResponseEvent(List<GlobalVariables.ResponseInfoType> response_info, Dictionary<string, int> telemetry_data_dictionary)
        {
            Response_info = response_info;
            Telemetry_data_dictionary = telemetry_data_dictionary;
        }
    }
}

/*
 * Carries an analog data reply: a response info list and integer values keyed by string. The
 * constructor keeps both references as given, not copies.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class AnalogDataResponseEvent : BaseEventArgs
    {
        public List<GlobalVariables.ResponseInfoType> Response_info;
        public Dictionary<string, int> Analog_data_dictionary;
        public AnalogDataResponseEvent(List<GlobalVariables.ResponseInfoType> response_info, Dictionary<string, int> analog_data_dictionary)
        {
            Response_info = response_info;
            Analog_data_dictionary = analog_data_dictionary;
        }
    }
}

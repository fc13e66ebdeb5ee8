/*
 * Carries an EEPROM string reply: a response info list, integer values keyed by string, and a
 * success flag. The constructor keeps the list and dictionary references as passed, not copies.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class EepromStringResponseEvent : BaseEventArgs
    {
        public List<GlobalVariables.ResponseInfoType> Response_info;
        public Dictionary<string, int> Eeprom_string_dictionary;
        public bool Success;
        public EepromStringResponseEvent(List<GlobalVariables.ResponseInfoType> response_info, Dictionary<string, int> eeprom_string_dictionary, bool success)
        {
            Response_info = response_info;
            Eeprom_string_dictionary = eeprom_string_dictionary;
            Success = success;
        }
    }
}

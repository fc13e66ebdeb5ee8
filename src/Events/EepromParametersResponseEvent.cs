/*
 * Event data for a batch of eeprom parameter values plus a list of response info entries.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class EepromParametersResponseEvent : BaseEventArgs
    {
        public bool Get_settings_init;
        public List<GlobalVariables.ResponseInfoType> Response_info;
        public List<GlobalVariables.APIEepromParameterType> Eeprom_param_values;
        /// <summary>
        /// Nullable, so besides true and false it has a third state, null, which the caller must
        /// pass explicitly because this parameter has no default.
        /// </summary>
        public bool? All_params_returned;
        public bool All_params_requested;
        /// <summary>
        /// The two trailing flags default to false when callers leave them out.
        /// </summary>
        public EepromParametersResponseEvent(List<GlobalVariables.ResponseInfoType> response_info, List<GlobalVariables.APIEepromParameterType> eeprom_param_values, bool? all_params_returned, bool all_params_requested = false, bool get_settings_init = false)
        {
            Response_info = response_info;
            Eeprom_param_values = eeprom_param_values;
            All_params_returned = all_params_returned;
            All_params_requested = all_params_requested;
            Get_settings_init = get_settings_init;
        }
    }
}

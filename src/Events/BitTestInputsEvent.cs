/*
 * Carries BIT test inputs as a Keys list and a Values list of strings; the constructor keeps both
 * references as passed.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class BitTestInputsEvent : BaseEventArgs
    {
        public List<string> Keys;
        public List<string> Values;
        public BitTestInputsEvent(List<string> keys, List<string> values)
        {
            Keys = keys;
            Values = values;
        }
    }
}

/*
 * Carries a lawn options reply: a DataTable and two info values of GlobalVariables types, all
 * stored as passed. The table is the caller's own object, so later edits to it show through.
 */
using System.Data;

namespace Server.Events
{
    public class LawnOptionsResponseEvent : BaseEventArgs
    {
        public DataTable Lawn_options_table;
        public GlobalVariables.LawnOptionsInfo Lawn_options_info;
        public GlobalVariables.LawnOptionsAlternativeInfo Lawn_options_alternative_info;
        public LawnOptionsResponseEvent(DataTable lawn_options_table, GlobalVariables.LawnOptionsInfo lawn_options_info, GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alternative_info)
        {
            Lawn_options_table = lawn_options_table;
            Lawn_options_info = lawn_options_info;
            Lawn_options_alternative_info = lawn_options_alternative_info;
        }
    }
}

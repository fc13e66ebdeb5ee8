/*
 * Carries one debug record: the raw data text, the selected parameters text, a time, a flag
 * marking a debug string, and the graph parameters list. The constructor stores each argument
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace Server.Events
{
    public class DebugEvent : BaseEventArgs
    {
        public string Raw_data;
        public string Selected_parameters;
        public DateTime Time;
        public bool Is_debug_string;
        public List<GlobalVariables.DebugGraphParameterType> Graph_parameters;
        public DebugEvent(string raw_data, string selected_parameters, DateTime time, bool is_debug_string, List<GlobalVariables.DebugGraphParameterType> graph_parameters)
        {
            Raw_data = raw_data;
            Selected_parameters = selected_parameters;
            Time = time;
            Is_debug_string = is_debug_string;
            Graph_parameters = graph_parameters;
        }
    }
}

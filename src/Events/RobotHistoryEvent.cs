/*
 * Event data keeping the caller's history list itself, not a copy, as History_data.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class RobotHistoryEvent : BaseEventArgs
    {
        public List<GlobalVariables.HistoryDataType> History_data;
        public RobotHistoryEvent(List<GlobalVariables.HistoryDataType> history_data)
        {
            History_data = history_data;
        }

    }
}

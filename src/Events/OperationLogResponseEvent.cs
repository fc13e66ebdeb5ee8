/*
 * Event data carrying two DataTables, operation events and battery run time logs, holding the
 * caller's objects themselves so later changes to either table show through.
 */
using System.Data;

namespace Server.Events
{
    public class OperationLogResponseEvent : BaseEventArgs
    {
        public DataTable Operation_events_log_table;
        public DataTable Battery_run_time_log_table;

        public OperationLogResponseEvent(DataTable operation_events_log_table, DataTable battery_run_time_log_table)
        {
            Operation_events_log_table = operation_events_log_table;
            Battery_run_time_log_table = battery_run_time_log_table;
        }
    }
}

using System;
using System.Collections.Generic;

namespace Server
{
    public static partial class Manager
    {
        // Debug capture to Excel
        /// <summary>
        /// Writes the rows queued so far into the debug workbook in their order. The robot thread
        /// keeps adding to the queue meanwhile, so the queue is touched only under its lock, and a
        /// row leaves it only once it is in the workbook: Save_debug_file saves when the queue is
        /// empty.
        /// </summary>
        private static void Debug_insert_into_excel(List<GlobalVariables.DebugInfoType> debug_rows)
        {
            int rows_to_write;
            lock (debug_rows)
                rows_to_write = debug_rows.Count;

            for (int row = 0; row < rows_to_write; row++)
            {
                GlobalVariables.DebugInfoType debug_row;
                lock (debug_rows)
                    debug_row = debug_rows[0];
                Add_debug_row_to_excel(debug_row);
                lock (debug_rows)
                    debug_rows.RemoveAt(0);
            }
        }
    }
}

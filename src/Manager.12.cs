using System;
using System.Collections.Generic;

namespace Server
{
    public static partial class Manager
    {
        // Debug capture to Excel
        private static void Debug_insert_into_excel(List<GlobalVariables.DebugInfoType> debug_rows)
        {
            throw new NotImplementedException("#7");
        }
    }
}

using System;
using System.Collections.Generic;

namespace Server
{
    public static partial class Manager
    {
        // Local database backup
        private static void Run_complite_backup()
        {
            throw new NotImplementedException("#9");
        }

        private static void Sync_software_version_default_tables(List<GlobalVariables.XlsxTablesType> xlsx_default_tables)
        {
            throw new NotImplementedException("#9");
        }
    }
}

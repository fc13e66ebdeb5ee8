using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Server
{
    public static partial class Manager
    {
        // Local database backup: the tables read from the SQL server are written into the local
        // database (xlsx workbooks laid out as AccessOleDbAPI describes), which offline mode reads.

        /// <summary>
        /// Writes every table queued in Remote_sql_server_tables_to_backup into its database's
        /// workbook and empties the queue. A later copy of a table replaces an earlier one; other
        /// sheets of the workbook stay.
        /// </summary>
        private static void Run_complete_backup()
        {
            List<GlobalVariables.LocalDatabaseBackupType> tables = Remote_sql_server_tables_to_backup.ToList();
            Remote_sql_server_tables_to_backup.Clear();
            foreach (var database in tables.GroupBy(table => table.Database_initial_catalog))
            {
                Dictionary<string, DataTable> database_tables = new Dictionary<string, DataTable>();
                foreach (GlobalVariables.LocalDatabaseBackupType table in database)
                    database_tables[table.Table_name] = table.Table;
                Write_local_database_tables(database.Key, database_tables);
            }
        }

        /// <summary>
        /// Reads the default tables again from the SQL server, so that the local copy of the
        /// software versions is the one the downloaded software version files belong to.
        /// </summary>
        private static void Sync_software_version_default_tables(List<GlobalVariables.XlsxTablesType> xlsx_default_tables)
        {
            foreach (GlobalVariables.XlsxTablesType table in xlsx_default_tables)
            {
                Database_api.Database_initial_catalog = table.Db_name;
                DataTable data_table = Database_api.Get_table(table.Table_name);
                // A table that did not come (no connection) leaves the local copy as it is
                if (data_table.Columns.Count > 0)
                    Write_local_database_tables(table.Db_name, new Dictionary<string, DataTable> { { table.Table_name, data_table } });
            }
        }

        /// <summary>
        /// Replaces the sheets of the tables in the database's workbook of the local database
        /// (AccessOleDbAPI.Replace_tables).
        /// </summary>
        private static void Write_local_database_tables(string database, Dictionary<string, DataTable> tables)
        {
            new AccessOleDbAPI { Database_path = Local_sql_server_path.Dns_path, Database_initial_catalog = database }.Replace_tables(tables);
        }
    }
}

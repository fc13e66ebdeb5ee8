using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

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
        private static void Run_complite_backup()
        {
            List<GlobalVariables.LocalDatabaseBackupType> tables = Remote_sql_server_tables_to_backup.ToList();
            Remote_sql_server_tables_to_backup.Clear();
            foreach (var database in tables.GroupBy(table => table.Database_initial_catalog))
                Write_local_database_tables(database.Key, database.Select(table => (table.Table_name, table.Table)));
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
                    Write_local_database_tables(table.Db_name, new[] { (table.Table_name, data_table) });
            }
        }

        /// <summary>
        /// Replaces the sheets of the tables in the database's workbook, in one save: row 1 the
        /// template's columns of the table, then one row per table row. Tables the template does
        /// not hold are left out, as offline mode cannot read them.
        /// </summary>
        private static void Write_local_database_tables(string database, IEnumerable<(string Table_name, DataTable Table)> tables)
        {
            if (Local_db_schema_list == null || Local_db_schema_list.Count == 0)
                Local_db_schema_list = Get_database_column_names_from_xlsx(AccessOleDbAPI.File_path(Complete_tamplates_db_folder_path(), GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME));

            string path = AccessOleDbAPI.File_path(Local_sql_server_path.Dns_path, database + ".xlsx");
            using (XLWorkbook workbook = File.Exists(path) ? new XLWorkbook(new MemoryStream(File.ReadAllBytes(path))) : new XLWorkbook())
            {
                foreach (var (table_name, table) in tables)
                {
                    string sheet_name = table_name.Replace("[", "").Replace("]", "");
                    if (!Local_db_schema_list.TryGetValue(sheet_name, out List<string> template_columns))
                        continue;
                    if (workbook.TryGetWorksheet(sheet_name, out IXLWorksheet old_sheet))
                        old_sheet.Delete();
                    IXLWorksheet sheet = workbook.AddWorksheet(sheet_name);
                    List<DataColumn> columns = template_columns.Where(table.Columns.Contains).Select(column => table.Columns[column]).ToList();
                    for (int column = 0; column < columns.Count; column++)
                    {
                        sheet.Cell(1, column + 1).Value = columns[column].ColumnName;
                        for (int row = 0; row < table.Rows.Count; row++)
                            sheet.Cell(row + 2, column + 1).Value = XLCellValue.FromObject(table.Rows[row][columns[column]] is DBNull ? null : table.Rows[row][columns[column]]);
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                workbook.SaveAs(path);
            }
        }
    }
}

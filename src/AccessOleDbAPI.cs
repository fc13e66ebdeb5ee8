using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Server
{
    /// <summary>
    /// The local database, used when no remote SQL server answers. Access over OLE DB exists on
    /// Windows only, so the database is a folder of xlsx files (ClosedXML) at Database_path, the
    /// edition's Local_sql_server_path.Dns_path. Its files are File_path(Database_path, name):
    ///
    ///   Database_path\DATABASE.xlsx, e.g. "...\Local DB\SW_ROBOTOOLS.xlsx": one workbook per
    ///       database (Database_initial_catalog). One sheet per table, named as the table without
    ///       its brackets ("Software Versions"). Row 1 holds the column names, each further row one
    ///       table row; an empty cell is NULL. Cells may hold typed values (number, boolean, time)
    ///       or text; either is converted to the column's type. Writers (Add_row, the local backup)
    ///       write the column names and the rows, nothing else.
    ///   Database_path\Local DB Tamplate.xlsx (GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME): the
    ///       schema of every table of the three editions. One sheet per table as above; row 1 holds
    ///       the column names and row 2 each column's .NET type name (Int32, Boolean, TimeSpan,
    ///       Double, String, DateTime...), the types SqlClient gives for the SQL Server tables and
    ///       the loaders cast to; row 3 holds IDENTITY under a column SQL Server numbers itself
    ///       ([Test Types].[Test ID], which Insert_new_test reads back). The program ships it (src/Local DB Tamplate.xlsx, copied to the
    ///       output folder) and downloads it into the folder from the web server's templates.
    ///
    /// The folder holds a database when it holds the template and the database's workbook.
    /// </summary>
    public class AccessOleDbAPI : DatabaseAPI
    {
        // One workbook is read or rewritten at a time, whichever thread asks.
        private static readonly object file_lock = new object();

        // SELECT * FROM [database].[dbo].[table] (or a bare table name), optionally
        // WHERE [column] = 'value': the statements the code sends to the database it uses.
        private static readonly Regex select_query = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s*(?<name>(\[[^\]]*\]|[\w]+)(\s*\.\s*(\[[^\]]*\]|\w*))*)\s*(WHERE\s*(?<column>\[[^\]]+\]|\w+)\s*=\s*'(?<value>([^']|'')*)')?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// A file in a folder of the code's Windows paths (given without the trailing "\"), where
        /// DownloadDirectory puts it and Check_for_local_files looks for it: folder + "\" + file on
        /// Windows; on Linux, where the folder path is one directory name ending with its "\", the
        /// file inside that directory.
        /// </summary>
        public static string File_path(string folder_path, string file_name)
        {
            return Path.Combine(folder_path + @"\", file_name);
        }

        private string Template_path { get { return File_path(database_path, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME); } }

        private string Workbook_path(string database) { return File_path(database_path, database + ".xlsx"); }

        public override bool Connect(string timeout = "3")
        {
            return File.Exists(Template_path) && File.Exists(Workbook_path(database_initial_catalog));
        }

        public override void Disconnect()
        {
            // Every call opens and closes its workbook itself; nothing stays open.
        }

        public override DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            DataTable data_table = Read_table(database_initial_catalog, table_name);
            if (sort_by_columns_name != null && data_table.Rows.Count > 0)
            {
                // ORDER BY: NULLs first, as SQL Server sorts them
                data_table.DefaultView.Sort = string.Join(",", sort_by_columns_name.Select(column => "[" + column + "]"));
                data_table = data_table.DefaultView.ToTable();
            }
            return data_table;
        }

        /// <summary>
        /// Answers the SELECT statements the code sends (see select_query). Like SqlAPI.Send_query
        /// on a failure, any other statement, and a table the database does not hold, give an
        /// empty table.
        /// </summary>
        public override DataTable Send_query(string query_string)
        {
            try
            {
                Match query = select_query.Match(query_string);
                if (!query.Success)
                    return new DataTable();

                List<string> name_parts = Regex.Matches(query.Groups["name"].Value, @"\[([^\]]*)\]|([^\s.\[\]]+)")
                                         .Cast<Match>().Select(part => Bare_name(part.Value)).ToList();
                DataTable data_table = Read_table(name_parts.Count > 1 ? name_parts[0] : database_initial_catalog, name_parts.Last());

                if (query.Groups["column"].Success)
                {
                    string column = Bare_name(query.Groups["column"].Value);
                    string value = query.Groups["value"].Value.Replace("''", "'");
                    foreach (DataRow row in data_table.Select().Where(row => Convert.ToString(row[column], CultureInfo.InvariantCulture) != value))
                        row.Delete();
                    data_table.AcceptChanges();
                }
                return data_table;
            }
            catch (Exception)
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// The time the database's workbook was last written.
        /// </summary>
        public override DateTime Get_last_updated_date_time(string table_name)
        {
            string path = Workbook_path(database_initial_catalog);
            return File.Exists(path) ? File.GetLastWriteTime(path) : new DateTime();
        }

        /// <summary>
        /// Appends a row. A table missing from the workbook (or a missing workbook) is first created
        /// with the template's columns. Values are converted to the column types of the template;
        /// an empty value is NULL when convert_empty_to_null.
        /// </summary>
        public override void Add_row(string table_name, string[] columns, string[] values, bool convert_empty_to_null = true)
        {
            lock (file_lock)
            {
                string path = Workbook_path(database_initial_catalog);
                string table = Bare_name(table_name);
                Dictionary<string, Type> types = Template_column_types(table);
                using (XLWorkbook workbook = File.Exists(path) ? Open(path) : new XLWorkbook())
                {
                    IXLWorksheet sheet;
                    if (!workbook.TryGetWorksheet(table, out sheet))
                    {
                        sheet = workbook.AddWorksheet(table);
                        int column = 1;
                        foreach (string column_name in types.Keys)
                            sheet.Cell(1, column++).Value = column_name;
                    }

                    int row = (sheet.LastRowUsed()?.RowNumber() ?? 1) + 1;
                    for (int i = 0; i < columns.Length; i++)
                        Set_cell(sheet.Cell(row, Column_number(sheet, columns[i])), Type_of(types, columns[i]), values[i], !convert_empty_to_null);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    workbook.SaveAs(path);
                }
            }
        }

        /// <summary>
        /// Replaces the sheets of the tables (by name) in the database's workbook, in one save: row 1
        /// the template's columns of the table, then one row per table row. Tables the template does
        /// not hold are left out, as offline mode cannot read them; other sheets stay.
        /// </summary>
        public void Replace_tables(Dictionary<string, DataTable> tables)
        {
            lock (file_lock)
            {
                string path = Workbook_path(database_initial_catalog);
                Dictionary<string, Dictionary<string, Type>> template = Template_tables(Template_path);
                using (XLWorkbook workbook = File.Exists(path) ? Open(path) : new XLWorkbook())
                {
                    foreach (KeyValuePair<string, DataTable> table in tables)
                    {
                        string sheet_name = Bare_name(table.Key);
                        Dictionary<string, Type> template_columns;
                        IXLWorksheet old_sheet;
                        if (!template.TryGetValue(sheet_name, out template_columns))
                            continue;
                        if (workbook.TryGetWorksheet(sheet_name, out old_sheet))
                            old_sheet.Delete();
                        IXLWorksheet sheet = workbook.AddWorksheet(sheet_name);
                        List<DataColumn> columns = template_columns.Keys.Where(table.Value.Columns.Contains).Select(column => table.Value.Columns[column]).ToList();
                        for (int column = 0; column < columns.Count; column++)
                        {
                            sheet.Cell(1, column + 1).Value = columns[column].ColumnName;
                            for (int row = 0; row < table.Value.Rows.Count; row++)
                                sheet.Cell(row + 2, column + 1).Value = XLCellValue.FromObject(table.Value.Rows[row][columns[column]] is DBNull ? null : table.Value.Rows[row][columns[column]]);
                        }
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    workbook.SaveAs(path);
                }
            }
        }

        /// <summary>
        /// Sets the given columns of every row whose id columns hold the given ids, compared as
        /// values of the column types. An empty value is NULL, or "" in a text column.
        /// </summary>
        public override void Update_row(string table_name, string[] columns_names, string[] cells_values, List<string> column_id_name, List<string> row_id)
        {
            if (column_id_name.Count != row_id.Count)
                return;

            lock (file_lock)
            {
                string path = Workbook_path(database_initial_catalog);
                string table = Bare_name(table_name);
                using (XLWorkbook workbook = Open(path))
                {
                    IXLWorksheet sheet = workbook.Worksheet(table);
                    Dictionary<string, Type> types = Template_column_types(table);
                    int last_row = sheet.LastRowUsed()?.RowNumber() ?? 1;
                    for (int row = 2; row <= last_row; row++)
                    {
                        bool match = true;
                        for (int i = 0; i < column_id_name.Count && match; i++)
                        {
                            Type type = Type_of(types, column_id_name[i]);
                            match = Equals(To_column_type(sheet.Cell(row, Column_number(sheet, column_id_name[i])).Value, type), Convert_value(row_id[i], type));
                        }
                        if (match)
                        {
                            for (int i = 0; i < columns_names.Length; i++)
                                Set_cell(sheet.Cell(row, Column_number(sheet, columns_names[i])), Type_of(types, columns_names[i]), cells_values[i], true);
                        }
                    }
                    workbook.SaveAs(path);
                }
            }
        }

        // The calls below are SQL Server's own or reach the database only online; the local
        // database does not answer them.
        public override void Update_cell_value(string table_name, string column_name, string cell_value, List<string> column_id_name, List<string> row_id)
        {
            throw Not_supported("Update_cell_value takes an SQL expression");
        }

        public override void Remove(string table_name, string column_id_name, string row_id)
        {
            throw Not_supported("Remove");
        }

        public override string Get_value(string table_name, string column_id_name, string row_id, string column_requested)
        {
            throw Not_supported("Get_value");
        }

        public override string Get_identity(string table_name, string column_id_name)
        {
            throw Not_supported("Get_identity (new tests are inserted online only)");
        }

        public override string[] Get_all_databases_names()
        {
            throw Not_supported("Get_all_databases_names (sys.databases)");
        }

        public override string[] Get_all_tables_names()
        {
            throw Not_supported("Get_all_tables_names (sys.Tables)");
        }

        public override DataTable Get_all_column_names(string table_name)
        {
            throw Not_supported("Get_all_column_names (Information_schema.columns)");
        }

        public override string Get_column_type(string table_name, string column_id_name)
        {
            throw Not_supported("Get_column_type (INFORMATION_SCHEMA.COLUMNS)");
        }

        public override string[] Get_columns_description(string table_name)
        {
            throw Not_supported("Get_columns_description (extended properties)");
        }

        public override string[] Get_all_databases_with_prefix(string prefix)
        {
            throw Not_supported("Get_all_databases_with_prefix (sys.databases)");
        }

        public override void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text")
        {
            throw Not_supported("SQL_Server_create_column");
        }

        public override void Run_query(string query_string)
        {
            throw Not_supported("Run_query (T-SQL)");
        }

        public override DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by)
        {
            throw Not_supported("Get_table_top_values");
        }

        public override int Get_last_column_value(string table_name, string column_name)
        {
            throw Not_supported("Get_last_column_value (test ids come from the remote server)");
        }

        private static NotSupportedException Not_supported(string what)
        {
            return new NotSupportedException("The local database does not answer " + what + ".");
        }

        /// <summary>
        /// A table of a database with the template's column types; empty (no columns) when the
        /// database has no workbook or the workbook no such sheet.
        /// </summary>
        private DataTable Read_table(string database, string table_name)
        {
            string table = Bare_name(table_name);
            DataTable data_table = new DataTable(table);
            lock (file_lock)
            {
                string path = Workbook_path(database);
                if (!File.Exists(path))
                    return data_table;
                using (XLWorkbook workbook = Open(path))
                {
                    IXLWorksheet sheet;
                    if (!workbook.TryGetWorksheet(table, out sheet))
                        return data_table;

                    Dictionary<string, Type> types = Template_column_types(table);
                    int last_column = sheet.Row(1).LastCellUsed()?.Address.ColumnNumber ?? 0;
                    for (int column = 1; column <= last_column; column++)
                    {
                        string column_name = sheet.Cell(1, column).GetString();
                        data_table.Columns.Add(column_name, Type_of(types, column_name));
                    }

                    int last_row = sheet.LastRowUsed()?.RowNumber() ?? 1;
                    for (int row = 2; row <= last_row; row++)
                    {
                        if (sheet.Row(row).IsEmpty())
                            continue;
                        DataRow data_row = data_table.NewRow();
                        for (int column = 1; column <= last_column; column++)
                            data_row[column - 1] = To_column_type(sheet.Cell(row, column).Value, data_table.Columns[column - 1].DataType);
                        data_table.Rows.Add(data_row);
                    }
                }
            }
            return data_table;
        }

        /// <summary>
        /// The template's columns of a table, in order, with their types. A table the template does
        /// not hold throws, as SQL Server does for an unknown table.
        /// </summary>
        private Dictionary<string, Type> Template_column_types(string table)
        {
            Dictionary<string, Type> types;
            if (!Template_tables(Template_path).TryGetValue(table, out types))
                throw new ArgumentException("Invalid object name '" + table + "' in the local database template.");
            return types;
        }

        /// <summary>
        /// Each table of a template file (its sheets) with its columns, in order, and their types.
        /// </summary>
        public static Dictionary<string, Dictionary<string, Type>> Template_tables(string template_path)
        {
            Dictionary<string, Dictionary<string, Type>> tables = new Dictionary<string, Dictionary<string, Type>>(StringComparer.OrdinalIgnoreCase);
            using (XLWorkbook template = Open(template_path))
            {
                foreach (IXLWorksheet sheet in template.Worksheets)
                {
                    Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                    foreach (IXLCell cell in sheet.Row(1).CellsUsed())
                        types[cell.GetString()] = Type.GetType("System." + sheet.Cell(2, cell.Address.ColumnNumber).GetString()) ?? typeof(string);
                    tables[sheet.Name] = types;
                }
            }
            return tables;
        }

        private static Type Type_of(Dictionary<string, Type> types, string column_name)
        {
            Type type;
            return types.TryGetValue(Bare_name(column_name), out type) ? type : typeof(string);
        }

        // An empty value is NULL, or "" in a text column when empty_is_text.
        private static void Set_cell(IXLCell cell, Type type, string value, bool empty_is_text)
        {
            if (value == null || value == string.Empty)
                cell.Value = (value != null && empty_is_text && type == typeof(string)) ? "" : Blank.Value;
            else
                cell.Value = To_cell_value(Convert_value(value, type));
        }

        private static int Column_number(IXLWorksheet sheet, string column_name)
        {
            string name = Bare_name(column_name);
            IXLCell header = sheet.Row(1).CellsUsed().FirstOrDefault(cell => string.Equals(cell.GetString(), name, StringComparison.OrdinalIgnoreCase));
            if (header == null)
                throw new ArgumentException("Invalid column name '" + name + "' in table '" + sheet.Name + "'.");
            return header.Address.ColumnNumber;
        }

        private static XLWorkbook Open(string path)
        {
            // Read whole, so that no file handle stays open while another reader or writer works.
            return new XLWorkbook(new MemoryStream(File.ReadAllBytes(path)));
        }

        private static string Bare_name(string name)
        {
            return name.Replace("[", "").Replace("]", "").Trim();
        }

        private static object To_column_type(XLCellValue value, Type type)
        {
            switch (value.Type)
            {
                case XLDataType.Blank: return DBNull.Value;
                case XLDataType.Boolean: return Convert_value(value.GetBoolean(), type);
                case XLDataType.Number: return Convert_value(value.GetNumber(), type);
                case XLDataType.DateTime: return Convert_value(value.GetDateTime(), type);
                case XLDataType.TimeSpan: return Convert_value(value.GetTimeSpan(), type);
                default: return Convert_value(value.ToString(CultureInfo.InvariantCulture), type);
            }
        }

        private static object Convert_value(object value, Type type)
        {
            if (type == typeof(TimeSpan))
            {
                if (value is TimeSpan) return value;
                if (value is double) return TimeSpan.FromDays((double)value);
                return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            if (value is TimeSpan)
                value = value.ToString();
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static XLCellValue To_cell_value(object value)
        {
            if (value is bool) return (bool)value;
            if (value is string) return (string)value;
            if (value is TimeSpan) return (TimeSpan)value;
            if (value is DateTime) return (DateTime)value;
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}

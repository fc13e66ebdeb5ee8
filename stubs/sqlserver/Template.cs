// Stand-in for Microsoft SQL Server used in tests: the tables of the project's local database template as CREATE TABLE batches.
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace SqlServerStandIn
{
    public static class Template
    {
        /// <summary>
        /// The template (src/Local DB Tamplate.xlsx, laid out as src/AccessOleDbAPI.cs describes) has one
        /// sheet per table: row 1 the column names, row 2 the .NET type SqlClient hands out for each
        /// column, row 3 IDENTITY under a column the server numbers itself.
        /// </summary>
        public static IEnumerable<string> Tables(string file)
        {
            using var book = new XLWorkbook(file);
            return book.Worksheets.Select(sheet => $"CREATE TABLE [{sheet.Name}] (" + string.Join(", ", sheet.Row(1).CellsUsed().Select(cell =>
                    $"[{cell.GetString()}] {SqlType(sheet.Cell(2, cell.Address.ColumnNumber).GetString())}" +
                    (sheet.Cell(3, cell.Address.ColumnNumber).GetString() == "IDENTITY" ? " IDENTITY(1,1)" : ""))) + ")").ToList();
        }

        static string SqlType(string clr) => clr switch
        {
            "Byte" => "tinyint",
            "Int16" => "smallint",
            "Int32" => "int",
            "Int64" => "bigint",
            "Boolean" => "bit",
            "Double" => "float",
            "Decimal" => "decimal(18,4)",
            "DateTime" => "datetime",
            "TimeSpan" => "time",
            _ => "nvarchar(max)"
        };
    }
}

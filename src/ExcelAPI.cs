using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ClosedXML.Excel;

namespace Server
{
    /// <summary>
    /// Writes and reads Excel workbooks (.xlsx, through ClosedXML). Sheets are addressed by their
    /// position, 1 for the first sheet, as the index that Create_excel_application and
    /// Create_new_sheet return.
    /// </summary>
    public class ExcelAPI
    {
        private XLWorkbook Workbook;

        /// <summary>
        /// Starts a new workbook with one sheet and returns that sheet's index.
        /// </summary>
        public int Create_excel_application(string first_sheet_name)
        {
            Workbook = new XLWorkbook();
            return Create_new_sheet(first_sheet_name);
        }

        public int Create_new_sheet(string sheet_name)
        {
            return Workbook.Worksheets.Add(sheet_name).Position;
        }

        /// <summary>
        /// Appends the row under the last used row of the sheet. is_text gives the cells the Text
        /// number format.
        /// </summary>
        public void Add_row(int sheet_index, List<string> row, bool is_text)
        {
            IXLWorksheet sheet = Workbook.Worksheet(sheet_index);
            int row_number = (sheet.LastRowUsed()?.RowNumber() ?? 0) + 1;
            for (int column = 0; column < row.Count; column++)
            {
                IXLCell cell = sheet.Cell(row_number, column + 1);
                if (is_text)
                    cell.Style.NumberFormat.Format = "@";
                cell.Value = row[column];
            }
        }

        /// <summary>
        /// Writes the table (column names, then its rows) into the sheet from row first_row + 1 on
        /// as an Excel table named sheet_name (an Excel table name has no spaces). With is_text
        /// every value is written as its text in Text-formatted cells; otherwise values keep their
        /// type.
        /// </summary>
        public void Add_table(DataTable data_table, int sheet_index, string sheet_name, bool is_text = false, int first_row = 0)
        {
            IXLWorksheet sheet = Workbook.Worksheet(sheet_index);
            int top_row = first_row + 1;
            for (int column = 0; column < data_table.Columns.Count; column++)
            {
                sheet.Cell(top_row, column + 1).Value = data_table.Columns[column].ColumnName;
                for (int row = 0; row < data_table.Rows.Count; row++)
                {
                    IXLCell cell = sheet.Cell(top_row + row + 1, column + 1);
                    object value = data_table.Rows[row][column];
                    if (is_text)
                        cell.Style.NumberFormat.Format = "@";
                    cell.Value = is_text ? value.ToString() : XLCellValue.FromObject(value == DBNull.Value ? null : value);
                }
            }
            sheet.Range(top_row, 1, top_row + Math.Max(data_table.Rows.Count, 1), data_table.Columns.Count)
                 .CreateTable(sheet_name.Replace(" ", "_"));
        }

        /// <summary>
        /// Saves the workbook as folder_path\file_name.xlsx. An existing file is replaced only
        /// when override_file is set; otherwise an IOException is thrown.
        /// </summary>
        public void Save_excel(string folder_path, string file_name, bool override_file)
        {
            string file_path = Path.Combine(folder_path, file_name + ".xlsx");
            if (!override_file && File.Exists(file_path))
                throw new IOException("The file " + file_path + " already exists.");
            Workbook.SaveAs(file_path);
        }

        /// <summary>
        /// Saves the workbook to file_path (the whole path with its .xlsx name), replacing any file
        /// there, with title as the workbook's document title.
        /// </summary>
        public void Save_excel(string file_path, string title)
        {
            Workbook.Properties.Title = title;
            Workbook.SaveAs(file_path);
        }

        public void Release_excel()
        {
            if (Workbook != null)
                Workbook.Dispose();
            Workbook = null;
        }

        /// <summary>
        /// Reads a sheet of an .xlsx file: its first used row gives the column names, each row
        /// under it one row of text values.
        /// </summary>
        public DataTable Get_sheet_data_to_data_table(string file_path, string sheet_name)
        {
            DataTable data_table = new DataTable(sheet_name);
            using (XLWorkbook workbook = new XLWorkbook(file_path))
            {
                IXLRange range = workbook.Worksheet(sheet_name).RangeUsed();
                if (range == null)
                    return data_table;
                foreach (IXLCell cell in range.FirstRow().Cells())
                    data_table.Columns.Add(cell.GetFormattedString());
                for (int row = 2; row <= range.RowCount(); row++)
                {
                    DataRow data_row = data_table.NewRow();
                    for (int column = 1; column <= range.ColumnCount(); column++)
                        data_row[column - 1] = range.Cell(row, column).GetFormattedString();
                    data_table.Rows.Add(data_row);
                }
            }
            return data_table;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;

namespace Server
{
    /// <summary>
    /// Writes and reads Excel workbooks.
    /// </summary>
    public class ExcelAPI
    {
        public int Create_excel_application(string first_sheet_name)
        {
            throw new NotImplementedException("#7");
        }

        public int Create_new_sheet(string sheet_name)
        {
            throw new NotImplementedException("#7");
        }

        public void Add_row(int sheet_index, List<string> row, bool is_text)
        {
            throw new NotImplementedException("#7");
        }

        public void Add_table(DataTable data_table, int sheet_index, string sheet_name, bool is_text = false, int first_row = 0)
        {
            throw new NotImplementedException("#7");
        }

        public void Save_excel(string folder_path, string file_name, bool override_file = false)
        {
            throw new NotImplementedException("#7");
        }

        public void Release_excel()
        {
            throw new NotImplementedException("#7");
        }

        public DataTable Get_sheet_data_to_data_table(string file_path, string sheet_name)
        {
            throw new NotImplementedException("#7");
        }
    }
}

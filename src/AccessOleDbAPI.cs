using System;
using System.Collections.Generic;
using System.Data;

namespace Server
{
    /// <summary>
    /// The local database, used when no remote SQL server answers.
    /// </summary>
    public class AccessOleDbAPI : DatabaseAPI
    {
        public override bool Connect(string timeout = "3")
        {
            throw new NotImplementedException("#5");
        }

        public override void Disconnect()
        {
            throw new NotImplementedException("#5");
        }

        public override void Update_cell_value(string table_name, string column_name, string cell_value, List<string> column_id_name, List<string> row_id)
        {
            throw new NotImplementedException("#5");
        }

        public override void Update_row(string table_name, string[] columns_names, string[] cells_values, List<string> column_id_name, List<string> row_id)
        {
            throw new NotImplementedException("#5");
        }

        public override void Remove(string table_name, string column_id_name, string row_id)
        {
            throw new NotImplementedException("#5");
        }

        public override void Add_row(string table_name, string[] columns, string[] values, bool convert_empty_to_null = true)
        {
            throw new NotImplementedException("#5");
        }

        public override string Get_value(string table_name, string column_id_name, string row_id, string column_requested)
        {
            throw new NotImplementedException("#5");
        }

        public override string Get_identity(string table_name, string column_id_name)
        {
            throw new NotImplementedException("#5");
        }

        public override string[] Get_all_databases_names()
        {
            throw new NotImplementedException("#5");
        }

        public override DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            throw new NotImplementedException("#5");
        }

        public override string[] Get_all_tables_names()
        {
            throw new NotImplementedException("#5");
        }

        public override DataTable Get_all_column_names(string table_name)
        {
            throw new NotImplementedException("#5");
        }

        public override string Get_column_type(string table_name, string column_id_name)
        {
            throw new NotImplementedException("#5");
        }

        public override string[] Get_columns_description(string table_name)
        {
            throw new NotImplementedException("#5");
        }

        public override string[] Get_all_databases_with_prefix(string prefix)
        {
            throw new NotImplementedException("#5");
        }

        public override void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text")
        {
            throw new NotImplementedException("#5");
        }

        public override void Run_query(string query_string)
        {
            throw new NotImplementedException("#5");
        }

        public override DataTable Send_query(string query_string)
        {
            throw new NotImplementedException("#5");
        }

        public override DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by)
        {
            throw new NotImplementedException("#5");
        }

        public override int Get_last_column_value(string table_name, string column_name)
        {
            throw new NotImplementedException("#5");
        }

        public override DateTime Get_last_updated_date_time(string table_name)
        {
            throw new NotImplementedException("#5");
        }
    }
}

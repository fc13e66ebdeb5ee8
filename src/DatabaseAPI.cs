using System;
using System.Collections.Generic;
using System.Data;

namespace Server
{
    /// <summary>
    /// A database the tables are read from: the remote SQL server (SqlAPI) or the local database
    /// (AccessOleDbAPI).
    /// </summary>
    public abstract class DatabaseAPI
    {
        /// <summary>
        /// The largest translation index found per request type, filled by
        /// CS_Database_api_Sql_server_get_last_max_index.
        /// </summary>
        public static Dictionary<string, int> languages_translation_max_indexes = new Dictionary<string, int>();

        protected string database_path;
        protected string database_username;
        protected string database_password;
        protected string database_initial;

        public string Database_path { get { return database_path; } set { database_path = value; } }
        public string Database_username { get { return database_username; } set { database_username = value; } }
        public string Database_password { get { return database_password; } set { database_password = value; } }
        public string Database_initial_catalog { get { return database_initial; } set { database_initial = value; } }

        public abstract bool Connect(string timeout = "3");
        public abstract void Disconnect();
        public abstract void Update_cell_value(string table_name, string column_name, string cell_value, List<string> column_id_name, List<string> row_id);
        public abstract void Update_row(string table_name, string[] columns_names, string[] cells_values, List<string> column_id_name, List<string> row_id);
        public abstract void Remove(string table_name, string column_id_name, string row_id);
        public abstract void Add_row(string table_name, string[] columns, string[] values, bool convert_empty_to_null = true);
        public abstract string Get_value(string table_name, string column_id_name, string row_id, string column_requested);
        public abstract string Get_identity(string table_name, string column_id_name);
        public abstract string[] Get_all_databases_names();
        public abstract DataTable Get_table(string table_name, List<string> sort_by_columns_name = null);
        public abstract string[] Get_all_tables_names();
        public abstract DataTable Get_all_column_names(string table_name);
        public abstract string Get_column_type(string table_name, string column_id_name);
        public abstract string[] Get_columns_description(string table_name);
        public abstract string[] Get_all_databases_with_prefix(string prefix);
        public abstract void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text");
        public abstract void Run_query(string query_string);
        public abstract DataTable Send_query(string query_string);
        public abstract DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by);
        public abstract int Get_last_column_value(string table_name, string column_name);
        public abstract DateTime Get_last_updated_date_time(string table_name);

        public void CS_Database_api_Sql_server_get_last_max_index(GlobalVariables.TranslationRequestType request_type, string application_id)
        {
            throw new NotImplementedException("#9");
        }

        public void CS_Database_api_Sql_server_insert_new_language_translation_key(GlobalVariables.TranslationRequestType request_type, string application_id, int first_index)
        {
            throw new NotImplementedException("#9");
        }

        public void CS_Database_api_Sql_server_get_all_traslation()
        {
            throw new NotImplementedException("#9");
        }
    }
}

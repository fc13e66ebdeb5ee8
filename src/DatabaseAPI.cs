using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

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
        protected string database_initial_catalog;

        public string Database_path { get { return database_path; } set { database_path = value; } }
        public string Database_username { get { return database_username; } set { database_username = value; } }
        public string Database_password { get { return database_password; } set { database_password = value; } }
        public string Database_initial_catalog { get { return database_initial_catalog; } set { database_initial_catalog = value; } }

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

        /// <summary>
        /// Stores the largest Index of the remote Translations table (0 while it is empty) under
        /// "TranslationRequestType." + request_type; the Index column numbers the keys of all
        /// languages.
        /// </summary>
        public void CS_Database_api_Sql_server_get_last_max_index(GlobalVariables.TranslationRequestType request_type, string application_id)
        {
            languages_translation_max_indexes["TranslationRequestType." + request_type] =
                (int)Sql_server_command("SELECT ISNULL(MAX([Index]), 0) FROM [SW_ROBOTOOLS].[dbo].[Translations]", command => command.ExecuteScalar());
        }

        /// <summary>
        /// Inserts each queued new key (GlobalVariables.New_translation_keys) that the table does
        /// not hold yet (same English text and controller name) with the next index from
        /// first_index on and no translations, and takes it off the queue.
        /// </summary>
        public void CS_Database_api_Sql_server_insert_new_language_translation_key(GlobalVariables.TranslationRequestType request_type, string application_id, int first_index)
        {
            foreach (GlobalVariables.TranslationRowType key in GlobalVariables.New_translation_keys.ToList())
            {
                int inserted = (int)Sql_server_command(
                    "IF NOT EXISTS (SELECT * FROM [SW_ROBOTOOLS].[dbo].[Translations] WHERE [English] = @English AND ISNULL([Controller Name], '') = ISNULL(@Controller_name, '')) " +
                    "INSERT INTO [SW_ROBOTOOLS].[dbo].[Translations] ([Index], [Controller Name], [English], [Max Width], [Font Weight], [Font Family], [Font Style], [Font Stretch], [Font Size]) " +
                    "VALUES (@Index, @Controller_name, @English, @Max_width, @Font_weight, @Font_family, @Font_style, @Font_stretch, @Font_size)",
                    command =>
                    {
                        command.Parameters.AddWithValue("@Index", first_index);
                        command.Parameters.AddWithValue("@Controller_name", (object)key.Controller_name ?? DBNull.Value);
                        command.Parameters.AddWithValue("@English", key.Source_string);
                        // Infinity and NaN widths are stored as NULL
                        command.Parameters.AddWithValue("@Max_width", double.IsInfinity(key.Max_witdh) || double.IsNaN(key.Max_witdh) ? DBNull.Value : (object)key.Max_witdh);
                        command.Parameters.AddWithValue("@Font_weight", (object)key.Font_weight ?? DBNull.Value);
                        command.Parameters.AddWithValue("@Font_family", (object)key.Font_family ?? DBNull.Value);
                        command.Parameters.AddWithValue("@Font_style", (object)key.Font_style ?? DBNull.Value);
                        command.Parameters.AddWithValue("@Font_stretch", (object)key.Font_stretch ?? DBNull.Value);
                        command.Parameters.AddWithValue("@Font_size", key.Font_size);
                        return command.ExecuteNonQuery();
                    });
                if (inserted > 0)
                    key.Index = first_index++;
                GlobalVariables.New_translation_keys.Remove(key);
            }
        }

        /// <summary>
        /// Loads the whole Translations table again into the dictionary of the selected language,
        /// new keys included, and stores its largest index again.
        /// </summary>
        public void CS_Database_api_Sql_server_get_all_traslation()
        {
            Manager.Get_selected_language(GlobalVariables.Selected_language);
            CS_Database_api_Sql_server_get_last_max_index(GlobalVariables.TranslationRequestType.All_languges, GlobalVariables.Application_id.ToString());
        }

        /// <summary>
        /// How SqlAPI connects to the SQL server this API points at.
        /// </summary>
        protected string Sql_connection_string(string timeout)
        {
            return "Initial Catalog= " + database_initial_catalog + ";Password=" + database_password + ";User ID=" + database_username + ";Data Source=" + database_path + ";Connection Timeout = " + timeout + ";";
        }

        // Runs a command on the SQL server this API points at, connected as SqlAPI connects.
        private object Sql_server_command(string query, Func<SqlCommand, object> run)
        {
            using (SqlConnection connection = new SqlConnection(Sql_connection_string("3")))
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                connection.Open();
                return run(command);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace Server
{
    public static partial class Manager
    {
        // Local database templates. The template (GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME) is the
        // schema of the local database, laid out as AccessOleDbAPI describes: one sheet per table,
        // row 1 the column names, row 2 their types. It is kept in the edition's local database
        // folder, where the background Download_files_tamlates state downloads it from
        // Server_WEB_Templates_path; the program's own copy is src/Local DB Tamplate.xlsx, copied to
        // the output folder.
        private static string Local_db_template_file_full_path;
        // Table name without brackets ("Software Versions") -> its columns and their types, from the template.
        private static Dictionary<string, Dictionary<string, Type>> Local_db_schema_list;

        /// <summary>
        /// The folder of the templates, which is the local database folder of the edition (no
        /// trailing "\"). It also completes Local_db_template_file_full_path for that folder.
        /// </summary>
        private static string Complete_templates_db_folder_path()
        {
            Local_db_template_file_full_path = AccessOleDbAPI.File_path(Local_sql_server_path.Dns_path, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME);
            return Local_sql_server_path.Dns_path;
        }

        private static bool Local_db_template_file_exists(string folder_path)
        {
            return File.Exists(AccessOleDbAPI.File_path(folder_path, GlobalVariables.LOCAL_DB_TAMPLATE_FILE_NAME));
        }

        /// <summary>
        /// Each table of the template file with its columns (AccessOleDbAPI.Template_tables).
        /// </summary>
        private static Dictionary<string, Dictionary<string, Type>> Get_database_column_names_from_xlsx(string file_path)
        {
            return AccessOleDbAPI.Template_tables(file_path);
        }
    }
}

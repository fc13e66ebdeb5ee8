using System;
using System.Collections.Generic;

namespace Server
{
    public static partial class Manager
    {
        // Local database templates
        private static string Local_db_template_file_full_path;
        private static Dictionary<string, List<string>> Local_db_schema_list;

        private static string Complete_tamplates_db_folder_path()
        {
            throw new NotImplementedException("#5");
        }

        private static bool Local_db_tamplates_is_exit(string folder_path)
        {
            throw new NotImplementedException("#5");
        }

        private static Dictionary<string, List<string>> Get_database_column_names_from_xlsx(string file_path)
        {
            throw new NotImplementedException("#5");
        }
    }
}

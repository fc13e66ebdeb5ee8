using System;
using System.Diagnostics;

namespace Server
{
    public static partial class Manager
    {
        // Remote files
        private static string Local_files_stm_folder_path;
        private static string Remote_files_stm_folder_path;
        private static string Server_WEB_Templates_path;
        private static Stopwatch Remote_files_stm_folder_download_time_use;
        private static TimeSpan Remote_files_stm_folder_download_time;
        private static Stopwatch Remote_files_tamplates_folder_download_time_use;
        private static TimeSpan Remote_files_tamplates_folder_download_time;

        private static void DownloadDirectory(string remote_folder_path, string local_folder_path)
        {
            throw new NotImplementedException("#8");
        }

        private static bool STM_files_is_exit(string folder_path)
        {
            throw new NotImplementedException("#8");
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Server.API;

namespace Server
{
    public static partial class Manager
    {
        // Remote files
        // The STM programmer and the local database templates are folders of the same names under
        // the connected line's Files folder on the server.
        private static string Local_files_stm_folder_path = @"C:\RenbeLio\STM Software Programmer";
        private static string Remote_files_stm_folder_path { get { return Http_server_folder_path + "STM Software Programmer/"; } }
        private static string Server_WEB_Templates_path { get { return Http_server_folder_path + "Local DB/"; } }
        private static Stopwatch Remote_files_stm_folder_download_time_use;
        private static TimeSpan Remote_files_stm_folder_download_time;
        private static Stopwatch Remote_files_templates_folder_download_time_use;
        private static TimeSpan Remote_files_templates_folder_download_time;
        // Byte total of a whole STM programmer folder, the one Check_for_local_files expects
        private const long STM_FILES_TOTAL_SIZE = 7352572;

        /// <summary>
        /// Downloads over HTTP one file (remote_folder_path names it, local_folder_path is the
        /// local file) or a whole folder (remote_folder_path ends with '/'): every file of the same
        /// folder on the connected FTP line goes under local_folder_path by its path there.
        /// </summary>
        private static void DownloadDirectory(string remote_folder_path, string local_folder_path)
        {
            if (!remote_folder_path.EndsWith("/"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(local_folder_path)));
                File_download_http(remote_folder_path, local_folder_path).GetAwaiter().GetResult();
                return;
            }

            FtpAPI ftp_api = new FtpAPI("<FTP_USER>", "<FTP_PASSWORD>");
            string ftp_folder_path = Ftp_server_folder_path + remote_folder_path.Substring(Http_server_folder_path.Length);
            foreach (GlobalVariables.FtpFileInfoType ftp_file_info in ftp_api.Get_all_files(ftp_folder_path))
            {
                DownloadDirectory(remote_folder_path + ftp_file_info.Path, Path.Combine(local_folder_path, ftp_file_info.Path));
            }
        }

        /// <summary>
        /// True when folder_path holds the whole STM programmer: its files, summed with those of
        /// its subfolders, come to STM_FILES_TOTAL_SIZE.
        /// </summary>
        private static bool Stm_folder_is_complete(string folder_path)
        {
            return Directory.Exists(folder_path + "\\") &&
                   Directory.GetFiles(folder_path + "\\", "*", SearchOption.AllDirectories).Sum(t => new FileInfo(t).Length) == STM_FILES_TOTAL_SIZE;
        }
    }
}

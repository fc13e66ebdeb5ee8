using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FluentFTP;

namespace Server.API
{
    /// <summary>
    /// Lists and reads files on the remote FTP file server. Every path is a full address such as
    /// ftp://server:2120/Files/Test Images/; each call opens its own connection (FluentFTP).
    /// </summary>
    public class FtpAPI
    {
        private readonly NetworkCredential credential;

        public FtpAPI(string user_name, string password)
        {
            credential = new NetworkCredential(user_name, password);
        }

        /// <summary>
        /// The files directly in folder_path (no folders), by name, in the server's order, with
        /// their last write time in local time and size. A server that fails throws.
        /// </summary>
        public List<GlobalVariables.FtpFileInfoType> Get_info_files(string folder_path)
        {
            Uri url = new Uri(folder_path);
            using (FtpClient client = Connect(url))
            {
                return client.GetListing(Path_of(url)).Where(item => item.Type == FtpObjectType.File)
                             .Select(item => new GlobalVariables.FtpFileInfoType(item.Name, item.Modified, item.Size)).ToList();
            }
        }

        /// <summary>
        /// Every file under folder_path, subfolders included, by its path from folder_path
        /// ("sub/name"). A failure ends the listing with what was found so far (an absent folder
        /// gives none); Catch_exception drops it without a log.
        /// </summary>
        public List<GlobalVariables.FtpFileInfoType> Get_all_files(string folder_path)
        {
            List<GlobalVariables.FtpFileInfoType> files = new List<GlobalVariables.FtpFileInfoType>();
            try
            {
                Uri url = new Uri(folder_path);
                string folder = Path_of(url).TrimEnd('/') + "/";
                using (FtpClient client = Connect(url))
                {
                    foreach (FtpListItem item in client.GetListing(folder, FtpListOption.Recursive))
                    {
                        if (item.Type == FtpObjectType.File && item.FullName.StartsWith(folder))
                            files.Add(new GlobalVariables.FtpFileInfoType(item.FullName.Substring(folder.Length), item.Modified, item.Size));
                    }
                }
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e);
            }
            return files;
        }

        /// <summary>
        /// The size of the file at remote_path, 0 when the server does not have it.
        /// </summary>
        public int File_size(string remote_path)
        {
            Uri url = new Uri(remote_path);
            using (FtpClient client = Connect(url))
            {
                return (int)client.GetFileSize(Path_of(url), 0);
            }
        }

        /// <summary>
        /// Writes the file at remote_path into local_path. Without override_file a local copy of
        /// file_size bytes (the size File_size gave) is kept. The local file is created first, so a
        /// file the server does not have leaves it empty.
        /// </summary>
        public void File_download(string remote_path, string local_path, bool override_file, int file_size)
        {
            if (!override_file && File.Exists(local_path) && new FileInfo(local_path).Length == file_size)
                return;

            Uri url = new Uri(remote_path);
            using (FtpClient client = Connect(url))
            using (FileStream local_file = File.Create(local_path))
            {
                if (client.FileExists(Path_of(url)))
                    client.DownloadStream(local_file, Path_of(url));
            }
        }

        private FtpClient Connect(Uri url)
        {
            FtpClient client = new FtpClient(url.Host, credential, url.Port);
            client.Config.TimeConversion = FtpDate.LocalTime;
            client.Connect();
            return client;
        }

        private static string Path_of(Uri url)
        {
            return Uri.UnescapeDataString(url.AbsolutePath);
        }
    }
}

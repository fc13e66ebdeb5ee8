using System;
using System.Collections.Generic;

namespace Server.API
{
    /// <summary>
    /// Lists and reads files on the remote FTP file server.
    /// </summary>
    public class FtpAPI
    {
        public FtpAPI(string user_name, string password)
        {
            throw new NotImplementedException("#8");
        }

        public List<GlobalVariables.FtpFileInfoType> Get_info_files(string folder_path)
        {
            throw new NotImplementedException("#8");
        }

        public List<GlobalVariables.FtpFileInfoType> Get_all_files(string folder_path)
        {
            throw new NotImplementedException("#8");
        }

        public int File_size(string remote_path)
        {
            throw new NotImplementedException("#8");
        }

        public void File_download(string remote_path, string local_path, bool override_file, int file_size)
        {
            throw new NotImplementedException("#8");
        }
    }
}

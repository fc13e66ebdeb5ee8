using System;
using System.Threading.Tasks;

namespace Server.API
{
    /// <summary>
    /// Reads files from the remote HTTP file server.
    /// </summary>
    public static class HttpAPI
    {
        public static Task File_download(string remote_path, string local_path, string user_name, string password)
        {
            throw new NotImplementedException("#8");
        }

        public static Task<int> File_size(string remote_path)
        {
            throw new NotImplementedException("#8");
        }
    }
}

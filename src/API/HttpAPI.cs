using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Server.API
{
    /// <summary>
    /// Reads files from the remote HTTP file server.
    /// </summary>
    public static class HttpAPI
    {
        /// <summary>
        /// Writes the file at remote_path into local_path. The local file is created first, so a
        /// file the server does not have, or a server that does not answer, leaves it empty: the
        /// callers read a zero length as "not found on the server".
        /// </summary>
        public static async Task File_download(string remote_path, string local_path, string user_name, string password)
        {
            using (FileStream local_file = File.Create(local_path))
            using (HttpClient client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential(user_name, password) }))
            {
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(remote_path, HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (response.IsSuccessStatusCode)
                            await response.Content.CopyToAsync(local_file);
                    }
                }
                catch (HttpRequestException e)
                {
                    Manager.Catch_exception(e, error_description: remote_path);
                }
            }
        }

        /// <summary>
        /// The size the server reports for remote_path, 0 when it does not have the file.
        /// </summary>
        public static async Task<int> File_size(string remote_path)
        {
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, remote_path)))
            {
                return response.IsSuccessStatusCode ? (int)(response.Content.Headers.ContentLength ?? 0) : 0;
            }
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Server
{
    /// <summary>
    /// The link to a robot through the remote-access server.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        public HttpClientDevice(AutoResetEvent incoming_byte_auto_reset_event)
        {
            throw new NotImplementedException("#11");
        }

        public override bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            throw new NotImplementedException("#11");
        }

        public override bool Close([CallerMemberName] string caller_name = null)
        {
            throw new NotImplementedException("#11");
        }

        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            throw new NotImplementedException("#11");
        }

        public override bool Is_open()
        {
            throw new NotImplementedException("#11");
        }

        public int Get_Session_id()
        {
            throw new NotImplementedException("#11");
        }

        public int Get_http_server_type()
        {
            throw new NotImplementedException("#11");
        }

        public void Set_client_setting(int http_server_type, int robot_get_configuration_wait_time, int pull_data_interval)
        {
            throw new NotImplementedException("#11");
        }
    }
}

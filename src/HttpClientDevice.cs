using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// The link to a robot through the remote-access server. Open starts a session there for a
    /// robot serial and a station, Write posts each packet into the session, and the incoming timer
    /// pulls what the robot sent every pull interval and puts it into Incomming_buffer as ComPort
    /// does. RobotAPI makes a new device at every connection change, so the session and the client
    /// settings are static: every device is in the one session, and the pulled bytes go to the
    /// device that was made or wrote last, the one its robot API reads.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        private const string SERVER_URL = "http://Robotoolsramain.synodor.example/remote_access/sessions";
        private const int ROBOT_GET_CONFIGURATION_WAIT_TIME = 1000;
        private const int PULL_DATA_INTERVAL = 50;
        private const int HTTP_TIMEOUT = 5000;

        private static readonly HttpClient Http_client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(HTTP_TIMEOUT) };
        private static readonly object Session_lock = new object();
        private static readonly Timer Incoming_timer = new Timer(Pull_incoming_data);
        private static HttpClientDevice Receiver;
        private static string Robot_serial_number = string.Empty;
        private static string Station_name = string.Empty;
        private static int Session_id;
        private static bool New_session;
        private static bool Session_open;
        private static int Http_server_type;
        private static int Configuration_wait_time = ROBOT_GET_CONFIGURATION_WAIT_TIME;
        private static int Pull_data_interval = PULL_DATA_INTERVAL;

        public HttpClientDevice(AutoResetEvent incoming_byte_auto_reset_event)
        {
            // Goes on from the index the last device reached, where the reader of its robot API
            // stands, so that no answer is skipped when RobotAPI swaps the device
            Receive_buffer_cyclic_index = Receiver == null ? 0 : Receiver.Receive_buffer_cyclic_index;
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;
            Communication_port = Http_client;
            Robot_get_configuration_wait_time = Configuration_wait_time;
            Receiver = this;
        }

        private static string Session_url
        {
            get { return SERVER_URL + "/" + Session_id; }
        }

        /// <summary>
        /// The robot and station of the next session, and the session to reuse unless new_session;
        /// an open session ends first.
        /// </summary>
        public override bool Update_port_parameters(string robot_serial_number, string station_name, int session_id, bool new_session)
        {
            Close("Update_port_parameters");
            Robot_serial_number = robot_serial_number ?? string.Empty;
            Station_name = station_name ?? string.Empty;
            Session_id = session_id;
            New_session = new_session;
            return true;
        }

        /// <summary>
        /// Asks the server for the session; retries only when the server cannot be reached. On a
        /// failure with send_user_message the reason goes to the user.
        /// </summary>
        public override bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            lock (Session_lock)
            {
                if (Session_open) return true;
                if (Robot_serial_number == string.Empty || Station_name == string.Empty) return false;

                string reason = string.Empty;
                for (int retry = 0; retry < max_connection_retry; retry++)
                {
                    try
                    {
                        string request = JsonConvert.SerializeObject(new
                        {
                            robot_serial_number = Robot_serial_number,
                            station_name = Station_name,
                            session_id = Session_id,
                            new_session = New_session
                        });
                        using (HttpResponseMessage response = Http_client.Send(new HttpRequestMessage(HttpMethod.Post, SERVER_URL)
                               { Content = new StringContent(request, Encoding.UTF8, "application/json") }))
                        {
                            string answer = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                            if (!response.IsSuccessStatusCode)
                            {
                                reason = answer;
                                break;
                            }
                            Session_id = JObject.Parse(answer)["session_id"].Value<int>();
                        }
                        New_session = false;
                        Session_open = true;
                        Incoming_timer.Change(Pull_data_interval, Timeout.Infinite);
                        Manager.Add_line_to_log_file("Remote Access", "Session " + Session_id + " open");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        reason = ex.Message;
                        Manager.Catch_exception(ex, "Open");
                    }
                }
                if (send_user_message)
                    Manager.Show_user_message("Remote Access", reason);
                return false;
            }
        }

        public override bool Close([CallerMemberName] string caller_name = null)
        {
            lock (Session_lock)
            {
                if (!Session_open) return true;
                Session_open = false;
                Incoming_timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            try
            {
                Http_client.Send(new HttpRequestMessage(HttpMethod.Delete, Session_url)).Dispose();
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Close");
            }
            Manager.Add_line_to_log_file("Remote Access", "Session " + Session_id + " closed by " + caller_name);
            return true;
        }

        /// <summary>
        /// Posts the packet into the session. As with a serial port, a failed write ends the
        /// session.
        /// </summary>
        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            if (!Is_open()) return false;
            try
            {
                Receiver = this;
                using (HttpResponseMessage response = Http_client.Send(new HttpRequestMessage(HttpMethod.Post, Session_url + "/packets")
                       { Content = new ByteArrayContent(packet_to_send, offset, count) }))
                {
                    if (response.IsSuccessStatusCode) return true;
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Write");
            }
            Close("Write");
            return false;
        }

        /// <summary>
        /// The incoming timer: takes what the robot sent since the last pull into the receiving
        /// device's buffer, then waits the pull interval again while the session is open.
        /// </summary>
        private static void Pull_incoming_data(object state)
        {
            try
            {
                using (HttpResponseMessage response = Http_client.Send(new HttpRequestMessage(HttpMethod.Get, Session_url + "/packets")))
                {
                    HttpClientDevice device = Receiver;
                    if (response.IsSuccessStatusCode && device != null)
                    {
                        foreach (byte data in response.Content.ReadAsByteArrayAsync().Result)
                        {
                            device.Incomming_buffer[device.Receive_buffer_cyclic_index] = data;
                            device.Receive_buffer_cyclic_index = (device.Receive_buffer_cyclic_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                            device.Incoming_byte_auto_reset_event.Set();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Pull_incoming_data");
            }
            lock (Session_lock)
            {
                if (Session_open) Incoming_timer.Change(Pull_data_interval, Timeout.Infinite);
            }
        }

        public override bool Is_open()
        {
            return Session_open;
        }

        public int Get_Session_id()
        {
            return Session_id;
        }

        public int Get_http_server_type()
        {
            return Http_server_type;
        }

        /// <summary>
        /// The client settings; a value of -1 keeps the current one. The configuration wait time
        /// bounds Find_robot's wait, the pull interval is the incoming timer's.
        /// </summary>
        public void Set_client_setting(int http_server_type, int robot_get_configuration_wait_time, int pull_data_interval)
        {
            if (http_server_type != -1)
                Http_server_type = http_server_type;
            if (robot_get_configuration_wait_time != -1)
                Robot_get_configuration_wait_time = Configuration_wait_time = robot_get_configuration_wait_time;
            if (pull_data_interval != -1)
                Pull_data_interval = pull_data_interval;
        }
    }
}

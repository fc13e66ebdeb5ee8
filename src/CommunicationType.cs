using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Server
{
    /// <summary>
    /// A link to a device (serial port or remote-access server). Received bytes go into the
    /// cyclic Incomming_buffer at Receive_buffer_cyclic_index, and each arrival sets
    /// Incoming_byte_auto_reset_event, from which the device API reads them.
    /// </summary>
    public abstract class CommunicationType
    {
        public const int COM_INCOMING_BUFFER_BYTES_NUMBER_MAX = 1024;

        public byte[] Incomming_buffer;
        public int Receive_buffer_cyclic_index;
        public AutoResetEvent Incoming_byte_auto_reset_event;
        /// <summary>
        /// The underlying port object, such as the SerialPort of a ComPort.
        /// </summary>
        public object Communication_port;
        /// <summary>
        /// How long, in milliseconds, Find_robot waits for the robot configuration answer.
        /// </summary>
        public int Robot_get_configuration_wait_time;

        public abstract bool Open(int max_connection_retry = 5, bool send_user_message = false);
        public abstract bool Close([CallerMemberName] string caller_name = null);
        public abstract bool Write(byte[] packet_to_send, int offset, int count);
        public abstract bool Is_open();

        public virtual bool Try_open()
        {
            return !Is_open() && Open();
        }

        public virtual string Get_port_name()
        {
            return string.Empty;
        }

        public virtual List<string> Get_ports_name()
        {
            return new List<string>();
        }

        public virtual List<string> Get_available_port_names()
        {
            return Get_ports_name();
        }

        public virtual void Add_new_locked_comport(string comport_name)
        {
        }

        public virtual void Update_port_name(string port_name)
        {
        }

        public virtual bool Update_port_parameters(string port_name, GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type)
        {
            return false;
        }

        public virtual bool Update_port_parameters(string port_name, int baud_rate)
        {
            return false;
        }

        /// <summary>
        /// Remote access: the robot and station the session is for, and the session to reuse.
        /// </summary>
        public virtual bool Update_port_parameters(string robot_serial_number, string station_name, int session_id, bool new_session)
        {
            return false;
        }

        public virtual bool Is_buffer_empty()
        {
            return true;
        }

        public virtual byte[] Read_all()
        {
            return new byte[0];
        }

        public virtual byte Read_byte()
        {
            return 0;
        }

        public virtual void Discard_in_buffer()
        {
        }

        public virtual int Bytes_to_read()
        {
            return 0;
        }

        public virtual void Dtr_enable(bool status)
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using Server.Events;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;


namespace Server
{
    public class ComPort: CommunicationType
    {
        public enum EventType
        {
            Insertion,
            Removal,
        }

        public System.IO.Ports.SerialPort Serial_port;
        /// <summary>
        /// The port lists are static, so every ComPort instance shares them and each construction
        /// replaces them.
        /// </summary>
        private static List<string> Locked_comports;
        private static List<string> Computer_comports;
        private static List<string> All_ports;
        private static List<string> ports_name;
        const int ROBOT_GET_CONFIGURATION_WAIT_TIME = 120;

        public static Mutex com_port_mutex;

        public List<string> Ports_name
        {
            get { return ports_name;  }
            set { ports_name = value;  }
        }

        private static ManagementEventWatcher arrival;
        private static ManagementEventWatcher removal;
        private static ManagementEventWatcher configuration_changed;
        private static ManagementEventWatcher docking;
        private const System.IO.Ports.Parity PARITY = Parity.None;
        private const byte DATA_BITS = 8;
        private const System.IO.Ports.StopBits STOP_BIT = StopBits.One;
        private const System.IO.Ports.Handshake HAND_SHAKE = Handshake.None;
        private const bool DTR_ENABLE = false;
        private const int WRITE_TIMEOUT = 5000;
        private const int MAX_CONNECTION_RETRY = 5;
        public ComPort(AutoResetEvent incoming_byte_auto_reset_event)
        {
            Receive_buffer_cyclic_index = 0;
            Serial_port = new SerialPort();
            Serial_port.Parity = PARITY;
            Serial_port.DataBits = DATA_BITS;
            Serial_port.StopBits = STOP_BIT;
            Serial_port.Handshake = HAND_SHAKE;
            Serial_port.DtrEnable = DTR_ENABLE;
            Serial_port.WriteTimeout = WRITE_TIMEOUT;
            // This 500 ms value is overwritten again further down, so the port always ends with
            // WRITE_TIMEOUT (5000 ms).
            Serial_port.WriteTimeout = 500;
            // The port scan runs before the DataReceived handler is attached, so the scan's open
            // and close calls happen before this port has any handler.
            Ports_name = Get_available_ports();
            Manager.Publish(new ServerSettingEvent() {Server_com_ports = Ports_name});
            Serial_port.WriteTimeout = WRITE_TIMEOUT;
            // A threshold of 1 raises DataReceived for every byte, so the handler can signal the
            // waiting thread as soon as one byte is in.
            Serial_port.ReceivedBytesThreshold = 1;
            Serial_port.DataReceived += new SerialDataReceivedEventHandler(Incoming_Handler);
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            Communication_port = Serial_port;
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;

            Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_WAIT_TIME;

        }

        /// <summary>
        /// creates a list of available ports availble in the current computer
        /// </summary>
        /// <returns></returns>
        private List<string> Get_available_ports()
        {
            Computer_comports = new List<string>();
            Locked_comports = new List<string>();
            // All_ports keeps the names the driver reports, and is the baseline that the
            // device-change handler compares against.
            All_ports = System.IO.Ports.SerialPort.GetPortNames().ToList();
            // detecting the comports availbe in the computer
            ManagementObjectSearcher searcher =
            new ManagementObjectSearcher("root\\CIMV2",
            "SELECT * FROM Win32_PnPEntity");

                    // port_name gets "COM3" out of a caption such as "USB Serial Device (COM3)": the
                    // substring starts at "COM" and the final ")" is removed.
                    string port_name;
            foreach (ManagementObject queryObj in searcher.Get())
            {
                //Loops through each device connected to the computer
                //Check if the device is a com port
                if (queryObj["Caption"] != null)
                {
                    // Only devices whose caption holds "(COM" count as serial ports, so a port
                    // with no such caption text is never listed.
                    if (queryObj["Caption"].ToString().Contains("(COM"))
                    {

                        //The removes everything but the com port Name
                        port_name = queryObj["Caption"].ToString()
                            .Substring(queryObj["Caption"].ToString().IndexOf("COM"));
                        port_name = port_name.Remove(port_name.Length - 1);
                        Computer_comports.Add(port_name);

                    }
                }
            }
            // WMI can fail on machines without the service, in which case port tracking is skipped
            // but the startup scan still returns its list.
            try
            {
                WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
                WqlEventQuery configurationChangedQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 1");
                WqlEventQuery dockingQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 4");
                arrival = new ManagementEventWatcher(insertQuery);
                removal = new ManagementEventWatcher(removeQuery);
                configuration_changed = new ManagementEventWatcher(configurationChangedQuery);
                docking = new ManagementEventWatcher(dockingQuery);
                arrival.EventArrived += (o, args) => RaisePortsChangedIfNecessary(EventType.Insertion);
                removal.EventArrived += (sender, eventArgs) => RaisePortsChangedIfNecessary(EventType.Removal);
                // Configuration change and docking are handled as removals, but their watchers are
                // never started, so only arrival and removal events arrive.
                configuration_changed.EventArrived += (o, args) => RaisePortsChangedIfNecessary(EventType.Removal);
                docking.EventArrived += (o, args) => RaisePortsChangedIfNecessary(EventType.Removal);

                // Start listening for events
                arrival.Start();
                removal.Start();
            }
            catch (ManagementException ex)
            {
                Manager.Catch_exception(ex, "Get_available_ports");
            }


            // Only ports that can really be opened go into the list, and ports held by another
            // program are recorded as locked.
            return Check_for_available_ports(Computer_comports);

        }

        /// <summary>
        /// check the availables ports to see if there are accesible for software
        /// </summary> method is called in the Get_available_ports
        /// <param name="ports_to_check"></param>
        /// <returns></returns>
        private List<string> Check_for_available_ports(List<string> ports_to_check)
        {
            List<string> result = new List<string>();
            // One SerialPort object is reused for each probe, and only its name changes between
            // ports.
            SerialPort sp = new SerialPort();
            foreach (var port in ports_to_check)
            {
                try
                {                    
                    sp.PortName = port;
                    if (sp.IsOpen) sp.Close();
                    sp.Open();
                    sp.Close();
                    result.Add(port);
                }
                catch (Exception ex)
                {
                    // A port that fails to open is kept as locked so that Get_available_port_names
                    // can test it again later.
                    if (!Locked_comports.Contains(port)) Locked_comports.Add(port);
                    Manager.Catch_exception(ex, "Check_for_available_ports");
                    Manager.Add_data_to_log("check available ports exception", 
                        port + ex.Message, "Check_for_available_ports");
                }
            }
            // The port this object already holds open cannot be probed, so it is added here by
            // name.
            if (Is_open()) result.Add(Serial_port.PortName);
            return result;

        }

        /// <summary>
        /// this event is called when a com port is plugged in or removed
        /// </summary> Method is called in the Get_available_ports
        /// <param name="eventType"></param>
        private static void RaisePortsChangedIfNecessary(EventType eventType)
        {            
            // Comparing the saved snapshot with a fresh driver list in both directions gives the
            // ports that disappeared and the ones that appeared.
            List<string> lost_ports = All_ports.Except(System.IO.Ports.SerialPort.GetPortNames().ToList()).ToList();
            List<string> new_ports = System.IO.Ports.SerialPort.GetPortNames().ToList().Except(All_ports).ToList();
            bool port_change = false;
          
            if (eventType == EventType.Insertion)
            {
                // a port is inserted
                if (new_ports.Count != 0)
                {
                    port_change = true;
                    // Only the first new or lost port is applied, so if two change in one event
                    // the second one is missed.
                    ports_name.Add(new_ports[0]);
                }
            }
            else if (eventType == EventType.Removal)
            {
                // a port is removed and must be deleted from the list
                if (lost_ports.Count != 0)
                {
                    port_change = true;
                    ports_name.Remove(lost_ports[0]);
                }
            }

            if (port_change)
            {
                // port list has changed
                All_ports = System.IO.Ports.SerialPort.GetPortNames().ToList();
                Manager.Publish(new ServerSettingEvent() { Server_com_ports = ports_name });
            }
        }

        /// <summary>
        /// returns the name of the current opened port
        /// </summary>
        /// <returns></returns>
        public override string Get_port_name()
        {
            return Serial_port.PortName;
        }
        /// <summary>
        /// This will return the availble ports name which are detected by software
        /// </summary>
        /// <returns></returns>
        public override List<string> Get_ports_name()
        {
            // make sure theere is no duplicate.
            return Ports_name.Distinct().ToList();
        }

        /// <summary>
        /// Every time we call this method, we the checks port list with comports list in windows computer
        /// therefore if an empty list is passed there, the system checks if there is available
        /// port
        /// </summary>
        /// <returns></returns>
        public override List<string> Get_available_port_names()
        {
            // checks if port is availble then add it to the front end
            // take a look at locked port list and see if they are available
            List<string> available_ports = Check_for_available_ports(Locked_comports);
            if (available_ports.Count > 0)
            {
                //new port has been added
                foreach (string item in available_ports)
                {
                    Locked_comports.Remove(item);
                    Ports_name.Add(item);
                }
            }
            return Ports_name.Distinct().ToList();
        }
        public override void Add_new_locked_comport(string comport_name)
        {
            // This marks the port as locked even if it was never found, and no duplicate entries
            // are stored.
            if (!Locked_comports.Contains(comport_name))
            {
                Locked_comports.Add(comport_name);
            }
            if (Ports_name.Contains(comport_name))
            {
                Ports_name.Remove(comport_name);
                // The front end is only notified when the visible list actually changed.
                Manager.Publish(new ServerSettingEvent() { Server_com_ports = ports_name });
            }
            
        }
        /// <summary>
        /// livehandler is called whenever there is a byte in the bufer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Incoming_Handler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = sender as SerialPort;
                // The loop drains every byte waiting at this moment, because one DataReceived
                // event can stand for several bytes; each pass takes them in one Read call.
                while (sp.IsOpen && sp.BytesToRead > 0)
                {
                    byte[] bytes = new byte[sp.BytesToRead];
                    int count = sp.Read(bytes, 0, bytes.Length);
                    for (int i = 0; i < count; i++)
                    {
                        Incomming_buffer[Receive_buffer_cyclic_index] = bytes[i];
                        // The index wraps to 0 at the buffer size, so older bytes get overwritten if
                        // the reader falls behind by a full buffer.
                        Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                    }
                    Incoming_byte_auto_reset_event.Set();
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Incoming_Handler");
            }
        }




        public override bool Try_open()
        {
            // "None" is treated as the marker for no selected port, and a port that is already
            // open is not opened again.
            if (Serial_port.PortName != "None" && !Is_open())
            {
                return Open(MAX_CONNECTION_RETRY, false);
            }
            else return false;
        }
        /// <summary>
        /// if the current com port is not open, checks if precceding port is valid
        /// if it does, it tries to open the port
        /// </summary>
        /// <returns></returns>
        public override bool Open(int max_connection_retry = MAX_CONNECTION_RETRY, bool send_user_message = false)
        {
            int retry = 0;

            if (Serial_port.IsOpen)
            {
                return true;
            }
            while (retry < max_connection_retry)
            {
                try
                {
                    // If the chosen name is no longer present, the method returns false at once
                    // without using up retries.
                    if (!System.IO.Ports.SerialPort.GetPortNames().Any(port => port == Serial_port.PortName))
                    {
                        return false;
                    }
                    Serial_port.Open();
                    // The method returns after the first open call that does not throw, so retries
                    // only happen on exceptions.
                    return Serial_port.IsOpen;
                }

                catch (Exception ex)
                {
                    retry++;
                    Manager.Catch_exception(ex, "Open");
                }
            }
            return false;
        }


        /// <summary>
        /// closes the current comport
        /// </summary>
        /// <returns></returns>
        public override bool Close([CallerMemberName] string caller_name = null)
        {
            if (!Serial_port.IsOpen) return true;
            int retry = 0;
            while (retry < 4)
            {
                try
                {
                    // If the name is "None", nothing in the loop throws and retry never grows, so
                    // the loop only ends when the port stops being open.
                    if (Serial_port.PortName != "None")
                    {
                        Serial_port.DiscardInBuffer();
                        Serial_port.Close();
                        // True once the port is closed, as the early return above
                        return !Serial_port.IsOpen;
                    }
                }
                catch (Exception ex)
                {
                    retry++;
                    Manager.Catch_exception(ex, "Close");
                }
            }

            return false;
        }


        /// <summary>
        /// Changes the current com port name if a valid port is passed
        /// </summary>
        /// <param name="port_name"></param>
        public override void Update_port_name(string port_name)
        {
            // The port name cannot be changed while the port is open, so an open port is closed,
            // renamed and opened again.
            if (Serial_port.IsOpen)
            {
                Serial_port.Close();
                Serial_port.PortName = port_name;
                Serial_port.Open();
            }
            else
            {
                Serial_port.PortName = port_name;
            }
        }

        /// <summary>
        /// Defualt params for communication port is depending on the robot type and serial baud_rate
        /// </summary>
        /// <param name="port_name"></param>
        /// <param name="device_type"></param>
        /// <param name="robot_type"></param>
        /// <returns></returns>
        public override bool Update_port_parameters(string port_name, GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type)
        {
            switch (device_type)
            {
                // Controllers and dual robots run at 57600 baud. Among single robots, RX uses
                // 57600 and RS, RC and RK use 19200.
                case GlobalVariables.DeviceType.main_controller:
                case GlobalVariables.DeviceType.dual_robot:
                    return Update_port_parameters(port_name, 57600);
                case GlobalVariables.DeviceType.Robot:
                   switch(robot_type)
                    {
                        case GlobalVariables.RobotType.RS_robot:
                        case GlobalVariables.RobotType.RC_robot:
                        case GlobalVariables.RobotType.RK_robot:
                            return Update_port_parameters(port_name, 19200);
                        case GlobalVariables.RobotType.RX_robot:
                            return Update_port_parameters(port_name, 57600);
                        default:
                            return false;
                    }
                // The test devices keep the port's baud rate
                case GlobalVariables.DeviceType.Ate:
                case GlobalVariables.DeviceType.Docking_station:
                case GlobalVariables.DeviceType.Mulitimeter:
                    return Update_port_parameters(port_name, Serial_port.BaudRate);
                default:
                    return false;
            }
        }
        /// <summary>
        /// The port is closed and reopened again
        /// name of the port and baud rate is passsed
        /// </summary>
        /// <param name="port_name"></param>
        /// <param name="baud_rate"></param>
        /// <returns></returns>
        public override bool Update_port_parameters(string port_name, int baud_rate)
        {
            try
            {
                // A changed name or baud rate closes the port and leaves it closed, so the caller
                // must open it again. True means the settings changed, not that the port is open.
                if (port_name != Serial_port.PortName || baud_rate != Serial_port.BaudRate)
                {
                    if (Serial_port.IsOpen)
                    {
                        Serial_port.Close();
                    }
                    Serial_port.PortName = port_name;
                    Serial_port.BaudRate = baud_rate;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
       
        
        /// <summary>
        /// Write a lot of bytes in the current com port
        /// </summary>
        /// <param name="packet_to_send"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            try
            {
                if (Is_open())
                {
                    Serial_port.Write(packet_to_send, offset, count);
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                 Manager.Catch_exception(ex, "Write");
                // After a failed write the port is closed, so later writes return false until the
                // port is opened again. A write that failed because another caller closed the port
                // (InvalidOperationException) leaves it as that caller has it now, maybe open again.
                if (Serial_port.IsOpen && !(ex is InvalidOperationException)) Close();
                return false;
            }
            
        }

        /// <summary>
        /// checks if the com port is valid and open
        /// </summary>
        /// <returns></returns>
        public override bool Is_open()
        {
            if (Serial_port != null)
                return Serial_port.IsOpen;
            return false;

        }

        /// <summary>
        /// check if the in buffer is 0
        /// </summary>
        /// <returns></returns>
        public override bool Is_buffer_empty()
        {
            if (Serial_port.IsOpen)
            {
                return (Serial_port.BytesToRead <= 0);
            }
            return true;
        }
        /// <summary>
        /// reads all the incomming bytes in the buffer
        /// </summary>
        /// <returns></returns>
        public override byte[] Read_all()
        {
            Stopwatch stopWatch = new Stopwatch();
            byte[] incoming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            int time_out = 2000;
            int start_index = 0;
            int bytes_to_read = 0;
            
            stopWatch.Start();
            // The buffer is the full buffer size, so if the incoming bytes add up to more than
            // that, Read throws. The 2000 ms limit stops a stream that never ends from looping
            // forever.
            while (Serial_port.BytesToRead > 0 && stopWatch.ElapsedMilliseconds < time_out)
            {
                bytes_to_read = Serial_port.BytesToRead;
                // Read may give fewer bytes than asked for: the next ones go right after them
                start_index += Serial_port.Read(incoming_buffer, start_index, bytes_to_read);
            }
            stopWatch.Restart();
            stopWatch.Stop();
            // The whole buffer is returned, so the caller cannot tell the bytes that were read
            // from the unused zeros after them.
            return incoming_buffer;
        }

        public override Byte Read_byte()
        {
            // ReadByte returns -1 at end of stream, and Parse throws in that case because -1 is
            // not a valid byte.
            return Byte.Parse(Serial_port.ReadByte().ToString());
        }

        /// <summary>
        /// clears the in buffer
        /// </summary>
        public override void Discard_in_buffer()
        {
            if (Serial_port.IsOpen)
            {
                Serial_port.DiscardInBuffer();
            }
        }
        /// <summary>
        /// clears the out buffer
        /// </summary>
        public void Discard_out_buffer()
        {
            if (Serial_port.IsOpen)
            {
                Serial_port.DiscardOutBuffer();
            }
        }
        /// <summary>
        /// returns the baud rate of the current port
        /// </summary>
        /// <returns></returns>
        public int Baud_rate()
        {
            return Serial_port.BaudRate;
        }
        /// <summary>
        /// retuns if there is any bytes in the in buffer
        /// </summary>
        /// <returns></returns>
        public override int Bytes_to_read()
        {
            return Serial_port.BytesToRead;
        }
        /// <summary>
        /// read a string line from the buffer
        /// </summary>
        /// <returns></returns>
        public string Read_line()
        {
            return Serial_port.ReadLine();
        }
        /// <summary>
        /// set the bit for Request to Sedn (RTS) on the serial port
        /// </summary>
        public void Rts_enable(bool status)
        {
            Serial_port.RtsEnable = status;
        }
        public override void Dtr_enable(bool status)
        {
            Serial_port.DtrEnable = status;
        }
    }
}

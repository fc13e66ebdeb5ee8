/*
 * Talks to a robot over a serial port or an HTTP client: it builds request packets, sends them
 * through a priority queue, and parses the robot's answers on a background thread. The constructor
 * starts two threads. The incoming thread wakes on Incoming_auto_reset_event and reads the
 * communication device's cyclic receive buffer through a small state machine. It passes each
 * complete packet to Analyze_incoming_communication_packet, which checks the frame and hands it on
 * by message type and message name; the parse methods store their values in the Response_info
 * slots and set events that callers wait on. The outgoing thread writes queued packets by
 * priority, each to the device it was queued with. Robot_prepare_packet_to_send frames every
 * request and records its packet ids, so that Wait_for_acknowledge and the eeprom range parser can
 * match answers to requests. Device classes supply the message names and parameters and override
 * the parse and command hooks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Reflection;

namespace Server
{
    public abstract class RobotAPI : DeviceTypeAPI, Interfaces.IRobotAPI
    {
        public const int SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE = 10;
        public const int BATTERY_RUN_TIME_HISTORY_SIZE = 10;
        /// <summary>
        /// All 32 bits set, kept as a public constant next to the history sizes for users of this
        /// class.
        /// </summary>
        public const uint EMPTY_EEPROM = 0xFFFFFFFF;

        Thread incoming_communication_buffer_handler_thread;
        Thread outgoing_communication_handler_thread;
        /// <summary>
        /// Shared by the producers and the outgoing thread: Robot_packet_send enqueues from any
        /// caller's thread, and Outgoing_communication_handler dequeues and writes.
        /// </summary>
        private GlobalVariables.OutgoingPacketsQueue outgoing_packets_queue;
        /// <summary>
        /// Replaced by Set_Connection_Type and also reassigned by the outgoing thread to the device
        /// of each packet it dequeues, so after a send it holds the device that packet went to.
        /// </summary>
        public CommunicationType Communication_device;
        /// <summary>
        /// Passed to each new ComPort or HttpClientDevice; the incoming thread blocks on it before
        /// it drains the receive buffer.
        /// </summary>
        public AutoResetEvent Incoming_auto_reset_event;
        /// <summary>
        /// Created unsignalled; the queue's own event, not this one, is what the outgoing thread
        /// waits on.
        /// </summary>
        public AutoResetEvent Outgoing_auto_reset_event;
        /// <summary>
        /// Set by Update_robot_configuration only after a configuration answer passes its checks;
        /// Find_robot and Robot_get_type reset it before they send, so an older answer cannot
        /// satisfy their wait.
        /// </summary>
        public AutoResetEvent Find_robot_auto_reset_event;
        /// <summary>
        /// Set by the rom memory test parser only when the answer carries a nonzero CRC.
        /// </summary>
        public AutoResetEvent Get_rom_crc_reset_event;
        /// <summary>
        /// Created signalled; set again after every UART answer whose message name has a case in
        /// the dispatcher.
        /// </summary>
        public AutoResetEvent Api_params_returned;
        /// <summary>
        /// Static, so every instance shares one connection type; Set_Connection_Type writes it and
        /// Find_robot picks its probing branch from it.
        /// </summary>
        private static GlobalVariables.ConnectionType Robot_connection_type;
        /// <summary>
        /// Static and reset to 0 by each constructor.
        /// </summary>
        public static int Bit_test_id = 0;
        public bool Is_smart_test = false;
        /// <summary>
        /// Ids of the most recently prepared packet, overwritten on every call to
        /// Robot_prepare_packet_to_send and zeroed by Init_Robot_settings.
        /// </summary>
        Byte Packet_id_1;
        Byte Packet_id_2;
        // An acknowledge is matched with its own request by the packet ids: those of the last packet
        // each thread prepared, and those acknowledged and not yet taken by a wait
        [ThreadStatic] private static int Awaited_acknowledge_ids;
        /// <summary>
        /// Static, so acknowledges reach waiters of every instance. The set is also the lock and
        /// the Monitor object through which Acknowledge wakes Wait_for_acknowledge. A set keeps one
        /// entry per id pair, so a repeated acknowledge with the same ids counts once.
        /// </summary>
        private static readonly HashSet<int> Acknowledged_packet_ids = new HashSet<int>();
        // The ids of the last request of each message, which its answer carries back
        private readonly int[] Sent_packet_ids = new int[256];
        /// <summary>
        /// Both connection events are created signalled. The incoming parser sets one for each UART
        /// or Bluetooth packet; Wait_for_uart_connection and Wait_for_ble_connection reset theirs
        /// first, so that only a packet after the call counts.
        /// </summary>
        public AutoResetEvent ble_connection_type;
        public AutoResetEvent uart_connection_type;
        /// <summary>
        /// Set by the single-parameter parser and by the range parser once their values are stored.
        /// </summary>
        public AutoResetEvent Eeprom_params_received;
        /// <summary>
        /// Static flag: Wait_for_acknowledge sets it to false when it starts and to true only when
        /// its own acknowledge is taken.
        /// </summary>
        public static bool Acknowledge_recived;
        /// <summary>
        /// The api_parameters slot where the next single eeprom parameter answer is written; the
        /// get methods set it before they send, because that answer is not matched by ids.
        /// </summary>
        public static int Requested_eeprom_param_index;
        public static int Requested_eeprom_param_value;
        /// <summary>
        /// Family type from the last configuration answer that passed its checks;
        /// Init_Robot_settings sets it back to None.
        /// </summary>
        private GlobalVariables.RobotType found_robot;
        /// <summary>
        /// When not empty, a debug line whose full text does not start with this prefix is blanked
        /// from the raw output, though it is still written to the text file in unfiltered form.
        /// </summary>
        public string Debug_Raw_data_filter;
        /// <summary>
        /// One show flag per value position of a debug data packet; positions with no flag yet are
        /// added as true when a longer packet arrives.
        /// </summary>
        public List<bool> Debug_Raw_data_index_filter;
        /// <summary>
        /// Static rolling counter 0..14, packed into bits 3 and above of the remote control safety
        /// byte and advanced after each remote control packet.
        /// </summary>
        public static byte Remote_control_safety_counter;
        /// <summary>
        /// Requested_string_id selects the api_parameters slot for the next string answer;
        /// Received_string_id is set from byte 5 of that answer, so a caller can see which request
        /// was answered.
        /// </summary>
        public int Requested_string_id;
        public int Received_string_id = -1;
        /// <summary>
        /// Counts packets that fail the preamble, length or checksum check.
        /// </summary>
        int invalid_packet_count = 0;
        /// <summary>
        /// The base class returns null for these tables; a device class that uses them must
        /// override.
        /// </summary>
        public virtual string[] Language_name { get { return null; } }
        public virtual string[] Lawn_options_table_columns { get { return null; } }
        public virtual string[] Operation_events_log_table_columns { get { return null; } }
        public virtual string[] Battery_run_time_log_table_columns { get { return null; } }
        /// <summary>
        /// Convert_area_robot_to_pc indexes these arrays, so a device class that calls it must
        /// return at least one name.
        /// </summary>
        public virtual string[] Zone_area_name_in_meters { get { return null; } }
        public virtual string[] Zone_area_name_in_feet { get { return null; } }

        /// <summary>
        /// Indexed by message id: the constructor adds one slot per id, and the parse methods write
        /// into each slot's api_parameters. A list of api_parameters that is too short makes a
        /// parse throw, which the packet analyzer catches.
        /// </summary>
        public List<GlobalVariables.ResponseInfoType> Response_info;
        private string debug_raw_data;
        /// <summary>
        /// Replaced on every debug packet; it is null for text debug packets and when no table row
        /// matches.
        /// </summary>
        public GlobalVariables.DebugInfoType Debug_info;
        public List<GlobalVariables.DebugGraphParameterType> Debug_graph_parameters;
        public bool Add_timestamp;
        public bool Debug_selection_enable;
        public bool Debug_graph_enable;

        /// <summary>
        /// Robot_prepare_packet_to_send sends the member's value as the only parameter byte of a
        /// Factory_default request; for example, Factory_default_erase goes as 3.
        /// </summary>
        public enum FactoryDefaultType
        {
            None = 0,
            Factory_default_software,
            Factory_default_hardware,
            Factory_default_erase,
            Factory_default_release,
            Factory_default_out_of_the_box,
            Software_upgrade,
        }

        public enum Markers
        {
            MARKER_ID_DS_ZONE_MAIN = 0,
            MARKER_ID_DS_ZONE_A,
            MARKER_ID_DS_ZONE_B,
            MARKER_ID_MISC_1,
            MARKER_ID_MISC_2,
            MARKER_ID_MISC_3,
            MARKER_ID_MISC_4,
            MARKER_ID_MISC_5,
            MARKER_ID_MISC_6,
            MARKER_ID_MISC_7,
            MARKER_ID_MISC_8,
            MARKER_ID_MISC_9,
            MARKER_ID_MISC_10

        }

        /// <summary>
        /// Offsets from byte 4 of a configuration answer: the family type is byte 4, the
        /// configuration id byte 5, and the two-byte release id starts at byte 6.
        /// </summary>
        private enum RobotConfigurationParameters
        {
            family_type = 0,
            software_configuration_id,
            software_version_release_id,
            mainboard_version,
            Configuration
        }
        /// <summary>
        /// The order matters: settings are reset and the events, response slots and queue are
        /// created before the threads start, because both threads use them at once. The incoming
        /// thread does nothing until Set_Connection_Type assigns Communication_device.
        /// </summary>
        public RobotAPI(GlobalVariables.ConnectionType connection_type,
                            GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type, string com_port = null)
            : base(connection_type, device_type, robot_type)
        {
            Init_Robot_settings();
            Robot_connection_type = GlobalVariables.ConnectionType.No_connection;

            uart_connection_type = new AutoResetEvent(true);
            ble_connection_type = new AutoResetEvent(true);
            Eeprom_params_received = new AutoResetEvent(true);
            Incoming_auto_reset_event = new AutoResetEvent(false);
            Find_robot_auto_reset_event = new AutoResetEvent(false);
            Get_rom_crc_reset_event = new AutoResetEvent(false);
            Outgoing_auto_reset_event = new AutoResetEvent(false);
            Api_params_returned = new AutoResetEvent(true);
            // Ids up to the largest member all get a slot, so members 0, 3 and 7 give eight
            // entries, and the slots for ids 1, 2 and 4 to 6 stay unused.
            Response_info = new List<GlobalVariables.ResponseInfoType>();
            // One response slot for each message id of the device class, indexed by the id
            for (int message_id = 0; message_id <= Enum.GetValues(Device_enum("ApiMessageId")).Cast<int>().Max(); message_id++)
                Response_info.Add(new GlobalVariables.ResponseInfoType() { api_message_id = message_id });
            outgoing_packets_queue = new GlobalVariables.OutgoingPacketsQueue();
            Bit_test_id = 0;

            if (incoming_communication_buffer_handler_thread != null) incoming_communication_buffer_handler_thread.Abort();
            // Background threads end with the process instead of keeping it alive; each runs an
            // endless loop.
            incoming_communication_buffer_handler_thread = new Thread(this.Incoming_communication_handler) { IsBackground = true, Name = "Robot Api Incomming thread" };
            incoming_communication_buffer_handler_thread.Start();

            if (outgoing_communication_handler_thread != null) outgoing_communication_handler_thread.Abort();
            outgoing_communication_handler_thread = new Thread(this.Outgoing_communication_handler) { IsBackground = true, Name = "Robot Api Outgoing thread" };
            outgoing_communication_handler_thread.Start();

            // Done last, once the incoming event exists, because the new device is built around
            // that event.
            Set_Connection_Type(connection_type, com_port);
        }
        /// <summary>
        /// The device class's nested enum of that name (ApiMessageId, TelemetryIndex...), as Manager
        /// finds them by name on the class; a class without it has an empty one.
        /// </summary>
        protected Type Device_enum(string name)
        {
            // GetNestedType with only a name searches public nested types, so a device class's
            // enum must be public to be found.
            return GetType().GetNestedType(name) ?? typeof(NoMembers);
        }

        /// <summary>
        /// Enum.GetNames on this type returns an empty array, so Build_api_messages gives an empty
        /// list for a class without ApiMessageId.
        /// </summary>
        private enum NoMembers { }

        /// <summary>
        /// Every message of the device class with what follows its packet ids and the names of the
        /// values its answer carries.
        /// </summary>
        public override List<GlobalVariables.ApiMessageCommandType> Build_api_messages()
        {
            // Each name is parsed back to its value and sent to the two abstract hooks, so every
            // message gets its results and parameters from the device class by name. Enum.GetNames
            // orders the names by value.
            Type message_ids = Device_enum("ApiMessageId");
            return Enum.GetNames(message_ids)
                       .Select(name => new GlobalVariables.ApiMessageCommandType(name, (int)Enum.Parse(message_ids, name), Message_results(name), Message_parameters(name)))
                       .ToList();
        }

        /// <summary>
        /// Called once per message name by Build_api_messages; it gives the names of the values
        /// that message's answer carries.
        /// </summary>
        protected abstract List<string> Message_results(string name);

        /// <summary>
        /// Called once per message name; it gives the parameters that follow the packet ids in that
        /// message.
        /// </summary>
        protected abstract List<GlobalVariables.ApiMessageParameterType> Message_parameters(string name);

        /// <summary>
        /// A parameter of the given size; with choices, one of the enum's members.
        /// </summary>
        protected static GlobalVariables.ApiMessageParameterType Parameter(string name, GlobalVariables.ApiMessageParameterType.ParameterType type, Type choices = null)
        {
            // Without an enum, the parameter is a plain value of the given type.
            if (choices == null)
                return new GlobalVariables.ApiMessageParameterType(name, type);
            // Enum.GetNames and Enum.GetValues both order by value, so each name lines up with its
            // number; Cast<int> needs an int-based enum.
            return new GlobalVariables.ApiMessageParameterType(name, type, GlobalVariables.ApiMessageParameterType.ParameterOptions.List,
                                                               Enum.GetNames(choices).ToList(), Enum.GetValues(choices).Cast<int>().ToList());
        }

        /// <summary>
        /// Resets the per-session state of this instance and the robot globals in GlobalVariables;
        /// the constructor calls it before anything else is created.
        /// </summary>
        public void Init_Robot_settings()
        {
            debug_raw_data = string.Empty;
            Requested_string_id = 0;
            Packet_id_1 = 0;
            Packet_id_2 = 0;
            GlobalVariables.Received_all_robot_settings = false;
            GlobalVariables.Number_of_eeproms_in_robot = 0;
            Requested_eeprom_param_index = 0;
            Requested_eeprom_param_value = 0;
            Remote_control_safety_counter = 0;
            Acknowledge_recived = false;
            Debug_info = new GlobalVariables.DebugInfoType();
            Debug_graph_parameters = new List<GlobalVariables.DebugGraphParameterType>();
            Add_timestamp = false;
            Debug_selection_enable = true;
            Debug_graph_enable = true;
            found_robot = GlobalVariables.RobotType.None;
            Debug_Raw_data_filter = string.Empty;
            Debug_Raw_data_index_filter = new List<bool>();
        }
        /// <summary>
        /// Only Serial_port and Http_client create a device; any other type, Ble included, keeps
        /// the existing Communication_device and changes only the static type.
        /// </summary>
        public void Set_Connection_Type(GlobalVariables.ConnectionType connection_type, string com_port = null)
        {
            Manager.Add_line_to_log_file("Set Robot Connection Type", "Connection Type - " + connection_type.ToString());

            Robot_connection_type = connection_type;
            switch (connection_type)
            {
                case GlobalVariables.ConnectionType.Serial_port:
                    // The new port goes on from the index the last device reached, where the
                    // reader of this API stands, so that its first answer is not skipped
                    int receive_index = Communication_device == null ? 0 : Communication_device.Receive_buffer_cyclic_index;
                    // Built around the same Incoming_auto_reset_event, so the incoming thread goes
                    // on waiting on one event across devices.
                    Communication_device = new Server.ComPort(Incoming_auto_reset_event);
                    Communication_device.Receive_buffer_cyclic_index = receive_index;
                    // Without a port name, the port is created but not opened; Find_robot sets its
                    // parameters and opens it later.
                    if (com_port != null)
                    {
                        Communication_device.Update_port_parameters(com_port, this.Device_type, this.Robot_type);
                        Communication_device.Try_open();
                    }
                    break;
                case GlobalVariables.ConnectionType.Http_client:
                    Communication_device = new Server.HttpClientDevice(Incoming_auto_reset_event);
                    break;
            }
        }
        /// <summary>
        /// Parses the byte stream into packets. State 0 waits for the preamble; state 1 stores the
        /// length byte; state 2 accepts one of six message types; state 3 copies bytes until the
        /// count equals the length. The length covers the whole packet: with a length byte of 9,
        /// bytes 3 to 8 are copied and the packet is complete when the index reaches 9. The buffer
        /// is reused, so bytes past the current length remain from earlier packets.
        /// </summary>
        public override void Incoming_communication_handler()
        {
            byte data = 0;
            int receive_buffer_read_index = 0;

            byte[] incoming_packet = new byte[255];
            byte incoming_state = 0;
            byte packet_length_index = 0;

            while (true)
            {
                if (Communication_device != null && Incoming_auto_reset_event != null)
                {
                    // Waits for the device's signal and then drains every byte between this
                    // thread's read index and the device's write index, wrapping at
                    // COM_INCOMING_BUFFER_BYTES_NUMBER_MAX.
                    Incoming_auto_reset_event.WaitOne();
                    while (Communication_device.Receive_buffer_cyclic_index != receive_buffer_read_index)
                    {
                        data = Communication_device.Incomming_buffer[receive_buffer_read_index];
                        receive_buffer_read_index = (receive_buffer_read_index + 1) % CommunicationType.COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                        switch (incoming_state)
                        {
                            case 0://Check if Packet start
                                // Any other byte is skipped, which resynchronises the parser after
                                // noise or a dropped packet.
                                if (data == GlobalVariables.API_MSG_PREAMBLE)
                                {
                                    incoming_packet[GlobalVariables.COM_PACKET_INDEX_START_BYTE] = data;
                                    incoming_state++;
                                }
                                break;
                            case 1://Save Packet length
                                incoming_state++;
                                incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] = data;
                                packet_length_index = 2;
                                break;
                            case 2://Check if Packet destination device exist
                                incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_TYPE] = data;
                                // Any other type sends the parser back to look for a preamble, so
                                // the length and type bytes already read are dropped.
                                switch (data)
                                {
                                    case GlobalVariables.API_MSG_TYPE_REAL_TIME_GRAPH:
                                    case GlobalVariables.API_MSG_TYPE_DEBUG_STR://Save Robot Debug incomming packet
                                    case GlobalVariables.API_MSG_TYPE_DEBUG_DATA:
                                    case GlobalVariables.API_MSG_TYPE_UART://Save incomming packet - From robot to PC
                                    case GlobalVariables.API_MSG_TYPE_MOBILE_APPLICATION:
                                    case GlobalVariables.API_MSG_TYPE_BLUETOOTH:
                                        packet_length_index++;
                                        incoming_state = 3;
                                        break;
                                    default:
                                        incoming_state = 0;
                                        break;
                                }
                                break;
                            case 3://Packet valid - save all packet
                                // The cap keeps writes inside the 255-byte array. A length byte of
                                // 3 or less is never matched, so bytes are taken in until the
                                // index reaches 255 and the state resets.
                                if (packet_length_index < 255)
                                {
                                    incoming_packet[packet_length_index] = data;
                                    packet_length_index++;
                                    if (packet_length_index == incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE])
                                    {
                                        incoming_state = 0;
                                        packet_length_index = 0;
                                        // Runs on this thread, so reading stops until the analyzer
                                        // and the parse method it calls return.
                                        Analyze_incoming_communication_packet(incoming_packet);
                                        Communication_device.Incoming_byte_auto_reset_event.Reset();//In order to receive new data
                                    }
                                }
                                else
                                {
                                    Communication_device.Incoming_byte_auto_reset_event.Reset();//In order to receive new data
                                    incoming_state = 0;
                                    packet_length_index = 0;
                                }
                                break;
                            default:
                                incoming_state = 0;
                                packet_length_index = 0;
                                break;

                        }

                    }
                }
            }
        }
        /// <summary>
        /// Each wake-up sends the queued packets by priority until the queue is empty or no item is
        /// ready. Each packet is written to the device it was queued with, and only as many bytes
        /// as its length byte at index 1 says. A packet whose device is not open is dequeued
        /// without being written.
        /// </summary>
        public override void Outgoing_communication_handler()
        {
            while (true)
            {
                //Check if any outgoing packeits ready for transimittion
                outgoing_packets_queue.m_outgoing_communication_auto_reset_event.WaitOne();
                
                int count = outgoing_packets_queue.Count;
                while (count > 0)
                {
                    int index;
                    GlobalVariables.OutgoingPacketsQueue.OutgoingPacketsQueueItem queue_item;
                    byte[] packet_to_send = null;
                    index = outgoing_packets_queue.Index_get_by_priority();//Get packet with higher priority

                    // A negative index means no item is ready, so the loop waits for the next
                    // signal instead of spinning.
                    if (index < 0 || (index > (count - 1)))//Check if found packet with ready state (no packet in queue with ready state or Items count error)
                    {
                        break;
                    }
                    // An item past its retry time is dropped, and the next item by priority is
                    // taken in its place.
                    if (outgoing_packets_queue.Item_is_timeout(index))
                    {
                        outgoing_packets_queue.Dequeue(index); //Remove packet without waiting for ready state
                        index = outgoing_packets_queue.Index_get_by_priority();
                    }

                    //Get the next packet to send
                    queue_item = outgoing_packets_queue.Dequeue(index);
                    if (queue_item != null)
                    {
                        packet_to_send = queue_item.Values;
                        Communication_device = (CommunicationType)queue_item.Communication;   //Each packet has information about communication device
                    }

                    if (packet_to_send != null && (packet_to_send.Count() > 1))
                    {
                        // Writing packet_to_send[1] bytes needs the array to be at least that
                        // long, so a packet shorter than its own length byte is not written.
                        if(packet_to_send.Count() >= packet_to_send[1])
                        { 
                            if (Communication_device.Is_open())
                                {
                                    Communication_device.Write(packet_to_send, 0, packet_to_send[1]);
                                }
                        }
                        
                    }
                    
                    //Check if there is another packet that properly waited in queue
                    count = outgoing_packets_queue.Count;
                }
            }
        }
        /// <summary>
        /// Returns at once; the outgoing thread writes the packet later. The current device is
        /// stored with the item, so a later change of Communication_device does not redirect it.
        /// </summary>
        public void Robot_packet_send(byte[] outgoing_packet)
        {
            object selected_device = this.Communication_device;
            outgoing_packets_queue.Enqueue(outgoing_packet, ref selected_device,
                (byte)GlobalVariables.OutgoingPacketsQueue.RetryTimeType.Default, (byte)GlobalVariables.OutgoingPacketsQueue.PriotityType.Robot);
        }
        /// <summary>
        /// Waits up to the queue's default retry time, used as milliseconds, and returns false on
        /// timeout. A Mutex must be released by the thread that took it, so Mutex_unlock has to run
        /// on the same thread.
        /// </summary>
        public Boolean Mutex_lock(Mutex mutex)
        {
            return mutex.WaitOne((int)GlobalVariables.OutgoingPacketsQueue.RetryTimeType.Default);
        }
        public void Mutex_unlock(Mutex mutex)
        {
            mutex.ReleaseMutex();
        }
        /// <summary>
        /// Probes every RobotType except None in enum order. For a serial port it sets that type's
        /// port parameters, opens the port, sends a configuration request and waits; on an answer
        /// it logs the time, closes the port and returns found_robot. That is the family type the
        /// robot reported, which may differ from the type whose parameters were tried. HTTP sends
        /// the same request with a 200 ms pause between attempts; Ble tries nothing. It returns
        /// None when no type is answered.
        /// </summary>
        public GlobalVariables.RobotType Find_robot(string port)
        {
            Communication_device.Discard_in_buffer();
            Stopwatch stopWatch = new Stopwatch();
            foreach (GlobalVariables.RobotType robot_type in Enum.GetValues(typeof(GlobalVariables.RobotType)))
            {
                if (robot_type != GlobalVariables.RobotType.None)
                {
                    try
                    {
                        switch (Robot_connection_type)
                        {
                            case GlobalVariables.ConnectionType.Serial_port:
                                bool port_open_status = true;
                                bool port_parameters_status = Communication_device.Update_port_parameters(port, GlobalVariables.DeviceType.Robot, robot_type);
                                // If Open fails, the request is still queued; the outgoing thread
                                // does not write to a closed device, so the wait simply times out
                                // and the next type is tried.
                                port_open_status = Communication_device.Open();
                                stopWatch.Restart();
                                Find_robot_auto_reset_event.Reset();
                                // Ids 0,0 are passed; Robot_prepare_packet_to_send replaces them
                                // with random ids unless the message id is 22 or 15. The answer
                                // sets Find_robot_auto_reset_event through
                                // Update_robot_configuration on the incoming thread.
                                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0));
                                if (Find_robot_auto_reset_event.WaitOne(Communication_device.Robot_get_configuration_wait_time))
                                {
                                    stopWatch.Stop();
                                    Manager.Add_line_to_log_file("Found Robot", "Robot type - " + robot_type.ToString() + ", Found in " + stopWatch.ElapsedMilliseconds + " MilSec");
                                    Communication_device.Close("Find_robot");
                                    return found_robot;
                                }
                                Communication_device.Close("Find_robot");
                                break;
                            case GlobalVariables.ConnectionType.Http_client:
                                Find_robot_auto_reset_event.Reset();
                                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0));
                                if (Find_robot_auto_reset_event.WaitOne(Communication_device.Robot_get_configuration_wait_time))
                                {
                                    return found_robot;
                                }
                                Thread.Sleep(200);
                                break;
                            case GlobalVariables.ConnectionType.Ble:
                                break;
                        }
                    }
                    catch (Exception error)
                    {
                        // A port that refuses access is recorded as locked; the exception is
                        // logged, the port closed, and the next type is tried.
                        if(typeof(UnauthorizedAccessException).IsAssignableFrom(error.GetType()))
                        {
                            Communication_device.Add_new_locked_comport(port);
                        }
                        Manager.Catch_exception(error, "Find_robot", 602, "");
                        Communication_device.Close("Find_robot");
                    }
                }
            }
            return GlobalVariables.RobotType.None;

        }

        /// <summary>
        /// Checks the frame and hands the packet on by type. A frame is valid when byte 0 is the
        /// preamble, the length is nonzero, and the byte at length minus 1 equals the checksum
        /// computed over length bytes; with length 9, the checksum is at index 8. For UART packets
        /// the message id at COM_PACKET_INDEX_MESSAGE_ID is turned into a name, and that name picks
        /// the parser.
        /// </summary>
        public virtual void Analyze_incoming_communication_packet(byte[] incoming_packet)
        {
            try
            {
                if (incoming_packet[GlobalVariables.COM_PACKET_INDEX_START_BYTE] == GlobalVariables.API_MSG_PREAMBLE && incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] > 0 && incoming_packet[incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 1] == GlobalFunctions.Check_sum(incoming_packet, incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE]))//If Packet is ok
                {
                    int message_type = incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_TYPE];
                    int[] packet_id = new int[2];
                    if (incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] > 5)
                    {
                        packet_id[0] = incoming_packet[4];
                        packet_id[1] = incoming_packet[5];
                    }
                    switch (message_type)
                    {
                        case GlobalVariables.API_MSG_TYPE_DEBUG_STR:
                        case GlobalVariables.API_MSG_TYPE_DEBUG_DATA:
                            // Debug packets are parsed only while a robot is connected and debug
                            // output is enabled; otherwise they are dropped.
                            if (Manager.Robot_info.Is_connected && Manager.Get_robot_debug_enable())
                            {
                                Analyze_incoming_communication_packet_debug(incoming_packet);
                            }
                            break;
                        case GlobalVariables.API_MSG_TYPE_UART:
                            int api_message_id = incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_ID];
                            // Any UART packet marks the UART link as alive, even when its message
                            // name has no case.
                            uart_connection_type.Set();
                            switch (Manager.Get_api_message_id(api_message_id, GlobalVariables.DeviceType.Robot))
                            {
                                case "A2d":
                                    Analyze_incoming_a2d_message(incoming_packet);
                                    break;
                                case "Telemetry":
                                    Analyze_incoming_telemetry_message(incoming_packet);
                                    break;
                                case "Bit":
                                    Analyze_incoming_bit_message(incoming_packet);
                                    break;
                                case "Acknowledge":
                                    Analyze_incoming_acknowledge_message(incoming_packet);
                                    break;
                                case "Eeprom_param_get_default":
                                case "Eeprom_param_get":
                                    Analyze_incoming_eeprom_param_get_message(incoming_packet, api_message_id);
                                    break;
                                case "eeprom_default_params_get":
                                case "eeprom_params_get":
                                case "external_data":
                                case "eeprom_params_get_1":
                                    Analyze_incoming_eeprom_params_get_message(incoming_packet, api_message_id);
                                    break;
                                case "Robot_configuration":
                                    // Its request went with ids 0,0
                                    Acknowledge(0);
                                    Update_robot_configuration(incoming_packet);
                                    break;
                                case "remote_control":
                                    break;
                                case "Eeprom_string_get":
                                    Analyze_incoming_eeprom_string_get_message(incoming_packet);
                                    break;
                                case "Miscellaneous":
                                    Analyze_incoming_miscellaneous_message(incoming_packet);
                                    break;
                                case "special_information":
                                    Analyze_incoming_special_information_message(incoming_packet);
                                    break;
                                case "rom_memory_test":
                                    Analyze_incoming_rom_memory_test_message(incoming_packet);
                                    break;
                                case "user_message":
                                    // Answers that arrive before a robot type is known are not
                                    // parsed.
                                    if (Manager.Robot_info.Robot_type != GlobalVariables.RobotType.None) Analyze_incoming_user_message(incoming_packet);
                                    break;
                                default:
                                    // An unknown name returns before Api_params_returned is set
                                    // and before the slot's ids are updated.
                                    return;
                            }
                            // After the parser runs, the answer's ids from bytes 4 and 5 are
                            // copied into that message's slot. An id beyond the last slot throws
                            // here and is caught below.
                            Api_params_returned.Set();
                            Response_info[api_message_id].packet_id[0] = incoming_packet[4];
                            Response_info[api_message_id].packet_id[1] = incoming_packet[5];
                            break;
                        case GlobalVariables.API_MSG_TYPE_BLUETOOTH:
                            ble_connection_type.Set();
                            break;
                    }
                }
                else
                {
                    // Failed frames are only counted; nothing else happens to them.
                    invalid_packet_count++;
                }
            }
            catch (Exception error)
            {
                Manager.Catch_exception(error, "Analyze_incoming_communication_packet", 793, "Analyze incoming communication packet ");
            }
        }
        /// <summary>
        /// The number of channels is read from the reading-number index, and each reading is two
        /// bytes from the readings index on. With 3 channels, the readings at offsets 0, 2 and 4 go
        /// to api_parameters 0, 1 and 2 of the A2d slot.
        /// </summary>
        public virtual void Analyze_incoming_a2d_message(byte[] incoming_packet)
        {
            int num_of_channels = incoming_packet[GlobalVariables.API_MSG_TYPE_A2D_INDEX_A2D_READING_NUMBER];
            for (int index = 0; index < num_of_channels; index++)
            {
                Response_info[Manager.Get_api_message_id("A2d", GlobalVariables.DeviceType.Robot)].api_parameters[index].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.API_MSG_TYPE_A2D_INDEX_A2D_READINGS + (index * 2));
            }
        }
        /// <summary>
        /// The answer is used only when its ids, joined as byte 4 &lt;&lt; 8 | byte 5, equal those
        /// recorded for this message's last request; stale or foreign answers leave the slot and
        /// the event untouched. Values are 4-byte signed numbers from byte 6 up to the byte before
        /// the checksum. The 7 is the six header bytes plus the checksum: a length of 19 gives (19
        /// - 7) / 4 = 3 values at bytes 6, 10 and 14.
        /// </summary>
        public virtual void Analyze_incoming_eeprom_params_get_message(byte[] incoming_packet, int message_id)
        {
            if ((incoming_packet[4] << 8 | incoming_packet[5]) == Sent_packet_ids[message_id])
            {
                int index = 1;//The first eeprom value is in the first of api_parameters
                // Slot 0 holds the count of values; the values themselves start at slot 1.
                Response_info[message_id].api_parameters[0].parameter = (incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 7) / 4;
                for (int index_incoming_packet = 6; index_incoming_packet <= (incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 5); index_incoming_packet += 4)
                {
                    Response_info[message_id].api_parameters[index].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, index_incoming_packet);
                    index++;
                }
                // The reader wakes once the count and the values are in
                Eeprom_params_received.Set();
            }
        }
        public virtual void Analyze_incoming_bit_message(byte[] incoming_packet)
        {

        }

        public virtual void Analyze_incoming_telemetry_message(byte[] incoming_packet)
        {

        }
        /// <summary>
        /// The two id bytes go to the Acknowledge slot for display, and their key, with byte 4 as
        /// the high byte, wakes the waiters: ids 0x12 and 0x34 give 0x1234, which is 4660.
        /// </summary>
        public virtual void Analyze_incoming_acknowledge_message(byte[] incoming_packet)
        {
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = incoming_packet[4];
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[1].parameter = incoming_packet[5];
            Acknowledge(incoming_packet[4] << 8 | incoming_packet[5]);
        }
        /// <summary>
        /// Adds the key and wakes every thread waiting on the set; each waiter checks for its own
        /// key and waits again if it is not there.
        /// </summary>
        private static void Acknowledge(int packet_ids)
        {
            lock (Acknowledged_packet_ids)
            {
                Acknowledged_packet_ids.Add(packet_ids);
                Monitor.PulseAll(Acknowledged_packet_ids);
            }
        }
        /// <summary>
        /// Not matched by ids: the value is written at Requested_eeprom_param_index, so it is taken
        /// as the answer to the last single parameter requested. The same value is also kept in
        /// Requested_eeprom_param_value.
        /// </summary>
        public virtual void Analyze_incoming_eeprom_param_get_message(byte[] incoming_packet, int message_id)
        {
           Response_info[message_id].api_parameters[Requested_eeprom_param_index].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, GlobalVariables.API_MSG_TYPE_EEPROM_PARAM_GET_INDEX_PARAM_VALUE);
           Requested_eeprom_param_value = (int)GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, GlobalVariables.API_MSG_TYPE_EEPROM_PARAM_GET_INDEX_PARAM_VALUE);
            Eeprom_params_received.Set();
 

        }
        public virtual void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet)
        {
            try
            {
                // The string is stored whole, and its id told after it, so a reader never sees it half built
                string parameter_string = string.Empty;
                // The text runs from byte 6 to the byte before the checksum, so its length is the
                // packet length minus six header bytes and the checksum. Each byte becomes one
                // character through Convert.ToChar, with no multi-byte decoding.
                int data_length = incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 7;
                for (int data_index = 0; data_index < data_length; data_index++)
                {
                    parameter_string += Convert.ToChar(incoming_packet[6 + data_index]).ToString();
                }
                Response_info[Manager.Get_api_message_id("Eeprom_string_get", GlobalVariables.DeviceType.Robot)].api_parameters[Requested_string_id].parameter_string = parameter_string;
            }
            catch (Exception error)
            {
                Manager.Catch_exception(error, "Analyze_incoming_eeprom_string_get_message", 948, "");
            }
            // Set even when building the string threw, so a waiter still sees which request was
            // answered. Robot_get_eeprom_string sends the id's second byte as its second packet
            // id, and the robot echoes it back in byte 5.
            Received_string_id = incoming_packet[5];
        }
        public virtual void Analyze_incoming_miscellaneous_message(byte[] incoming_packet)
        {
        }
        /// <summary>
        /// Slot 0 holds the value type from byte 6, slot 1 the count, and slots 2 onward hold
        /// signed 16-bit values from byte 7. A length of 14 gives (14 - 8) / 2 = 3 values at bytes
        /// 7, 9 and 11, with the checksum at byte 13.
        /// </summary>
        public virtual void Analyze_incoming_special_information_message(byte[] incoming_packet)
        {
            int short_values_count = (incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 8) / 2; //8 - staring byte, value type, status byte and Check sum.

            //Shor value type
            Response_info[Manager.Get_api_message_id("special_information", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = incoming_packet[6];

            //Number of available valies in message
            Response_info[Manager.Get_api_message_id("special_information", GlobalVariables.DeviceType.Robot)].api_parameters[1].parameter = short_values_count;

            //Actual special information values
            for (int i = 0; i < short_values_count; i++)
            {
                Response_info[Manager.Get_api_message_id("special_information", GlobalVariables.DeviceType.Robot)].api_parameters[2 + i].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7 + (i * 2)));
            }
        }
        /// <summary>
        /// A CRC of zero is ignored, so a waiter on Get_rom_crc_reset_event times out. The 50 ms
        /// pause runs on the incoming thread, so no other packet is parsed during it.
        /// </summary>
        public virtual void Analyze_incoming_rom_memory_test_message(byte[] incoming_packet)
        {
            if (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6) != 0)
            {
                Response_info[Manager.Get_api_message_id("rom_memory_test", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
                Thread.Sleep(50);
                Get_rom_crc_reset_event.Set();
            }
        }
        /// <summary>
        /// Byte 4 is a bitmap: bit 0 is a user message with its id at byte 5, bit 1 a system
        /// failure with its id at byte 9, and bit 2 a stop reason with its id at byte 7. Each id is
        /// looked up in Robot_user_messages together with the message type and the current robot
        /// type; an id with no entry is ignored. A bitmap of 0x05 checks the user message and the
        /// stop reason. Bits above 2 are never read.
        /// </summary>
        public virtual void Analyze_incoming_user_message(byte[] incoming_packet)
        {
            GlobalVariables.RobotUserMessageType user_message;
            string robot_message = string.Empty;
            long user_message_bitmap_bit = 1;
            const int bitmap_index_max_num = 3;
            int index;
            // Nothing is reported for an empty bitmap, for an unknown robot type, or for the RK
            // type.
            if (incoming_packet[4] == 0 || Manager.Robot_info.Robot_type == GlobalVariables.RobotType.None || Manager.Robot_info.Robot_type == GlobalVariables.RobotType.RK_robot)
            {
                return;
            }
            for (index = 0; index < bitmap_index_max_num; index++)
            {
                if (index == 0 && (incoming_packet[4] & user_message_bitmap_bit) != 0)
                {
                    if (Manager.Robot_info.Robot_type != GlobalVariables.RobotType.RS_robot)//RS doesn't support messages
                    {
                        //Robot_user_message
                        user_message = GlobalVariables.Robot_user_messages.Find((GlobalVariables.RobotUserMessageType message) => (message.Message_type == GlobalVariables.RobotMessageType.User_message
                        && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 5)));
                        if (user_message != null)
                        {
                            robot_message = user_message.Message;                  
                            Manager.Send_robot_message_Notification(robot_message, GlobalVariables.RobotMessageType.User_message);
                        }

                    }
                }
                else if (index == 1 && (incoming_packet[4] & user_message_bitmap_bit) != 0)
                {
                    //System failure
                    user_message = GlobalVariables.Robot_user_messages.Find((GlobalVariables.RobotUserMessageType message) => (message.Message_type == GlobalVariables.RobotMessageType.System_failure
                        && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9)));
                    if(user_message != null)
                    {
                        robot_message = user_message.Message;
                        Manager.Send_robot_message_Notification(robot_message, GlobalVariables.RobotMessageType.System_failure);
                        // A system failure with a known text also stops the running test, after
                        // the notification is sent.
                        Manager.Stop_test_by_system_failure(robot_message);
                    }
                    
                }
                else if (index == 2 && (incoming_packet[4] & user_message_bitmap_bit) != 0)
                {
                    // The stop reason is reported only when the 16-bit value at byte 9 is zero.
                    if (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9) == 0)//Pause reasom is 0000 = general reason
                    {
                        //Stop reason
                        user_message = GlobalVariables.Robot_user_messages.Find((GlobalVariables.RobotUserMessageType message) => (message.Message_type == GlobalVariables.RobotMessageType.Stop_reason
                        && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7)));
                        if (user_message != null)
                        {
                            robot_message = user_message.Message;
                            Manager.Send_robot_message_Notification(robot_message, GlobalVariables.RobotMessageType.Stop_reason);
                        }
                    }
                }

                // Moves to the next bit, so the index of each pass matches the bit it tests.
                user_message_bitmap_bit <<= 1;
            }
        }
        /// <summary>
        /// Handles text and binary debug packets. A text packet becomes one line; a data packet is
        /// split into signed values whose width is given by byte 3. The values are filtered into a
        /// raw line and matched to a debug table row for named values and graph points, then
        /// published. Both kinds are written to the text and Excel logs at the end, with Debug_info
        /// left null for text packets.
        /// </summary>
        public void Analyze_incoming_communication_packet_debug(byte[] incoming_packet)
        {
            try
            {
                debug_raw_data = string.Empty;
                string unfiltered_raw_data = string.Empty;
                List<string> debug_values = new List<string>();
                UTF8Encoding utf8 = new UTF8Encoding();

                Debug_info = null;
                string selected_parameters = null;
                // Taken once, so the raw line and the table row of this packet carry the same
                // time.
                string time_stamp = DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss.ffff");
                ///////////////////////Analyze ASCII////////////////////////////////////////
                if (incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_TYPE] == GlobalVariables.API_MSG_TYPE_DEBUG_STR)
                {
                    unfiltered_raw_data += Environment.NewLine;
                    // The text starts at byte 3 and excludes the checksum, so its length is the
                    // packet length minus 4.
                    unfiltered_raw_data += utf8.GetString(incoming_packet, 3, incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 3 - 1);
                    if (Debug_Raw_data_filter != string.Empty && unfiltered_raw_data.StartsWith(this.Debug_Raw_data_filter) == false)
                        debug_raw_data = string.Empty;
                    else
                    {
                        debug_raw_data = unfiltered_raw_data;
                        if (debug_raw_data.EndsWith(Environment.NewLine) == false)
                        {
                            debug_raw_data += Environment.NewLine;
                        }
                    }
                    Manager.Publish(new Server.Events.DebugEvent(debug_raw_data, null, DateTime.Now, true, null));
                }
                else if (incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_TYPE] == GlobalVariables.API_MSG_TYPE_DEBUG_DATA)
                {
                    #region
                    // Values run from byte 4 to the byte before the checksum: 0 means signed
                    // bytes, 1 signed 16-bit pairs, 2 signed 32-bit groups. A width-1 packet of
                    // length 11 yields three values from bytes 4-5, 6-7 and 8-9. Any other
                    // selector yields no values.
                    switch (incoming_packet[3])
                    {
                        case 0:
                            for (int i = 1; i <= incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 3 - 2; ++i)
                            {
                                debug_values.Add(GlobalFunctions.Convert_ubyte_to_sbyte(incoming_packet[3 + i]).ToString());
                            }
                            break;
                        case 1:
                            for (int i = 1; i <= incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 3 - 2; i += 2)
                            {
                                byte[] temp = { incoming_packet[3 + i], incoming_packet[3 + i + 1] };
                                debug_values.Add(GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(temp, 0)).ToString());
                            }
                            break;
                        case 2:
                            for (int i = 1; i <= incoming_packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] - 3 - 2; i += 4)
                            {
                                byte[] temp = { incoming_packet[3 + i], incoming_packet[3 + i + 1], incoming_packet[3 + i + 2], incoming_packet[3 + i + 3] };
                                debug_values.Add(GlobalFunctions.Convert_ulong_to_slong(GlobalFunctions.Convert_byte_array_to_ulong_value(temp, 0)).ToString());
                            }
                            break;
                    }
                    // Set filter indexes in case that they are not en force
                    #region

                    if (Debug_Raw_data_index_filter.Count() < debug_values.Count())
                    {
                        for (int x = Debug_Raw_data_index_filter.Count; x < debug_values.Count(); ++x)
                        {
                            Debug_Raw_data_index_filter.Add(true);
                        }
                    }
                    #endregion

                    // The unfiltered line keeps every value; the raw line keeps only the flagged
                    // ones, separated by spaces with none after the last.
                    for (int i = 0; i < debug_values.Count; i++)
                    {
                        unfiltered_raw_data += debug_values[i] + " ";
                        if (Debug_Raw_data_index_filter[i] == true)//Filter index in order to know which index is shown as Raw data
                        {
                            debug_raw_data += debug_values[i];
                            if (i != (debug_values.Count - 1))
                                debug_raw_data += " ";
                        }
                    }
                    // The prefix filter is tested on the unfiltered line, so hiding a value
                    // position does not change which lines pass.
                    if (Debug_Raw_data_filter != string.Empty && unfiltered_raw_data.StartsWith(this.Debug_Raw_data_filter) == false)
                        debug_raw_data = string.Empty;
                    else if (debug_raw_data != string.Empty)
                    {
                        if (Add_timestamp)
                            debug_raw_data += " - " + time_stamp;
                        debug_raw_data += Environment.NewLine;
                    }
                    #endregion
                    //////////////////Debug selection tab///////////////////////////////

                    if ((Debug_selection_enable || Debug_graph_enable) && debug_values.Count() > 1)//The first in the list is prefix and second is debug type
                    {
                        try
                        {
                            int debug_type_number;
                            int debug_row;

                            Debug_info = new GlobalVariables.DebugInfoType();
                            Debug_graph_parameters = new List<GlobalVariables.DebugGraphParameterType>();

                            int.TryParse(debug_values[1], out debug_type_number);
                            int.TryParse(debug_values[2], out debug_row);
                            string debug_prefix = debug_values[0];
                            int debug_offset_value;
                            if (debug_prefix == "100")//In Sky devices - the row number is part of the prefix
                            {
                                // The offset is where the row's named values begin in the value
                                // list: after prefix, type and row number here, and after prefix
                                // and type otherwise. With offset 2, the row's first name gets
                                // value 2.
                                debug_offset_value = 3;
                                Debug_info = GlobalVariables.Debug_info_Table.Find(recived_debug => (recived_debug.Robot_type == Manager.Robot_info.Robot_type
                                    && recived_debug.Debug_id == debug_type_number && recived_debug.Row_prefix == debug_prefix && recived_debug.Debug_row_number == debug_row));
                            }
                            else
                            {
                                debug_offset_value = 2;
                                Debug_info = GlobalVariables.Debug_info_Table.Find(recived_debug => (recived_debug.Robot_type == Manager.Robot_info.Robot_type
                                    && recived_debug.Row_prefix == debug_prefix));
                            }


                            if (Debug_info != null)
                            {
                                Debug_info.Time_stamp = time_stamp;

                                for (int index = 0; index < Debug_info.Debug_data.Count; index++)
                                {
                                    Debug_info.Debug_data[index].Value = debug_values[index + debug_offset_value];
                                    // Only names marked to show go into the text block, and into
                                    // the graph when it is enabled.
                                    if (Debug_info.Debug_data[index].Show_param == true)//is it in filter of showed parameters
                                    {
                                        selected_parameters = selected_parameters + Debug_info.Debug_data[index].Name + ": " + Debug_info.Debug_data[index].Value + Environment.NewLine;
                                        if (Debug_graph_enable)
                                            Debug_graph_parameters.Add(new GlobalVariables.DebugGraphParameterType(Debug_info.Debug_data[index].Name, new GlobalVariables.DebugGraphParameterType.GraphValueType(DateTime.Now, double.Parse(Debug_info.Debug_data[index].Value))));
                                    }
                                }
                                // The group name and, when enabled, the time stamp head the block,
                                // and a blank line separates it from the next.
                                if (selected_parameters != null)
                                {
                                    if (Add_timestamp)
                                        selected_parameters = Debug_info.Debug_gruop_name + " - " + Debug_info.Time_stamp + Environment.NewLine + selected_parameters + Environment.NewLine;
                                    else
                                        selected_parameters = Debug_info.Debug_gruop_name + Environment.NewLine + selected_parameters + Environment.NewLine;
                                    
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // Debug_graph_parameters is a new list for each packet that reaches the
                    // selection step; otherwise the list from an earlier packet is published
                    // again.
                    Manager.Publish(new Server.Events.DebugEvent(debug_raw_data, selected_parameters, DateTime.Now, false, Debug_graph_parameters));
                }
                Manager.Add_debug_row_to_text_file(debug_raw_data, unfiltered_raw_data);
                Manager.Add_new_debug_line_to_excel_file(Debug_info);
            }
            catch (Exception error)
            {
                Manager.Catch_exception(error, "Analyze_incoming_communication_packet_debug", 1267, "");
            }
        }

        /// <summary>
        /// Chooses the feet or meter names from the user setting and returns the name at index
        /// area. Any area outside the table falls back to the first name: with three names, area 5
        /// returns name 0.
        /// </summary>
        public string Convert_area_robot_to_pc(long area)
        {
            string[] zone_area_name;
            if (Properties.Settings.Default.distance_format_feet)
            {
                zone_area_name = Zone_area_name_in_feet;
            }
            else
            {
                zone_area_name = Zone_area_name_in_meters;
            }
            if (area >= 0 && area < zone_area_name.Length)
                return zone_area_name[area];
            else
                return zone_area_name[0];
        }

        #region API Commands
        /// <summary>
        /// The base class has no tables or lawn options: getters return null and senders return
        /// false until a device class overrides them.
        /// </summary>
        public virtual DataTable Get_lawn_options_table() { return null; }
        public virtual DataTable Get_operation_events_log_table() { return null; }
        public virtual DataTable Get_battery_run_time_log_table() { return null; }
        public virtual GlobalVariables.LawnOptionsInfo Get_lawn_options_info() { return null; }
        public virtual GlobalVariables.LawnOptionsAlternativeInfo Get_lawn_options_alternative_info() { return null; }
        public virtual bool Send_lawn_options_info(GlobalVariables.LawnOptionsInfo lawn_options_info) { return false; }
        public virtual bool Send_lawn_options_info(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info) { return false; }
        /// <summary>
        /// A configuration answer is accepted only when byte 4 is a nonzero, defined RobotType and
        /// the 16-bit release id at bytes 6-7 is nonzero. An accepted answer fills
        /// Manager.Robot_info and slots 0 to 3, stores the family type and sets
        /// Find_robot_auto_reset_event. An answer that fails the checks changes nothing, so its
        /// waiters time out.
        /// </summary>
        public virtual void Update_robot_configuration(Byte[] incoming_packet)
        {
            if (incoming_packet[(int)RobotConfigurationParameters.family_type + 4] != 0 && (Enum.IsDefined(typeof(GlobalVariables.RobotType), (int)incoming_packet[(int)RobotConfigurationParameters.family_type + 4])))
            {
                if ((GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6)) != 0)//If not empty eeprom
                {
                    Manager.Robot_info.Software_configuration_id = incoming_packet[(int)RobotConfigurationParameters.software_configuration_id + 4];
                    Manager.Robot_info.Software_release_id = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, (int)RobotConfigurationParameters.software_version_release_id + 4);
                    Manager.Robot_info.Mainboard_version = incoming_packet[8];
                    Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = incoming_packet[(int)RobotConfigurationParameters.family_type + 4];
                    Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[1].parameter = Manager.Robot_info.Software_configuration_id;
                    Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[2].parameter = Manager.Robot_info.Software_release_id;
                    Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[3].parameter = Manager.Robot_info.Mainboard_version;
                    found_robot = (GlobalVariables.RobotType)incoming_packet[(int)RobotConfigurationParameters.family_type + 4];
                    Find_robot_auto_reset_event.Set();
                }
            }
        }
        /// <summary>
        /// Builds one UART frame: preamble, a length placeholder, the type, the message id, the two
        /// packet ids, a payload chosen by message name, and then the checksum. The length includes
        /// the checksum: an A2d request is seven bytes before it, so its length is 8 and the
        /// checksum sits at index 7. The message id must be 0 to 255, since it indexes
        /// Sent_packet_ids and is cast to one byte. Names without a case get no payload.
        /// </summary>
        public virtual byte[] Robot_prepare_packet_to_send(int message_id, byte packet_id1 = 0, byte packet_id2 = 0, List<byte> parameters = null, int parameter_id = 0, byte bitmap = 0)
        {
            // When both ids are zero they are drawn at random, except for message ids 22 and 15. A
            // new Random is made on each call.
            if (packet_id1 == 0 && packet_id2 == 0 && message_id != 22 && message_id != 15)
            {
                Random random = new Random();
                Byte[] random_ids = new byte[2];
                random.NextBytes(random_ids);
                packet_id1 = random_ids[0];
                packet_id2 = random_ids[1];
            }
            Packet_id_1 = packet_id1;
            Packet_id_2 = packet_id2;
            // The same key, with id 1 as the high byte, is recorded for the message and for this
            // thread's next Wait_for_acknowledge, matching how answers join bytes 4 and 5. For
            // example, ids 0x12 and 0x34 give 4660.
            Sent_packet_ids[message_id] = Awaited_acknowledge_ids = packet_id1 << 8 | packet_id2;
            // An acknowledge with these ids that came before this packet is not its own; its own may come before the caller waits
            lock (Acknowledged_packet_ids)
                Acknowledged_packet_ids.Remove(Awaited_acknowledge_ids);

            List<Byte> packet = new List<Byte>();
            packet.Add(GlobalVariables.API_MSG_PREAMBLE);
            packet.Add(0);
            packet.Add(GlobalVariables.API_MSG_TYPE_UART);
            packet.Add((Byte)message_id);
            packet.Add(packet_id1);
            packet.Add(packet_id2);

            switch (Manager.Get_api_message_id(message_id, GlobalVariables.DeviceType.Robot))
            {
                case "A2d":
                    packet.Add((Byte)GlobalVariables.RobotA2dActionType.Get_all_channels);
                    break;
                case "special_information":
                    packet.Add((byte)parameter_id);
                    break;
                case "Telemetry":
                case "Robot_configuration":
                case "Reset":
                case "Final_test_enable":
                case "rom_memory_test":
                case "Charge_prepare":
                case "user_message":
                    //Nothing to add
                    break;
                case "Bit":
                case "Factory_default":
                    // These two need a non-null list, because AddRange throws
                    // ArgumentNullException on null.
                    packet.AddRange(parameters);
                    break;
                case "Eeprom_string_get":
                case "Eeprom_param_get":
                case "Eeprom_param_get_default":
                    Byte[] param_id_bytes = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(param_id_bytes[0]);
                    packet.Add(param_id_bytes[1]);
                    packet.Add(bitmap);
                    break;
                case "eeprom_default_params_get":
                case "eeprom_params_get":
                case "Fake_button_press":
                case "drive_motor":
                case "Mow_motor":
                case "remote_control":
                case "Automatic_operation":
                case "eeprom_params_get_1":
                case "Sleep":
                case "Charge_exit":
                case "Drive_navigation":
                case "robot_operation_information_get":
                    if(parameters != null)
                    {
                        foreach (Byte parameter in parameters)
                        {
                            packet.Add(parameter);
                        }
                    }
                    break;
                case "Eeprom_param_set":
                case "eeprom_string_set":
                    param_id_bytes = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(param_id_bytes[0]);
                    packet.Add(param_id_bytes[1]);
                    packet.Add(bitmap);
                    if (parameters != null)
                    {
                        foreach (Byte eeprom_param in parameters)
                        {
                            packet.Add(eeprom_param);
                        }
                    }
                    break;
                case "Miscellaneous":
                case "external_data":
                case "eeprom_params_set":
                    param_id_bytes = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(param_id_bytes[0]);
                    packet.Add(param_id_bytes[1]);
                    if (parameters != null)
                    {
                        foreach (Byte miscellaneous_param in parameters)
                        {
                            packet.Add(miscellaneous_param);
                        }
                    }
                    break;
                case "Menu_place_set":
                    packet.Add(bitmap);
                    param_id_bytes = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(param_id_bytes[0]);
                    packet.Add(param_id_bytes[1]);
                    break;
            }
            // The cast keeps only the low 8 bits, so the whole packet, checksum included, must
            // stay under 256 bytes.
            packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] = (byte)(packet.Count() + 1);
            // The checksum is computed over the bytes built so far, with the final length already
            // in place, and then appended as the last byte.
            packet.Add(GlobalFunctions.Check_sum(packet.ToArray(), packet[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE]));
            return packet.ToArray();
        }
        /// <summary>
        /// Without waiting, this returns whatever found_robot holds from an earlier answer, which
        /// is None after Init_Robot_settings. With waiting, it returns None on timeout.
        /// </summary>
        public virtual GlobalVariables.RobotType Robot_get_type(bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            Find_robot_auto_reset_event.Reset();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0));
            if (wait_for_ack)
            {
                if (Find_robot_auto_reset_event.WaitOne(max_waiting_time))
                {
                    return found_robot;
                }
                else
                    return GlobalVariables.RobotType.None;
            }
            else
                return found_robot;
        }
        public virtual bool Factory_default_performe(FactoryDefaultType factory_default_type, bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            // The single parameter byte is the enum's value; the ids are random, and the
            // acknowledge is matched on them.
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Factory_default", GlobalVariables.DeviceType.Robot), 0, 0, new List<byte> { (byte)factory_default_type }));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        public virtual void Robot_connector_keep_alive(int parameter_id = 0)
        {
            // A Miscellaneous request with one parameter byte naming the keep-alive.
            this.Robot_send_miscellaneous(parameter_id, new List<byte>() { (byte)GlobalVariables.RobotMiscellaneousParameterType.External_communication_alive });
        }
        public virtual void Robot_reset_sleep_counter(int parameter_id = 0)
        {
            // Same request with no parameter bytes, so only the parameter id follows the packet
            // ids.
            this.Robot_send_miscellaneous(parameter_id, new List<byte>());
        }
        public virtual void Robot_get_user_messages()
        {
             this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("user_message", GlobalVariables.DeviceType.Robot), 0, 0));
        }
        public virtual int Get_bit_test_id( string test_name) { return 0; }
        public virtual void Robot_get_telemetry()
        {
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Telemetry", GlobalVariables.DeviceType.Robot), 0, 0));
        }
        public virtual bool Reset(bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Reset", GlobalVariables.DeviceType.Robot), 0, 0));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        /// <summary>
        /// Always waits, returning false when no acknowledge with the request's ids arrives in
        /// time.
        /// </summary>
        public virtual bool Dummy(int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Dummy", GlobalVariables.DeviceType.Robot)));
            return Wait_for_acknowledge(max_waiting_time);
        }
        public virtual void Robot_get_special_information(int type) { }
        public virtual bool Robot_get_rom_crc(bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            // Reset before sending, so an earlier CRC answer cannot satisfy this wait. True with
            // waiting means a nonzero CRC arrived in time.
            Get_rom_crc_reset_event.Reset();
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("rom_memory_test", GlobalVariables.DeviceType.Robot), 0, 0));
            if (wait_for_ack)
                return Get_rom_crc_reset_event.WaitOne(max_waiting_time);
            else
                return true;
        }

        public virtual bool Robot_get_eeprom_string(int string_id, bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            Byte[] string_id_bytes = GlobalFunctions.Convert_short_value_to_byte_array((short)string_id);
            Requested_string_id = string_id;
            // The ids are fixed as 70 and the string id's second byte; since the first is nonzero,
            // they are never replaced with random ids, and the acknowledge is matched on them.
            // Requested_string_id is set first, so the answer lands in the right slot.
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_string_get", GlobalVariables.DeviceType.Robot), 70, string_id_bytes[1], null, string_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        public virtual void Robot_get_analog_data()
        {
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("A2d", GlobalVariables.DeviceType.Robot), 0, 0));
        }

        public virtual void Robot_get_eeprom_param(int param_id)
        {
            // Set before sending because the answer is stored at this index without any id check.
            Requested_eeprom_param_index = param_id;
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_param_get", GlobalVariables.DeviceType.Robot), 0, 0, null, param_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id));
        }
        /// <summary>
        /// The payload is the first and last parameter ids, two bytes each. The caller picks which
        /// range message to send, and the answer is matched on the ids recorded for that message
        /// id.
        /// </summary>
        public virtual bool Robot_get_eeprom_params(int api_msg_id, short param_id_first, short param_id_last, bool get_defaults = false, bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            List<Byte> param_id_range = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            param_id_range.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last));
            this.Robot_packet_send(Robot_prepare_packet_to_send(api_msg_id, 0, 0, param_id_range));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        public virtual void Robot_get_eeprom_default_param(int param_id)
        {
            Requested_eeprom_param_index = param_id;
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_param_get_default", GlobalVariables.DeviceType.Robot), 0, 0, null, param_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id));
        }
        public virtual void Robot_get_eeprom_params_default(short param_id_first, short param_id_last)
        {
            List<Byte>  param_id_range = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            param_id_range.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last));
            // Sent with random ids; only the answer whose ids match this request fills the slot.
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("eeprom_default_params_get", GlobalVariables.DeviceType.Robot), 0, 0, param_id_range, 0, (byte)EepromParameterBitmap.bitmap_type_fixed_id));
        }
        public virtual bool Robot_send_miscellaneous(int parameter_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Miscellaneous", GlobalVariables.DeviceType.Robot), 0, 0, parameters, parameter_id));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        /// <summary>
        /// Returns the packet that was sent. When waiting fails, it returns a one-byte zero array
        /// instead, so the caller can tell by the length.
        /// </summary>
        public virtual byte[] Robot_send_api_message(int message_id, List<byte> parameters = null, int parameter_id = 0, byte bitmap = 0, bool wait_for_ack = false, int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            byte[] packet_to_send = this.Robot_prepare_packet_to_send(message_id, 0, 0, parameters, parameter_id, bitmap);
            this.Robot_packet_send(packet_to_send);
            if (wait_for_ack)
            {
                if (Wait_for_acknowledge(max_waiting_time) == false)
                {
                    return new byte[1];
                }
            }
            return packet_to_send;
        }
        public virtual void Robot_start_bit(byte bit_test_type, string test_name, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3) { }
        public virtual void Robot_start_bit(byte bit_test_type, int test_id, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3) { }
        public virtual bool Robot_set_eeprom_param(int param_id, UInt32 param_value, bool wait_for_ack = false, int max_waiting_time = 1000)
        {
            // The value goes as the four bytes Convert_long_value_to_byte_array gives, after the
            // parameter id and the fixed-id bitmap byte.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_param_set", GlobalVariables.DeviceType.Robot), 0, 0, GlobalFunctions.Convert_long_value_to_byte_array(param_value).ToList(), param_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;

        }
        /// <summary>
        /// The payload is a length byte followed by the ASCII bytes of the text; Encoding.ASCII
        /// turns non-ASCII characters into '?'. The method always waits 500 ms for the acknowledge.
        /// </summary>
        public virtual bool Robot_set_eeprom_string(int param_id, string param_value)
        {
            List<Byte> parameters = new List<byte>();
            List<Byte> string_bytes = new List<byte>();
            string_bytes = Encoding.ASCII.GetBytes(param_value.ToCharArray()).ToList();
            parameters.Add((Byte)string_bytes.Count);
            foreach (Byte character in string_bytes)
                parameters.Add(character);
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("eeprom_string_set", GlobalVariables.DeviceType.Robot), 0, 0, parameters, param_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id));
            if (Wait_for_acknowledge(GlobalVariables.MaxWaitingTime500) == false) return false;
            else
                return true;
        }

        public virtual void Robot_get_debug_misc_bitmap(int parameter_id = 0)
        {
            // Requested_eeprom_param_index is not set here, so the answer is stored at the index
            // of the last single parameter requested.
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_param_get", GlobalVariables.DeviceType.Robot), 0, 0, null, parameter_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id));
        }
        public virtual void Robot_set_debug_misc_bitmap(UInt32 param_value, int parameter_id = 0)
        {
            Robot_set_eeprom_param(parameter_id, param_value);
        }
        public virtual void Robot_fake_button_press(byte button_index)
        {
            // Two parameter bytes: the button index and the fixed-id bitmap value.
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Fake_button_press", GlobalVariables.DeviceType.Robot), 0, 0, new List<byte>() { button_index, (byte)EepromParameterBitmap.bitmap_type_fixed_id }));
        }
        public virtual void Final_test_enable()
        {
            this.Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Final_test_enable", GlobalVariables.DeviceType.Robot), 0, 0));
        }
        public virtual void Robot_response_init()
        {
            // Clears the displayed acknowledge ids; the set of acknowledged keys is not touched.
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = 0;
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[1].parameter = 0;
        }
        public virtual void Mow_motors_enable(short time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction) { }
        public virtual void Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm) { }
        /// <summary>
        /// The safety byte and the direction travel in the two packet id positions, followed by the
        /// PWM and two zero bytes. The safety byte always has bit 2 set from the controller type,
        /// so its ids are never randomised. The first matching button combination picks the
        /// direction; with no button pressed, the direction stays 0xFF and PWM is sent as 0.
        /// </summary>
        public virtual void Remote_control_enable(bool mow_enable, bool down_enable,
            bool up_enable, bool right_enable, bool left_enable)
        {

            int controller_type = 1;
            byte remote_control_safety_indication = 0;
            byte direction_degree_byte = 0xFF;
            byte pwm_byte = 100;//0x64;
            byte mow_type = (mow_enable == true ? (byte)1 : (byte)0);

            if (up_enable && right_enable)
                direction_degree_byte = 22;
            else if (up_enable && left_enable)
                direction_degree_byte = 157;
            else if (down_enable && right_enable)
                direction_degree_byte = 67;
            else if (down_enable && left_enable)
                direction_degree_byte = 112;
            else if (up_enable)
                direction_degree_byte = 0;
            else if (right_enable)
                direction_degree_byte = 45;
            else if (left_enable)
                direction_degree_byte = 135;
            else if (down_enable)
                direction_degree_byte = 90;

            if (direction_degree_byte == 0xFF)
                pwm_byte = 0;

            // Bit 1 is mow, bit 2 the controller type, and bits 3 and up the counter. With mow on
            // and counter 5: 2 + 4 + 40 = 46.
            remote_control_safety_indication |= (Byte)(mow_type << 1);
            remote_control_safety_indication |= (byte)(controller_type << 2);
            remote_control_safety_indication |= (byte)(Remote_control_safety_counter << 3);

            List<Byte> parameters = new List<Byte>() { pwm_byte, 0, 0 }; // PWM, 0,0

            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("remote_control", GlobalVariables.DeviceType.Robot), remote_control_safety_indication, direction_degree_byte, parameters));

            // The counter wraps from 14 back to 0, so it always fits in bits 3 to 6.
            ++Remote_control_safety_counter;
            if (Remote_control_safety_counter >= 15)
                Remote_control_safety_counter = 0;
        }
        public virtual void Robot_automatic_operation(List<byte> parameters)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Automatic_operation", GlobalVariables.DeviceType.Robot), 0, 0, parameters));
        }

        /// <summary>
        /// Sends eight bytes as external data: day, month, the two year bytes, day of week (Sunday
        /// is 0), hour, minute and a format byte. In the format byte, bit 0 is set unless the short
        /// time pattern is exactly "HH:mm", and bit 1 unless the short date pattern is exactly
        /// "dd/MM/yyyy". A culture using "h:mm tt" and "M/d/yyyy" gives 0x03.
        /// </summary>
        public virtual void Set_robot_date_time()
        {
            Byte[] date_and_time = new Byte[8];
            date_and_time[0] = (Byte)DateTime.Now.Day;
            date_and_time[1] = (Byte)DateTime.Now.Month;
            date_and_time[2] = GlobalFunctions.Convert_short_value_to_byte_array((short)DateTime.Now.Year)[0];
            date_and_time[3] = GlobalFunctions.Convert_short_value_to_byte_array((short)DateTime.Now.Year)[1];
            date_and_time[4] = (Byte)DateTime.Now.DayOfWeek;
            date_and_time[5] = (Byte)DateTime.Now.Hour;
            date_and_time[6] = (Byte)DateTime.Now.Minute;
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern == "HH:mm")//24H format
                date_and_time[7] = 0x00;
            else
                date_and_time[7] = 0x01;
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern == "dd/MM/yyyy")
                date_and_time[7] = (Byte)(date_and_time[7] | 0x00);
            else
                date_and_time[7] = (Byte)(date_and_time[7] | 0x02);
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("external_data", GlobalVariables.DeviceType.Robot), 0, 0,
                date_and_time.ToList(), Manager.Get_index_of_enum_value("ExternalDataType", "current_date_and_time"), 0));
        }
        /// <summary>
        /// The base class names no eeprom parameters, strings, miscellaneous items or messages;
        /// each getter returns a new empty dictionary.
        /// </summary>
        public virtual Dictionary<int, string> Get_eeprom_param_names() { return new Dictionary<int, string>(); }
        public virtual Dictionary<int, string> Get_eeprom_string_names() { return new Dictionary<int, string>(); }
        public virtual Dictionary<int, string> Get_miscellaneous_names() { return new Dictionary<int, string>(); }
        public virtual Dictionary<int, string> Get_api_messages_names() { return new Dictionary<int, string>(); }

        #endregion
        #region Local functions
        /// <summary>
        /// The base Robot_set_eeprom_param, called without waiting, returns true, so the result
        /// depends on whether Manager's stored value for the parameter already equals new_value.
        /// </summary>
        public bool Update_eeprom(int parameter_id, Int64 new_value)
        {
            bool return_value = Robot_set_eeprom_param(parameter_id, (UInt32)new_value);
            Int64 eeprom_value = Manager.Get_robot_eeprom_parameter_value_by_index((short)parameter_id);
            return (return_value && eeprom_value == new_value);
        }
        public virtual void Erase_operation_log()
        {

        }
        public virtual void Erase_battery_run_time_log()
        {

        }
        public GlobalVariables.ConnectionType Get_robot_connection_type()
        {
            return Robot_connection_type;
        }
        public bool Wait_for_uart_connection(int max_waiting_time)
        {
            // Reset first, so only a UART packet that arrives after the call counts. The Bluetooth
            // wait below does the same.
            uart_connection_type.Reset();
            if (uart_connection_type.WaitOne(max_waiting_time) == false) return false;
            else
                return true;
        }
        public bool Wait_for_ble_connection(int max_waiting_time)
        {
            ble_connection_type.Reset();
            if (ble_connection_type.WaitOne(max_waiting_time) == false) return false;
            else
                return true;
        }
        /// <summary>
        /// Waits for the acknowledge of the last packet this thread prepared. Under the set's lock
        /// it tries to take the thread's key; while the key is absent, it waits for the time left.
        /// If it is woken at 120 ms of 500 by another acknowledge, it waits up to 380 ms more.
        /// Taking the key removes it, so one acknowledge satisfies only one wait. Math.Max keeps
        /// the timeout from going negative, and Monitor.Wait returns false when it runs out.
        /// </summary>
        public virtual bool Wait_for_acknowledge(int max_waiting_time = GlobalVariables.MaxWaitingTime500)
        {
            Acknowledge_recived = false;
            Stopwatch waited = Stopwatch.StartNew();
            lock (Acknowledged_packet_ids)
                while (!Acknowledged_packet_ids.Remove(Awaited_acknowledge_ids))
                    if (!Monitor.Wait(Acknowledged_packet_ids, Math.Max(0, max_waiting_time - (int)waited.ElapsedMilliseconds))) return false;
            Acknowledge_recived = true;
            return true;
        }
        #endregion
        /// <summary>
        /// Sent as the bitmap byte of eeprom requests; every eeprom request built in this class
        /// uses bitmap_type_fixed_id.
        /// </summary>
        public enum EepromParameterBitmap
        {
            bitmap_type_eeprom_index = 0xFF,
            bitmap_type_fixed_id = 0xFE,
            bitmap_type_bitmap_bit_0 = 0x01,
            bitmap_type_bitmap_bit_1 = 0x02,
            bitmap_type_bitmap_bit_2 = 0x04,
            bitmap_type_bitmap_bit_3 = 0x08,
            bitmap_type_bitmap_bit_4 = 0x10,
            bitmap_type_bitmap_bit_5 = 0x20,
            bitmap_type_bitmap_bit_6 = 0x40,
            bitmap_type_bitmap_bit_7 = 0x80
        }
    }
}

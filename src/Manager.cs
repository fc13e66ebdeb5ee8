using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using Newtonsoft.Json;


namespace Server
{
    public static partial class Manager
    {
        #region CONSTANT
        public const int TIME_FOR_ROBOT_RESPONSE = 200;
        /// <summary>
        /// This "short" timeout is longer than TIME_FOR_ROBOT_RESPONSE (500 ms against 200 ms),
        /// despite its name. It is also the pause after a remote session opens; the long one is the
        /// wait before a remote session is opened and the per-write timeout in Load_robot_settings.
        /// </summary>
        public const int SHORT_TIME_FOR_ROBOT_RESPONSE = 500;
        public const int LONG_TIME_FOR_ROBOT_RESPONSE = 1000;
        /// <summary>
        /// Upper bound for robot_lost_connection_count, the counter of consecutive failed connection
        /// checks.
        /// </summary>
        public const int MAX_LOST_CONNECTION_TO_ROBOT = 7;
        private const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME = 2000;
        private const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS = 2000;
        private const int ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME = 100;
        private const int ROBOT_CONNECTOR_KEEP_ALIVE_DEFAULT_TIME = 10000;
        private const int ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME = 60000;
        private const int ROBOT_TELEMETRY_DEFAULT_TIME = 200;
        private const int ROBOT_ANALOG_DATA_DEFAULT_TIME = 200;
        private const int ROBOT_GET_MESSAGES_DEFAULT_TIME = 5000;
        /// <summary>
        /// Set by Set_project_type; it picks which server lists, tables and local folder are
        /// configured.
        /// </summary>
        public static GlobalVariables.ProjectType Project_type;

        /* Background Thread - parameters */
        private static GlobalVariables.BackgroundThreadState Background_thread_state; // Flag the shows that Database thread are run. Not connected when start
        private static GlobalVariables.BackgroundThreadState Async_background_thread_state; // The next state a step asks for, taken over at the end of the pass
        private static List<GlobalVariables.BackgroundThreadState> Unhandled_background_thread_state;
        private static int Background_thread_state_max_retry;
        private static GlobalVariables.BackgroundThreadState Background_thread_checked_state; // The state the previous pass checked
        private static string Start_application_date_time; // Saving the time when the application start;
        /// <summary>
        /// De-duplication list for general notifications. Clear_notification creates it anew, and
        /// the send methods skip any text it already holds.
        /// </summary>
        private static List<string> Notification_messages; // Notification messages for the user
        private static List<string> Log_file_messages; // Display logfile in monitor
        private static string App_name; // The App_name From Db

        /* Robot Devices API */
        public static GlobalVariables.DealerInfoType Dealer_info; // Dealer information
        public static DeviceTypeAPI[] Devices;
        public static GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType,
                                                       GlobalVariables.RobotType,
                                                       List<GlobalVariables.ApiMessageCommandType>> Api_messages;
        public static RobotAPI              Robot_api; // Script that hold robot api
        /// <summary>
        /// Shared description of the connected robot. The update check reads it and, when it finds
        /// a matching version row, also writes the CRC, memory size, download path and
        /// configuration into it.
        /// </summary>
        public static GlobalVariables.RobotConfigurationInfo Robot_info; // Robot information
        public static AteAPI                Ate_api;
        public static DockingStationAPI     Docking_station_api;
        public static MultimeterAPI         Multimeter_api;
        public static Stopwatch             Debuger_stopwatch; // Used when we start Debug but not add TS

        /*************************************/
        /******* THREAD DECLERATION **********/
        /*************************************/
        private static Thread Connection_handler_thread;
        private static Thread Background_tasks_handler_thread;

        /* Thread control */
        private static ManualResetEvent Robot_connection_thread_pause_event; // If thread is stop get in (We want to start)
        private static ManualResetEvent Robot_background_thread_pause_event; // If thread is stop get in (We want to start)
        private static ManualResetEvent Client_up_pause_event; // True if client is up
        public static AutoResetEvent Close_app_auto_reset_event; // Close all the timers when we close the app

        public static bool Wait_for_user_response;

        /* Bit Polling */
        public static bool Wait_for_bit_result;
        public static bool Is_bit_test;

        /* Search robot mode */
        private static GlobalVariables.SearchRobotComPortMode Search_mode;
        // Held while the search mode and its port list are set together
        private static readonly object Search_mode_lock = new object();

        /* Check Ftp connection */
        public static int Check_ftp_connection_timeout; // valid values from 0 to 5
        /// <summary>
        /// Upper bound for Check_ftp_connection_timeout, whose valid range is 0 to 5.
        /// </summary>
        private const int MAX_FTP_CONNECTION_TIMEOUT = 5;

        /* Mail Functions */
        public static List<GlobalVariables.MailConfigurationType> Mails_configuration;       // Holds all the mail configurations as defined in the server_settings.json file
        public static GlobalVariables.MailConfigurationType Selected_mail_configuration;     // Holds the selected configuration as defined in the server_settings.json file - this is determined by a random algorithm
        public static MailAPI Send_feedback_mail_api; // Script that hold mail functions
         
        /* Database API */
        public static DatabaseAPI Database_api; // Script that hold Database functions

        /* Location Address */
        public static string Application_local_folder_path;
        /// <summary>
        /// Base prefix that Get_Software_Update_Event puts in front of each version row's relative
        /// path to build the download location.
        /// </summary>
        public static string Http_server_folder_path;
        public static string Ftp_server_folder_path;

        /* Database Param */
        private static List<GlobalVariables.DbTablesType> Db_tables;
        /// <summary>
        /// Ordered server lists: the first entry is the main line and later entries are backups,
        /// each carrying the status text reported when that line is used.
        /// </summary>
        private static List<GlobalVariables.HttpParamType> Http_server_dns_list;
        private static List<GlobalVariables.FtpParamType> Ftp_server_dns_list;
        private static List<GlobalVariables.SqlParamType> Sql_server_dns_list;
        private static GlobalVariables.SqlParamType Local_sql_server_path;

        private static List<string> Folders_to_download_from_remote_server;
        public static Dictionary<string, string> Remote_server_files_to_download;

        public static bool Stm_files_exist; // Init in the file section - in the Constructor
        public static bool Local_db_tamplates_exist; // Init in the file section - in the Constructor

        private const int RENEW_COMMUNICATION_RETRY_MAX = 3;
        private const int RENEW_COMMUNICATION_TIME_INTERVAL = 30000; // in miliseconds
        /// <summary>
        /// Get_Software_Update_Event queries the mainboard version service only while this is true.
        /// </summary>
        public static bool Network_connection = false;           // Holding the status of the network connection. This can be aquire by calling Manager.Check_network_connection() which should be done before any communication operation
        public static bool Work_offline;                 // Determines whether the application should attempt to communicate over the network - this is set during application start-up and determined by the Configuration/Settings.json file
                                                         // If not Network_connection  it will poll every RENEW_COMMUNICATION_TIME_INTERVAL (30 seconds) and test the network connection - during which will also attempt to get any updates. 
        public static int Renew_communication_retry;
        public static bool Remote_files_server_connection;
        public static bool Remote_sql_server_connection;
        public static bool Local_sql_server_connection;
        private static Stopwatch Renew_network_communication_stopwatch;


        public static List<GlobalVariables.LocalDatabaseBackupType> Remote_sql_server_tables_to_backup;


        /*********************************/
        /***** DEBUG MODE VARIABLES ******/
        /*********************************/
        /* Excel */
        private static ExcelAPI Debug_excel; // Save exel
        private static DataTable Debug_user_selection_table; // Save all the user parameters that need to show
        private static Dictionary<string, int> Sheets_name;
        public static List<GlobalVariables.DebugInfoType> Debug_selection_data_to_save; // Save the data that we display in the debug selected window
        public static bool Excel_file_empty;
        public static bool Enable_excel_file;
        public static bool Debug_auto_start_enable, Debug_show_raw_data_window, Debug_show_selection_window, Debug_show_graph_window;

        /* Text File Variebles */
        public static string Debug_file_name; // Debug file name
        /// <summary>
        /// Both writers are opened in append mode by Set_project_type, so runs add to the same
        /// files rather than replacing them.
        /// </summary>
        private static StreamWriter Debug_file; // This must be a stream writter because we update only raw data - also in the debug window
        private static StreamWriter Unfiltered_debug_file;
        private static string software_version_local_full_path;
        public static string last_mainboard_serial;

        /* Messages list */
        /// <summary>
        /// Per-category de-duplication lists for robot user messages, system failures and stop
        /// reasons, reset together by Clear_notification.
        /// </summary>
        private static List<string> Robot_messages;
        private static List<string> Robot_system_failures;
        private static List<string> Robot_stop_reasons;
        #endregion
        #region Member Variables

        /* Control Threads */
        /// <summary>
        /// Remote_access sets this false while it swaps the connection type and sets it back to
        /// true afterwards.
        /// </summary>
        public static bool Search_robot_enable = true;                  // true - mark that we start search robot com port
        public static bool Robot_connector_keep_alive_enable;    // true - will be able to keep robot alive
        public static bool Robot_reset_sleep_counter_enable;     // true - will be able to reset robot sleep protection
        public static bool Robot_connection_enable;              // true - This will enable continue check connection with robot
        public static bool Robot_telemetry_enable;               // true - will give information about charging station and battery
        public static bool Robot_analog_data_enable;             // true - will give analog voltages
        public static bool Robot_get_eeprom_params_enable;       // true - will give eeprom params from robot
        public static bool Robot_get_eeprom_strings_enable;      // true - will give eeprom strings from robot
        public static bool Robot_get_setting_enable;             // true - will give all robot params
        public static bool Robot_get_debug_enable;               // true - will give DEBUG information from robot - THIS IS FOR DEBUG ONLY
        public static bool Robot_get_messages_enable;                   // true - will give info about msg (only when we open the msg window)

        /* Check Connection time */
        public static int Robot_Check_connection_time; // Default value is DEFAULT_TIME
        public static int Robot_connector_keep_alive_time; // Default value is DEFAULT_TIME
        public static int Robot_reset_sleep_counter_time; // Default value is DEFAULT_TIME
        public static int Robot_get_messages_time; // Default value is DEFAULT_TIME
        public static int Robot_telemetry_time; // Default value is DEFAULT_TIME
        public static int Robot_analog_data_time; // Default value is DEFAULT_TIME

        /* Sleep Mode*/
        public static bool Robot_sleep_mode_enable;

        /* Debug Enable */
        public static uint robot_debug_bitmap;
        private static List<string> Search_robot_com_ports;

        /* Stop parameters - for debug */
        private static int robot_lost_connection_count;

        /**************************/
        /* Timer variables */
        private static Stopwatch check_connection_stopwatch;              // For check if robot is in COM port
        private static Stopwatch keep_alive_connector_connection_stopwatch;// Keep Connector alive
        private static Stopwatch reset_sleep_counter_stopwatch;            // Reser sleep counter flag
        private static Stopwatch telemetry_connection_stopwatch;           // For check Telemetry data
        private static Stopwatch analog_reading_connection_stopwatch;      // For getting analog reading (check Battery Voltage)
        private static Stopwatch get_robot_messages_stopwatch;             // Used in the Message window
        #endregion

        #region Manager functions

        /*******************************/
        /***** MANAGER FUNCTIONS *******/
        /*******************************/
        static Manager()
        {
            // Start the manager threads
            Connection_handler_thread = new Thread(() => Connection_handler())
            {
                IsBackground = true,
                Name = "Manager connection thread"
            };
            // Both worker threads start before any of the fields below are set, so their loops
            // must tolerate null events, stopwatches and APIs during the first moments of the
            // static constructor.
            Connection_handler_thread.Start();

            Background_tasks_handler_thread = new Thread(() => Background_tasks_handler())
            {
                IsBackground = true,
                Name = "Manager Background thread"
            };
            Background_tasks_handler_thread.Start();

            Project_type = GlobalVariables.ProjectType.Robotools;
            App_name = string.Empty;
            // This timestamp also becomes the default Debug_file_name further down. The dots and
            // underscore keep it usable as a file name, for example "2020.01.31_13.05.07.1234".
            Start_application_date_time = DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss.ffff");
            Log_file_messages = new List<string>();

            // Thread control
            Robot_connection_thread_pause_event = new ManualResetEvent(true);
            // Left signalled, so the background thread is not held here at start-up.
            // Robot_enable_get_settings sets it again to wake the thread.
            Robot_background_thread_pause_event = new ManualResetEvent(true);
            // Created signalled and then reset at once, so the connection thread begins paused
            // until Robot_enable_periodic_communication(true) sets it.
            Robot_connection_thread_pause_event.Reset();
            Client_up_pause_event = new ManualResetEvent(true);
            Close_app_auto_reset_event = new AutoResetEvent(true);
            // The close event is created signalled and then reset at once, so no close request is
            // pending at start.
            Close_app_auto_reset_event.Reset();
            // The client-up event starts reset and stays unsignalled until something reports the
            // client as up.
            Client_up_pause_event.Reset();

            // Timers
            check_connection_stopwatch = new Stopwatch();
            keep_alive_connector_connection_stopwatch = new Stopwatch();
            reset_sleep_counter_stopwatch = new Stopwatch();
            telemetry_connection_stopwatch = new Stopwatch();
            analog_reading_connection_stopwatch = new Stopwatch();
            Debuger_stopwatch = new Stopwatch();
            Renew_network_communication_stopwatch = new Stopwatch();
            get_robot_messages_stopwatch = new Stopwatch();

            Stm_files_exist = true;
            Local_db_tamplates_exist = true;

            // Control threads
            Search_robot_enable = false;
            Robot_connector_keep_alive_enable = false;
            Robot_reset_sleep_counter_enable = false;
            Robot_connection_enable = false;
            Robot_get_eeprom_params_enable = false;
            Robot_get_eeprom_strings_enable = false;
            Robot_get_setting_enable = false;
            Robot_get_debug_enable = false;
            Robot_get_messages_enable = false;

            Search_mode = GlobalVariables.SearchRobotComPortMode.all_ports;
            Remote_server_files_to_download = new Dictionary<string, string>();
            Remote_sql_server_tables_to_backup = new List<GlobalVariables.LocalDatabaseBackupType>();
            Renew_communication_retry = 0;

            // Default times
            Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
            Robot_connector_keep_alive_time = ROBOT_CONNECTOR_KEEP_ALIVE_DEFAULT_TIME;
            Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;
            Robot_telemetry_time = ROBOT_TELEMETRY_DEFAULT_TIME;
            Robot_analog_data_time = ROBOT_ANALOG_DATA_DEFAULT_TIME;
            robot_lost_connection_count = 0;
            last_mainboard_serial = null;

            Clear_notification();
            Excel_file_empty = true;
            Debug_file_name = Start_application_date_time;
            Check_ftp_connection_timeout = 0;
            robot_debug_bitmap = 0;

            // Devices
            Api_messages = new GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType,
                                                                GlobalVariables.RobotType,
                                                                List<GlobalVariables.ApiMessageCommandType>>();
            // The array length is the largest DeviceType value. An enum member whose value equals
            // that maximum falls outside the array, so Devices is only indexable by values below
            // it. For example, a maximum of 4 gives indexes 0 to 3.
            Devices = new DeviceTypeAPI[Enum.GetValues(typeof(GlobalVariables.DeviceType)).Cast<int>().Max()];
            Robot_info = new GlobalVariables.RobotConfigurationInfo();

            Wait_for_user_response = true;
            Wait_for_bit_result = false;
            Is_bit_test = false;
            Search_robot_com_ports = new List<string>();

            // Local files and settings; the folders come first, the log file is in one of them
            Validate_local_Folders();
            Check_for_user_setting_exist();
            Load_dealer_info();
            GlobalVariables.Server_settings = Get_server_settings_info();
            GlobalVariables.Languages_dictionary = new Dictionary<GlobalVariables.TranslationRowType, string>();
            GlobalVariables.New_translation_keys = new List<GlobalVariables.TranslationRowType>();
        }

        /// <summary>
        /// A check_connection_time of -1 picks a default period from the connection state, 0
        /// queries the robot type once instead of setting a period, and any other value is used as
        /// the period in milliseconds. Disabling does not stop the stopwatch.
        /// </summary>
        public static void Robot_check_connection(bool check_connection_enable, int check_connection_time = -1)
        {
            // Save enable
            Robot_connection_enable = check_connection_enable;

            // Start stopwatch if needed
            if (check_connection_enable)
                check_connection_stopwatch.Start();
            
            // If no value is given set time to 2000 or 100 according to robot state
            if (check_connection_time == -1)
            {
                // Robot_api is only dereferenced when Robot_info.Is_connected is true, so the
                // disconnected path works before any robot API has been created.
                if (Robot_info.Is_connected)
                {
                    // Check how the robot connect in order to know if we on remote access mode
                    if (Robot_api.Get_robot_connection_type() == GlobalVariables.ConnectionType.Http_client)
                    {
                        // The remote-access constant currently equals the local one (2000 ms). The
                        // branch keeps them separately tunable.
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS;
                    }
                    else
                    {
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
                    }
                }
                else
                {
                    // Robot not connected
                    Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME;
                }
            }
            // 0 set value to none
            else if (check_connection_time == 0)
            {
                // With 0, the robot type is cleared only when the robot does not answer with a
                // type within 500 ms. Robot_Check_connection_time keeps its previous value.
                if (Robot_get_type(true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE) == GlobalVariables.RobotType.None)
                {
                    Set_robot_type(GlobalVariables.RobotType.None);
                }
            }
            else
            {
                Robot_Check_connection_time = check_connection_time;
            }
        }

        /// <summary>
        /// The parameter name is inverted relative to its effect: true sets the pause event and so
        /// lets the connection thread run, and false blocks it.
        /// </summary>
        public static void Robot_enable_periodic_communication(bool robot_communication_disable)
        {
            if(robot_communication_disable)
                Robot_connection_thread_pause_event.Set();
            else
                Robot_connection_thread_pause_event.Reset();
        }

        /// <summary>
        /// A time of 0 sends a single keep-alive immediately with argument 0 and leaves the stored
        /// period unchanged.
        /// </summary>
        public static void Robot_enable_keep_alive(bool connector_keep_alive_enable, int connector_keep_alive_time = -1)
        {
            // Save enable
            Robot_connector_keep_alive_enable = connector_keep_alive_enable;

            // Start stopwatch if needed
            if (connector_keep_alive_enable)
                keep_alive_connector_connection_stopwatch.Start();

            // If -1 set to default
            if (connector_keep_alive_time == -1)
                Robot_connector_keep_alive_time = ROBOT_CONNECTOR_KEEP_ALIVE_DEFAULT_TIME;
            else if (connector_keep_alive_time == 0)
                Robot_api.Robot_connector_keep_alive(0);
            else
                Robot_connector_keep_alive_time = connector_keep_alive_time;
        }

        /// <summary>
        /// A time of 0 sends a single sleep-counter reset immediately and leaves the stored period
        /// unchanged.
        /// </summary>
        public static void Robot_reset_sleep_counter(bool reset_sleep_enable, int reset_sleep_time = -1)
        {
            // Save enable
            Robot_reset_sleep_counter_enable = reset_sleep_enable;

            // Start stopwatch if needed
            if (reset_sleep_enable)
                reset_sleep_counter_stopwatch.Start();

            // If -1 set to default
            if (reset_sleep_time == -1)
                Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;
            else if (reset_sleep_time == 0)
                Robot_api.Robot_reset_sleep_counter(0);
            else
                Robot_reset_sleep_counter_time = reset_sleep_time;
        }

        /// <summary>
        /// A null enable leaves the current enable state unchanged, so only the time is applied. A
        /// time of 0 requests telemetry once, synchronously on the caller's thread.
        /// </summary>
        public static void Robot_enable_telemetry(bool? telemetry_enable = null, int telemetry_time = -1)
        {
            // Save enable
            if (telemetry_enable != null)
            {
                Robot_telemetry_enable = (bool)telemetry_enable;
                if ((bool)telemetry_enable)
                    telemetry_connection_stopwatch.Start();
            }

            // If -1 set to default
            if (telemetry_time == -1)
                Robot_telemetry_time = ROBOT_TELEMETRY_DEFAULT_TIME;
            else if (telemetry_time == 0)
                Get_robot_telemetry();
            else
                Robot_telemetry_time = telemetry_time;
        }

        /// <summary>
        /// A time of 0 performs one synchronous analog read on the caller's thread, which can block
        /// for up to 200 ms.
        /// </summary>
        public static void Robot_enable_analog_data(bool analog_data_enable, int analog_data_time = -1)
        {
            // Save enable
            Robot_analog_data_enable = analog_data_enable;

            // Start stopwatch if needed
            if (analog_data_enable)
                analog_reading_connection_stopwatch.Start();

            // If -1 set to default
            if (analog_data_time == -1)
                Robot_analog_data_time = ROBOT_ANALOG_DATA_DEFAULT_TIME;
            else if (analog_data_time == 0)
                Get_robot_analog_data();
            else
                Robot_analog_data_time = analog_data_time;
        }

        /// <summary>
        /// The flag is cleared again by Get_robot_settings, but only when strings, defaults and
        /// values all succeed. Otherwise the request stays pending.
        /// </summary>
        public static void Robot_enable_get_settings()
        {
            Robot_get_setting_enable = true;
            Background_thread_state = GlobalVariables.BackgroundThreadState.Get_settings;
            Robot_background_thread_pause_event.Set();
        }

        /// <summary>
        /// The bitmap is only sent while a robot is connected. When disabling, both bitmap words
        /// are sent as 0.
        /// </summary>
        public static void Robot_debug_enable(bool robot_get_debug_enable, bool send_bitmap_to_robot = true)
        {
            // Save enable
            Robot_get_debug_enable = robot_get_debug_enable;

            if(Robot_info.Is_connected)
            {
                if(send_bitmap_to_robot)
                {
                    if(robot_get_debug_enable)
                        Set_robot_debug_misc_bitmap(robot_debug_bitmap);
                    else
                        Robot_api.Robot_set_debug_misc_bitmap(0, 0);
                }
            }
        }

        /// <summary>
        /// Here 0 is tested before -1: 0 fetches user messages once without changing the period,
        /// and -1 restores the 5000 ms default.
        /// </summary>
        public static void Robot_get_user_messages_enable(bool? robot_get_user_messages_enable = null, int get_user_messages_time = -1)
        {
            // Set enable only if we got the parameter
            if (robot_get_user_messages_enable != null)
            {
                Robot_get_messages_enable = (bool)robot_get_user_messages_enable;
                if ((bool)robot_get_user_messages_enable)
                    get_robot_messages_stopwatch.Start();
            }

            if (get_user_messages_time == 0)
                Robot_api.Robot_get_user_messages();
            else if (get_user_messages_time == -1)
                // Set to default time
                Robot_get_messages_time = ROBOT_GET_MESSAGES_DEFAULT_TIME;
            else
            {
                Robot_get_messages_time = get_user_messages_time;
            }
        }
        /*********************************/
        /* GET ROBOT INFORMATION FUNCIONS */
        /*********************************/
        public static string Get_robot_eeprom_string_value_by_id(int parameter_id)
        {
            // This reads the cached response of the last string fetch and does not query the
            // robot. parameter_id must be a valid index into that response.
            return Robot_api.Response_info[Get_api_message_id("Eeprom_string_get")].api_parameters[parameter_id].parameter_string;
        }

        public static long Get_robot_eeprom_parameter_value_by_index(short param_index,
                                                                     bool get_default = false)
        {
            // Two attempts of up to 200 ms each. A return of -1 means no reply, so a stored value
            // of -1 cannot be told apart from failure.
            if(Get_robot_eeprom_parameter_by_index(param_index, 2, get_default))
            {
                return RobotAPI.Requested_eeprom_param_value;
            }
                
            return -1;
        }
        
        public static bool Get_robot_eeprom_parameter_by_index(short param_index,
                                                               int max_retries = 2, 
                                                               bool get_default = false)
        {
            bool received_success = false;

            // A max_retries of 0 or less sends no request and returns false.
            while (!received_success && max_retries > 0)
            {
                Robot_api.Eeprom_params_received.Reset();
                //get default from robot
                if (get_default)
                    Robot_api.Robot_get_eeprom_default_param(param_index);
                else
                    Robot_api.Robot_get_eeprom_param(param_index);

                if (Robot_api.Eeprom_params_received.WaitOne(TIME_FOR_ROBOT_RESPONSE))
                {
                    // The name lookup falls back to an empty string, so a parameter without a
                    // known name still publishes its event.
                    string param_name = (Get_robot_eeprom_param_names().ContainsKey(param_index))  
                                         ? Get_robot_eeprom_param_names()[param_index]
                                         : "";
                    Publish(new Events.EepromParameterResponseEvent(param_index,
                                                                    RobotAPI.Requested_eeprom_param_value,
                                                                    param_name: param_name));

                    received_success = true;
                    break;
                }
                max_retries--;
            }
            return received_success;
        }

        public static bool Get_robot_eeprom_parameters(bool get_default_params = false, 
                                                       short first_param_index = 0,
                                                       short last_param_index = -1,
                                                       int max_retries = 20,
                                                       int wait_for_param_recive = TIME_FOR_ROBOT_RESPONSE)
        {
            bool success = true;
            short number_of_params_received = 0;
            // The index of the last parameter, inclusive. The loop below expects last - first + 1
            // values.
            short resolved_last_param_index = last_param_index;
            int retry = max_retries;

            Add_line_to_log_file("Get EEprom Param", "Start");

            // Get last_string_index (if -1 -> We get it from robot)
            if (last_param_index == -1)
            {
                Robot_api.Api_params_returned.Reset();
                Robot_miscellaneous("eeprom_param_id_number", new List<byte>());
                if (Robot_api.Api_params_returned.WaitOne(Manager.SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    resolved_last_param_index = (short)Robot_api.Response_info[Get_api_message_id("Miscellaneous")].
                                                            api_parameters[Get_index_of_enum_value("MiscellaneousEepromParameterType",
                                                            "eeprom_param_number")].parameter;
                    GlobalVariables.Number_of_eeproms_in_robot = resolved_last_param_index;
                }
                else
                {
                    // When the robot gives no count within 500 ms, the highest EepromParameterId
                    // value is used as the last index instead.
                    resolved_last_param_index = (short)Get_max_value_of_enum("EepromParameterId");
                }
            }
            int command_id = Get_api_message_id("eeprom_params_get");
            if (get_default_params)
            {
                command_id = Get_api_message_id("eeprom_default_params_get");
            }

            // Get all the eeprom params from robot
            while (number_of_params_received < resolved_last_param_index - first_param_index + 1 && retry != 0)
            {
                // Max Params that eeprom can send from one package is 35
                short packet_last_param_index = (short)Math.Min(number_of_params_received + 35, resolved_last_param_index);

                Robot_api.Eeprom_params_received.Reset();
                Robot_api.Robot_get_eeprom_params(command_id, 
                                                  (short)(first_param_index + number_of_params_received), 
                                                  packet_last_param_index,
                                                  get_default_params);
                Add_line_to_log_file("Get EEprom Parameters", $"Param Number {number_of_params_received}");
                if (Robot_api.Eeprom_params_received.WaitOne(Manager.SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    // Element 0 of the response holds the count of values it carries. The values
                    // themselves start at element 1.
                    int number_of_params_in_response = (int)Robot_api.
                                                            Response_info[command_id].
                                                            api_parameters[0].parameter;

                    if (Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type == GlobalVariables.ConnectionType.Http_client)
                    {
                        string api_string = "Get EEprom " + (get_default_params ? "Default Param: " : "Param: ");
                        Publish(new Events.RemoteAccessEvent(Robot_api.Communication_device.Is_open(), "", 0, "", true, api_string + $"{packet_last_param_index}\\{resolved_last_param_index}",
                                                             eeprom_count:resolved_last_param_index, recived_eeprom_index:packet_last_param_index));
                    }

                    // A short packet still counts as progress but also uses up one retry, so
                    // repeated short packets can end the loop early.
                    if (number_of_params_in_response < (packet_last_param_index - number_of_params_received))
                    {
                        retry--;
                    }

                    // Save all the param values in the eeprom param values list
                    for (int parameter_index = 0; parameter_index < number_of_params_in_response; parameter_index++)
                    {
                        var parameter_value = (int)Robot_api.Response_info[command_id].api_parameters[parameter_index + 1].parameter;

                        //save in the eeprom_param_values dictionary - the parameter ID is first_param_index + number_of_params_received + parameter_index
                        var index = GlobalVariables.Eeprom_param_values.FindIndex(x => x.Parameter_id ==
                                                                                       first_param_index + number_of_params_received + parameter_index);

                        // Values with an ID that is not present in Eeprom_param_values are dropped
                        // silently, though they still count as received.
                        if (index != -1)
                        {
                            if (get_default_params)
                            {
                                GlobalVariables.Eeprom_param_values[index].Parameter_default_value = parameter_value;
                            }
                            else
                            {
                                GlobalVariables.Eeprom_param_values[index].Parameter_value = parameter_value;
                            }
                        }
                    }
                    number_of_params_received += (short)number_of_params_in_response; // Number getting mix value acurding to array
                    // A 20 ms pause (1000 / 50) between packets lets the robot refill its serial
                    // output before the next request.
                    Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE / 50); // We wait because the robot get all the data and putting it in the Serial port buffer
                }
                else
                {
                    retry--;
                }
            }

            // Success requires at least last - first + 1 values. For example, indexes 0 to 99 need
            // 100 values, and 99 or fewer is a failure.
            if (number_of_params_received <= resolved_last_param_index - first_param_index)
                success = false;
            Add_line_to_log_file("Get EEprom String", $"Get Param Finish - {success}");
            return success;
        }

        /***************************/
        /* GET SELECTOR INFORMATION FUNCTION */
        /*************************/
        private static void Get_robot_settings(int wait_for_param_receive = TIME_FOR_ROBOT_RESPONSE,
                                               int wait_for_string_receive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            GlobalVariables.Received_all_robot_settings = false;

            // The first publish carries Received_all_robot_settings = false and a final flag of
            // true, which announces that a fetch is in progress.
            Publish(new Events.EepromParametersResponseEvent(Robot_api.Response_info,
                                                             GlobalVariables.Eeprom_param_values,
                                                             GlobalVariables.Received_all_robot_settings,
                                                             true,
                                                             true));


            Thread.Sleep(30); // Wait between each command 30 ms
            // The order is strings, then defaults, then current values, then saving the user
            // setting, with 30 ms gaps between commands.
            bool string_success = Get_robot_eeprom_strings(0, -1, wait_for_string_receive);

            Thread.Sleep(30); // Wait between each command 30 ms
            bool ee_default_success = Get_robot_eeprom_parameters(true, 0, -1, 20, wait_for_param_receive);

            Thread.Sleep(30); // Wait between each command 30 ms
            bool ee_success = Get_robot_eeprom_parameters(false, 0, -1, 20, wait_for_param_receive);

            Thread.Sleep(30); // Wait between each command 30 ms
            // The save result does not affect Received_all_robot_settings.
            Save_user_setting();

            if (string_success && ee_success && ee_default_success)
            {
                GlobalVariables.Received_all_robot_settings = true;
                Robot_get_setting_enable = false;
            }

            Publish(new Events.EepromParametersResponseEvent(Robot_api.Response_info,
                                                             GlobalVariables.Eeprom_param_values,
                                                             GlobalVariables.Received_all_robot_settings,
                                                             true,
                                                             false));
        }

        private static void Get_robot_analog_data()
        {
            Robot_api.Api_params_returned.Reset();
            Robot_api.Robot_get_analog_data();
            // A timeout is ignored here, so the event may be published with the previous response
            // data.
            Robot_api.Api_params_returned.WaitOne(TIME_FOR_ROBOT_RESPONSE);

            Publish(new Events.AnalogDataResponseEvent(Robot_api.Response_info,
                                                       GlobalVariables.Analog_data_dictionary));
        }

        public static long Get_robot_telemetry_by_index(int index, bool send_new_request_to_robot = false)
        {
            // If send_new_request_to_robot == true -> we wants to renew all the Telemetry Parameters by request Telemetry from the robot
            if (send_new_request_to_robot)
            {
                int retry = 0;
                // Up to 10 telemetry requests of up to 500 ms each, about 5 s at worst. After
                // that, -1 is returned, which can clash with a real value of -1.
                while (retry < 10 && !Get_robot_telemetry())
                {
                    retry++;
                }
                if (retry == 10)
                    return -1;
            }

            // Without a new request, this returns the cached value from the last telemetry
            // response.
            return Robot_api.Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;
        }

        public static bool Get_robot_telemetry()
        {
            if (Robot_info.Is_connected)
            {
                Robot_api.Api_params_returned.Reset();
                Robot_api.Robot_get_telemetry();
                if (Robot_api.Api_params_returned.WaitOne(Manager.SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    // The test ID is taken from the telemetry slot named by the dictionary key
                    // "software_version_test_id". That key must exist, or the lookup throws.
                    Robot_info.Software_test_id = (int) Robot_api.Response_info[(int)Virtual_Robot.ApiMessageId.Telemetry].
                                                              api_parameters[GlobalVariables.Telemetry_data_dictionary["software_version_test_id"]].parameter;
                    Publish(new Events.TelemetryResponseEvent(Robot_api.Response_info, GlobalVariables.Telemetry_data_dictionary));
                    return true;
                }
                else
                    return false;
            }
            return false;
        }

        private static bool Get_robot_eeprom_strings(int first_string_index = 0,
                                                     int last_string_index = -1,
                                                     int wait_for_string_receive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            int counter;
            Add_line_to_log_file("Get EEprom String", "Start");

            bool success = true;

            // Get last_string_index (if -1 -> We get it from robot)
            if (last_string_index == -1)
            {
                last_string_index = Get_max_value_of_enum("EepromStringId");
            }

            // Get all the eeprom string from robot
            for (counter = first_string_index; counter <= last_string_index; counter++)
            {
                int retry = 4;
                Robot_api.Api_params_returned.Reset();
                Robot_api.Robot_get_eeprom_string(counter);
                Add_line_to_log_file("Get EEprom String", $"Get String Number {counter}");
                // A string counts as received only when the event fires and the reported ID
                // matches the requested one, which rejects late replies for earlier strings. There
                // are up to 4 resends per string.
                while ((!Robot_api.Api_params_returned.WaitOne(wait_for_string_receive) || Robot_api.Received_string_id != counter) && retry-- > 0)
                {
                    Add_line_to_log_file("Get EEprom String", $"Get String Number {counter} - Retry");
                    Robot_api.Api_params_returned.Reset();
                    Robot_api.Robot_get_eeprom_string(counter);
                }
                if (Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type == GlobalVariables.ConnectionType.Http_client)
                {
                    Publish(new Events.RemoteAccessEvent(Robot_api.Communication_device.Is_open(), "", 0, "", true,
                                                         $"Recive EEprom Strings: {counter}/{last_string_index}", last_string_index, counter));
                }

                // retry goes below 0 only when the answer to the fourth resend did not come either
                if (retry < 0) success = false;
                
            }

            // The serial numbers are read from the cached responses even after a failure or a
            // partial range, so they may be stale.
            Robot_info.Robot_serial_number =
                Robot_api.Response_info[Get_api_message_id("Eeprom_string_get")].
                                           api_parameters[GlobalVariables.Eeprom_string_dictionary
                                                         ["API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER"]].parameter_string;
            Robot_info.Mainboard_serial_number =
                Robot_api.Response_info[Get_api_message_id("Eeprom_string_get")].
                                           api_parameters[GlobalVariables.Eeprom_string_dictionary
                                                         ["API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER"]].parameter_string;

            Publish(new Events.EepromStringResponseEvent(Robot_api.Response_info, 
                                                         GlobalVariables.Eeprom_string_dictionary,
                                                         success));
            Add_line_to_log_file("Get EEprom String", $"Get String Finish - {success}");
            return success;
        }

        public static GlobalVariables.RobotConfigurationInfo Get_robot_info()
        {
            if (Robot_info.Is_connected)
                return Robot_info;

            return null;
        }

        public static int Get_robot_configuration()
        {
            return Robot_info.Robot_configuration;
        }

        public static void Get_robot_debug_misc_bitmap()
        {
            
            Robot_api.Robot_get_debug_misc_bitmap();
        }

        public static int Get_api_message_id(string name, GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            // This resolves the nested "ApiMessageId" enum of the device's API class by
            // reflection. It throws if the device slot is null or the name is not a member of that
            // enum. GetHashCode on an enum returns its underlying value.
            return (int)Enum.Parse(Type.GetType(Devices[device_type.GetHashCode()].GetType().FullName + "+ApiMessageId"), name);
        }

        public static string Get_api_message_id(int value, GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            // Returns null when the value has no name in the device's ApiMessageId enum.
            return Enum.GetName(Type.GetType(Devices[device_type.GetHashCode()].GetType().FullName + "+ApiMessageId"), value);
        }

        public static Dictionary<int, string> Get_robot_eeprom_param_names()
        {
            return Robot_api.Get_eeprom_param_names();
        }

        public static Dictionary<int, string> Get_robot_eeprom_string_names()
        {
            return Robot_api.Get_eeprom_string_names();
        }

        public static Dictionary<int, string> Get_robot_miscellaneous_names()
        {
            return Robot_api.Get_miscellaneous_names();
        }

        public static Dictionary<int, string> Get_robot_api_messages_names()
        {
            return Robot_api.Get_api_messages_names();
        }

        /// <summary>
        /// Robot types without a case here return an empty list.
        /// </summary>
        public static List<string> Get_robot_bits(GlobalVariables.RobotType robot_type)
        {
            List<string> robot_bit_list = new List<string>();

            switch (robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                    foreach (RsAPI.BitNormalType bit_normal in System.Enum.GetValues(typeof(RsAPI.BitNormalType)))
                    {
                        robot_bit_list.Add(bit_normal.ToString());
                    }
                    break;
                case GlobalVariables.RobotType.RC_robot:
                    foreach (RcAPI.BitNormalType bit_normal in System.Enum.GetValues(typeof(RcAPI.BitNormalType)))
                    {
                        robot_bit_list.Add(bit_normal.ToString());
                    }
                    break;
                case GlobalVariables.RobotType.RX_robot:
                    foreach (RxAPI.BitNormalType bit_normal in System.Enum.GetValues(typeof(RxAPI.BitNormalType)))
                    {
                        robot_bit_list.Add(bit_normal.ToString());
                    }
                    break;
            }
            return robot_bit_list;
        }

        public static bool Get_robot_debug_enable()
        {
            return Robot_get_debug_enable;
        }

        /*******************************/
        /* SET SELECTOR INFORMATION FUNCTION */
        /*******************************/
        public static bool Set_robot_eeprom_param(int param_id, uint param_value, 
                                                  bool wait_for_ack = false, int max_waiting_time = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            return  Robot_api.Robot_set_eeprom_param(param_id, 
                                                     param_value, 
                                                     wait_for_ack, 
                                                     max_waiting_time);
        }
        
        public static bool Set_robot_eeprom_string(int eeprom_string_id, string eeprom_string_value)
        {
            if (Robot_api.Robot_set_eeprom_string(eeprom_string_id, eeprom_string_value))
            {
                // After a successful write, the same string is read back so the cache and the
                // published event reflect what the robot stored.
                Get_robot_eeprom_strings(eeprom_string_id, eeprom_string_id);

                return true;
            }

            return false;
        }

        public static void Set_robot_date_time()
        {

            Robot_api.Set_robot_date_time();
            if (Robot_info.Robot_type == GlobalVariables.RobotType.RC_robot)
            {
                // The 200 ms pause (1000 / 5) gives the RC robot time to apply the date before the
                // cancel button press clears its message.
                Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE / 5);
                byte send_button = (byte)Get_index_of_enum_value("RobotButtonsIndex", "button_stop_cancel");
                // We need to send button to RC robot so mechanical message will dissapear        
                Robot_fake_button_press(send_button);
            }
        }

        public static void Set_debug_parameters(bool? start_debug = null, bool? add_debug_timestamp = null,
                                                  bool? debug_selection_enable = null, bool? debug_graph_enable = null, bool clear_all = false)
        {
            // Debug enable is applied even while Robot_api is null. The other flags are skipped in
            // that case.
            if (start_debug != null)
                Robot_debug_enable((bool)start_debug);
            if (Robot_api != null && add_debug_timestamp != null)
                Robot_api.Add_timestamp = (bool)add_debug_timestamp;
            if (Robot_api != null && debug_selection_enable != null)
                Robot_api.Debug_selection_enable = (bool)debug_selection_enable;
            if (Robot_api != null && debug_graph_enable != null)
                Robot_api.Debug_graph_enable = (bool)debug_graph_enable;
            // Clear all Selected debug parameters
            if (clear_all)
            {
                var Debug_parameters = GlobalVariables.Debug_info_Table.FindAll(current_debug_type => current_debug_type.Robot_type == Robot_info.Robot_type &&
                                                                                              current_debug_type.Debug_data.Where(x => x.Show_param).Count() != 0);
                foreach (var parameter in Debug_parameters)
                {
                    foreach (var debug_param in parameter.Debug_data.FindAll(current_param => current_param.Show_param))
                    {
                        debug_param.Show_param = false;
                    }
                }

            }
        }

        public static void Add_debug_raw_data_filter(string start_with = null, int? index = null, bool? is_enable = null, bool? clear_all = null)
        {
            if (start_with != null)
                Robot_api.Debug_Raw_data_filter = start_with;
            if (index != null)
                Robot_api.Debug_Raw_data_index_filter[(int)index] = (bool)is_enable;
            // Clear all Filters
            if (clear_all == true)
            {
                Robot_api.Debug_Raw_data_filter = "";
                Robot_api.Debug_Raw_data_index_filter = new List<bool>();
            }
        }

        #endregion

    }
}

/*
 * Keeps the robot link and the server link alive from two endless loops. Connection_handler either
 * searches for a robot over each registered device's serial ports or HTTP, or, once a robot is
 * connected, runs the periodic robot jobs, each paced by its own stopwatch.
 * Background_tasks_handler waits for Client_up, then runs a state machine of server jobs. Each job
 * hands the next state over through Async_background_thread_state, and
 * Background_thread_state_is_valid limits how long a state may repeat. Set_robot_type is where
 * found and lost robots meet: it swaps Robot_api, updates Devices and Robot_info, and publishes
 * change events. Check_network_connection sets the connection flags both loops read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using Server;
using Server.Events;
using Server.API;

namespace Server
{
    public static partial class Manager
    {
        //---------------------------
        //Testing to change parameters
        //---------------------------
        public static string Get_testing_param_to_change(int api_message_id, GlobalVariables.ApiMessageCommandType Selected_api_message)
        {
            // Each entry pairs a list of byte positions (range1) with the byte values written
            // there (range2). byte_position runs across all parameters, so positions follow one
            // another in the order of Selected_api_message.Parameters.
            List<GlobalVariables.DBComplexStringParse> list_commands = new List<GlobalVariables.DBComplexStringParse>();
            GlobalVariables.DBComplexStringParse complex_param;
            int byte_position = 0;

            // Example: parameters Byte, Short, Long give positions [0], [1,2] and [3..6], so
            // byte_position ends at 7 and the Long's bytes land after the Short's.
            foreach (GlobalVariables.ApiMessageParameterType parameter_type in Selected_api_message.Parameters)
            {
                // A new entry for each parameter, so the ranges of one parameter never mix with
                // the next.
                complex_param = new GlobalVariables.DBComplexStringParse();
                switch (parameter_type.Type)
                {
                    case GlobalVariables.ApiMessageParameterType.ParameterType.Byte:
                        {
                            // A Byte takes one position, and its value is stored as it is.
                            complex_param.range1.Add(byte_position++);
                            complex_param.range2.Add(parameter_type.Calculated_value);
                            break;
                        }
                    case GlobalVariables.ApiMessageParameterType.ParameterType.Short:
                        {
                            // A Short takes two positions, advanced before the value bytes are
                            // added, so range1 and range2 stay the same length.
                            for (int i = 0; i < 2; i++)
                            {
                                complex_param.range1.Add(byte_position++);
                            }
                            // The value is cast to short, so a Calculated_value outside the short
                            // range is cut to its low 16 bits before it is split. The two bytes
                            // are added in the order the converter returns them.
                            byte[] short_byte = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_type.Calculated_value);
                            complex_param.range2.Add(short_byte[0]);
                            complex_param.range2.Add(short_byte[1]);
                            break;
                        }

                    // A Long takes four positions.
                    case GlobalVariables.ApiMessageParameterType.ParameterType.Long:
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                complex_param.range1.Add(byte_position++);
                            }
                            // The value is cast to uint before it is split, so a negative
                            // Calculated_value becomes its 32-bit unsigned form.
                            byte[] long_bytes = GlobalFunctions.Convert_long_value_to_byte_array((uint)parameter_type.Calculated_value);
                            complex_param.range2.Add(long_bytes[0]);
                            complex_param.range2.Add(long_bytes[1]);
                            complex_param.range2.Add(long_bytes[2]);
                            complex_param.range2.Add(long_bytes[3]);
                            break;
                        }
                }

                // One entry is added per parameter, even for a type with no case here. Such an
                // entry has empty ranges and does not advance byte_position.
                list_commands.Add(complex_param);
            }
            // The per-parameter position/value pairs are turned into a single string for the
            // caller.
            return GlobalFunctions.Convert_db_complex_list_to_string(list_commands);
        }
    
        /// <summary>
        /// 
        /// Start connection handler thread
        /// 
        /// This thread will be running all the time in the background 
        /// 
        /// Connection handler thread is responsible for search a robot and check the robot communtation
        /// 
        /// Container communition - telemetry information, user massage's
        /// 
        /// Robot communtation - telemetry information
        /// 
        /// </summary>
        private static void Connection_handler()
        {
            // There is no exit; the thread lives as long as the process.
            while(true)
            {
                // Blocks here until the event is signalled. Close_com_port resets it, which holds
                // this whole loop, search and periodic jobs alike, while the port is closed.
                Robot_connection_thread_pause_event.WaitOne(Timeout.Infinite);

                // Two modes: searching for a robot, or, with one connected, running the timed
                // robot jobs. After either one, the offline reconnect check at the bottom runs.
                if (Search_robot_enable == true)
                {
                    // Every non-null device is searched with its own connection type until the
                    // robot is found. Null slots are devices that were never added.
                    foreach (DeviceTypeAPI api in Devices)
                    {
                        // Search_robot_enable is checked again for each device, so once one device
                        // finds the robot the rest of this pass is skipped.
                        if (api == null || Search_robot_enable == false)
                        {
                            continue;
                        }

                        switch (api.Connection_type)
                        {
                            case GlobalVariables.ConnectionType.Serial_port:
                                {
                                    // First time search a robot
                                    lock (Search_mode_lock)
                                    {
                                        // In all_ports mode the port list is rebuilt on every
                                        // pass, so a newly plugged port is seen and recently used
                                        // ports are tried first. In singel_port mode the list left
                                        // by Find_robot or by an earlier hit is used as it is.
                                        if (Search_mode == GlobalVariables.SearchRobotComPortMode.all_ports)
                                        {
                                            Get_Comport_list();
                                        }
                                    }

                                    foreach (string com_port_name in Search_robot_com_ports)
                                    {
                                        try
                                        {
                                            // RobotType.None means nothing answered as a robot on
                                            // this port; the next port is tried.
                                            GlobalVariables.RobotType robot_type = Robot_api.Find_robot(com_port_name);
                                            if (robot_type != GlobalVariables.RobotType.None)
                                            {
                                                // Mark for can stop thr seach robot while is in PC app loop
                                                Search_mode = GlobalVariables.SearchRobotComPortMode.singel_port;
                                                // Narrowed to the port that answered. After a later
                                                // loss, the search then probes only this port until
                                                // Find_robot is called with "Auto".
                                                Search_robot_com_ports = new List<string> { com_port_name };

                                                // Must run before Start_robot_communication, since
                                                // it may replace Robot_api, and the start sequence
                                                // talks through Robot_api.
                                                Set_robot_type(robot_type, com_port_name);
                                                
                                                Start_robot_communication();

                                                // Leaves the port loop. Search_robot_enable is now
                                                // false, so the device loop skips the remaining
                                                // devices.
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A port that throws clears the robot state and keeps
                                            // search on; the foreach goes on to the next port in
                                            // the same pass.
                                            Set_robot_type(GlobalVariables.RobotType.None);

                                            Search_robot_enable = true;
                                            Robot_info.Is_connected = false;

                                            Catch_exception(ex, "Connection_handler", 1881, "");
                                        }
                                    }
                                    break;
                                }
                            case GlobalVariables.ConnectionType.Http_client:
                                {  
                                    try
                                    {
                                        // HTTP has no port name, so an empty string is passed.
                                        GlobalVariables.RobotType robot_type = Robot_api.Find_robot("");
                                        // Called even for None. That clears the robot state, turns
                                        // search back on and publishes, so a failed HTTP probe is
                                        // retried on the next pass.
                                        Set_robot_type(robot_type);

                                        
                                        if (robot_type != GlobalVariables.RobotType.None)
                                        {
                                            // Search is turned off before the start sequence, so
                                            // the next pass of this loop goes to the periodic
                                            // jobs.
                                            Search_robot_enable = false;

                                            // The HTTP start sequence is done here in place of
                                            // Start_robot_communication: connection check, sleep
                                            // counter reset, one telemetry request, then a
                                            // settings read.
                                            Robot_check_connection(true, -1);
                                            Robot_reset_sleep_counter(true, 0);

                                            Robot_api.Robot_get_telemetry();
                                            Thread.Sleep(30);
                                            Get_robot_settings(2000,2000);
                                            // Cleared after the read, so the Get_settings
                                            // background state does not read the settings a second
                                            // time.
                                            Robot_get_setting_enable = false;

                                            // robot_debug_bitmap is not read in this branch. The
                                            // published value is whatever was last stored, for
                                            // example by Start_robot_communication.
                                            Publish(new EepromParameterResponseEvent(
                                                (short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"),
                                                    (int)robot_debug_bitmap,
                                                    "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"));
                                        }
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        Set_robot_type(GlobalVariables.RobotType.None);

                                        Search_robot_enable = true;
                                        Robot_info.Is_connected = false;

                                        Catch_exception(ex, "Connection_handler", 1916, "");
                                    }
                                    break;
                                }
                        }
                    }
                    
                }
                else
                {
                    // =====================================================================
                    // Robot telemetry
                    // =====================================================================

                    if (Robot_telemetry_enable &&
                        telemetry_connection_stopwatch.ElapsedMilliseconds >= Robot_telemetry_time)
                    {
                        // Restarted before the request, so each period is measured from the start
                        // of one request to the start of the next, not from when the reply
                        // arrives.
                        telemetry_connection_stopwatch.Restart();

                        Get_robot_telemetry();
                    }

                    if (Robot_analog_data_enable)
                    {
                        // Same pattern for each job below: it runs when its enable flag is set and
                        // its own stopwatch has passed its interval.
                        if (analog_reading_connection_stopwatch.ElapsedMilliseconds >= Robot_analog_data_time)
                        {
                            analog_reading_connection_stopwatch.Restart();
                            Get_robot_analog_data();
                        }
                    }
                  
                    // =====================================================================
                    // Robot Check Connection
                    // =====================================================================

                    if (Robot_connection_enable &&
                        check_connection_stopwatch.ElapsedMilliseconds >= Robot_Check_connection_time)
                    {
                        check_connection_stopwatch.Restart();
                        
                        // The check interval is also passed as the wait. A None answer does not
                        // drop the robot at once; Robot_lost_connection first retries.
                        if (Robot_get_type(true, Robot_Check_connection_time) == GlobalVariables.RobotType.None)
                        {
                            Robot_lost_connection();
                        }
                    }
                    
                    // =====================================================================
                    // Robot Connector keep alive
                    // =====================================================================
                    
                    if (Robot_connector_keep_alive_enable &&
                        keep_alive_connector_connection_stopwatch.ElapsedMilliseconds >= Robot_connector_keep_alive_time)
                    {
                        keep_alive_connector_connection_stopwatch.Restart();

                        // Keep-alive goes straight to the current Robot_api with no reply handling
                        // here.
                        Robot_api.Robot_connector_keep_alive();
                    }

                    // =====================================================================
                    // Robot Reset Sleep Counter
                    // =====================================================================

                    if (Robot_sleep_mode_enable == false &&
                        Robot_reset_sleep_counter_enable &&
                        reset_sleep_counter_stopwatch.ElapsedMilliseconds >= Robot_reset_sleep_counter_time)
                    {
                        reset_sleep_counter_stopwatch.Restart();

                        Robot_api.Robot_reset_sleep_counter();
                        // The log line records the reset interval together with the battery state
                        // read from telemetry.
                        Add_line_to_log_file("Reset Sleep Counter",
                            "Sleep Counter - " +
                            Robot_reset_sleep_counter_time.ToString() +
                            ", battery State - " +
                            Get_robot_telemetry_by_index(
                                Get_index_of_enum_value("TelemetryIndex", "battery_state"), true));
                    }
                    
                    // =====================================================================
                    // Robot get messages from robot
                    // ===================================================================== 

                    if (Robot_get_messages_enable &&
                        get_robot_messages_stopwatch.ElapsedMilliseconds >= Robot_get_messages_time)
                    {
                        get_robot_messages_stopwatch.Restart();

                        // User messages are requested on their own timer, independent of
                        // telemetry.
                        Robot_api.Robot_get_user_messages();
                    }
                    
                }

                // Only offline mode, with a local database and no remote servers, retries from
                // here. Check_network_connection restarts the same stopwatch when it enters
                // offline mode, so the first retry waits a full interval.
                if (!Network_connection && Work_offline)
                {
                    if (Renew_network_communication_stopwatch.ElapsedMilliseconds >= RENEW_COMMUNICATION_TIME_INTERVAL)
                    {
                        // Restarted before the check, so a slow or failing check still waits one
                        // interval before the next try.
                        Renew_network_communication_stopwatch.Restart();

                        // Calling the function that check network connection and build the database.
                        // A failed table load is logged and published there, then rethrown: this
                        // endless loop goes on.
                        try
                        {
                            Check_network_connection();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
/// <summary>
/// 
/// This thread will be exite when calling to Exit function
/// 
/// This function is responsible for :
/// 
/// 1) Upload files to container
/// 2) Upload temporary log file to container
/// 3) Download data base from container
///  
/// </summary>
        public static async void Background_tasks_handler()
        {   
            // Wait to pc app pulse that it is up (need to set get url address)
            Client_up_pause_event.WaitOne(Timeout.Infinite);
            // Enalbe Periodic Communication
            Robot_enable_periodic_communication(true);
            // State machine. Background_thread_state is the state run on this pass. A step picks
            // the next one by writing Async_background_thread_state, which is promoted at the
            // bottom of the loop. Other code can also set Background_thread_state directly.
            while(true)
            {

                // Any exception in a state is logged by the catch below, and the loop goes on to
                // the state bookkeeping.
                try
                {
                    // =====================================================================
                    // Running all background task  
                    // =====================================================================  

                    switch(Background_thread_state)
                    {
                        case GlobalVariables.BackgroundThreadState.Start:
                            // Idle until a caller sets the state it needs and wakes the thread
                            Robot_background_thread_pause_event.WaitOne();
                            // Reset after waking, so the next pass through Start waits for a new
                            // Set.
                            Robot_background_thread_pause_event.Reset();
                            break;

                        // =====================================================================
                        // Search robot
                        // ===================================================================== 
                        case GlobalVariables.BackgroundThreadState.Search_robot_configuration:
                                // Runs only while connected and without a configuration. Once
                                // Find_robot_configuration succeeds, the validator stops accepting
                                // this state and it falls back to Start.
                                if (Robot_info.Is_connected == true &&
                                    Robot_info.Robot_configuration_recived == false)
                                {
                                    Robot_info.Robot_configuration_recived = Find_robot_configuration();
                                    break;
                                }
                            break;

                        // =====================================================================
                        // Get settings from robot
                        // =====================================================================    
                            
                        case GlobalVariables.BackgroundThreadState.Get_settings:
                            if (Robot_get_setting_enable)
                            {
                                // Settings are read only when a robot change asked for them. The
                                // flag is cleared afterwards so later passes do nothing.
                                Get_robot_settings(2000, 2000);
                                Robot_get_setting_enable = false;
                            }
                            break;
                        // =====================================================================
                        // Attemmpting to recover network connection
                        // ===================================================================== 

                        case GlobalVariables.BackgroundThreadState.Renew_network_connection:
                            // Check if the connection recovered
                            // Network connection not recovered
                            if (Network_connection == false &&
                                Renew_communication_retry < RENEW_COMMUNICATION_RETRY_MAX)
                            {

                                // Nothing is published on success, since Check_network_connection
                                // publishes its own server state. If it throws, the increment
                                // below is skipped and the exception reaches this loop's catch.
                                if (!Check_network_connection())
                                    // Calling the function to generate an event to update data model
                                    Publish(new ReneweNetworkCommunicationResponseEvent(false));
                                
                                // Each failed pass uses one retry. The validator keeps this state
                                // only while the count is below RENEW_COMMUNICATION_RETRY_MAX.
                                Renew_communication_retry++;
                            }
                            // Network connection recovered
                            else if(Renew_communication_retry < RENEW_COMMUNICATION_RETRY_MAX)
                            {
                                Renew_communication_retry = 5;

                                // After a reconnect the chain runs on: translations, then files,
                                // templates, database backup and STM files.
                                Async_background_thread_state = GlobalVariables.BackgroundThreadState.Insert_new_traslations;
                            }
                        break;

                        // =====================================================================
                        // Check if there new traslations to insert 
                        // ===================================================================== 
                        case GlobalVariables.BackgroundThreadState.Insert_new_traslations:

                            // The three calls must stay in this order, because the insert uses the
                            // maximum index the first call stores. Example: a stored maximum of
                            // 120 makes the new keys start at 121.
                            if(Remote_sql_server_connection == true && GlobalVariables.New_translation_keys.Count > 0)
                            {
                                // 1) Find last translation index
                                Database_api.CS_Database_api_Sql_server_get_last_max_index(GlobalVariables.TranslationRequestType.All_languges, GlobalVariables.Application_id.ToString());

                                // 2) Insert new translation keys and empty values
                                Database_api.CS_Database_api_Sql_server_insert_new_language_translation_key(
                                        GlobalVariables.TranslationRequestType.All_languges,
                                        GlobalVariables.Application_id.ToString(),
                                        DatabaseAPI.languages_translation_max_indexes["TranslationRequestType.All_languges"] + 1);

                                // 3) Inset new translation and get max translation index
                                Database_api.CS_Database_api_Sql_server_get_all_traslation();
                            }
                            
                            // Moves on to downloads whether or not anything was inserted.
                            Async_background_thread_state = GlobalVariables.BackgroundThreadState.Download_files;
                            break;

                        // =====================================================================
                        // Check if there files to download
                        // ===================================================================== 
                        case GlobalVariables.BackgroundThreadState.Download_files:

                            // Runs only with a file server and queued downloads. If a download
                            // throws, the queue is not cleared and Async is not set, so the
                            // validator keeps this state and it is tried again on later passes.
                            if (Remote_files_server_connection == true && Remote_server_files_to_download.Count() > 0)
                            {
                                // Each key is a remote source and its value is the local target
                                // path. The whole queue is cleared only after every entry has
                                // been downloaded.
                                foreach (string remote_path in Remote_server_files_to_download.Keys)
                                {
                                     DownloadDirectory(remote_path, Remote_server_files_to_download[remote_path]);
                                }

                                // Cleared only after every entry, so a failure part way through
                                // repeats the whole queue.
                                Remote_server_files_to_download.Clear();

                                // Check STM files exist localy - download from the server time
                                Remote_files_stm_folder_download_time_use = Stopwatch.StartNew();
                                // The 3 s pause is inside the measured time, so a recorded STM
                                // download time is always at least 3 s.
                                Thread.Sleep(3000);
                                Stm_files_exist = Stm_folder_is_complete(Local_files_stm_folder_path);
                                if (Stm_files_exist)
                                {
                                    // The time is recorded only when the STM folder is complete;
                                    // otherwise the previous value stays.
                                    Remote_files_stm_folder_download_time = Remote_files_stm_folder_download_time_use.Elapsed;
                                }

                                // Check temlate files exist localy - download from the server time
                                Remote_files_templates_folder_download_time_use = Stopwatch.StartNew();
                                // The template stopwatch covers only this existence check.
                                Local_db_tamplates_exist = Local_db_template_file_exists(Complete_templates_db_folder_path());
                                if (Local_db_tamplates_exist == true)
                                {
                                    Remote_files_templates_folder_download_time = Remote_files_templates_folder_download_time_use.Elapsed;
                                }

                                // Get schema from local excel file
                                if(Local_db_tamplates_exist == true)
                                {    
                                    // The schema is read from the template workbook once; a
                                    // non-empty list is kept as it is.
                                    if (Local_db_schema_list == null || Local_db_schema_list.Count == 0)
                                    {   
                                        // Get all column names from the db local temaplte
                                        Local_db_schema_list = Get_database_column_names_from_xlsx(Local_db_template_file_full_path);
                                    }
                                }
                             }
                                    
                            // Moves on to the template step whether or not files were downloaded.
                            Async_background_thread_state = GlobalVariables.BackgroundThreadState.Download_files_tamlates;
                            break;

                        // =====================================================================
                        // Check if there file tamplates to download from server
                        // ===================================================================== 

                        case GlobalVariables.BackgroundThreadState.Download_files_tamlates:
                            // Templates that are missing are downloaded and looked for again, then
                            // the Download_files step is run again in the same pass. With the
                            // templates in place the local database backup follows.
                            if(Local_db_tamplates_exist == false)
                            {
                                DownloadDirectory(Server_WEB_Templates_path, Complete_templates_db_folder_path() + "\\");
                                Local_db_tamplates_exist = Local_db_template_file_exists(Complete_templates_db_folder_path());
                                // Download_files then sets Async back to Download_files_tamlates,
                                // so while templates are missing this state repeats. The validator
                                // allows about 50 tries, then sends the thread to Start.
                                goto case GlobalVariables.BackgroundThreadState.Download_files;
                            }
                            Async_background_thread_state = GlobalVariables.BackgroundThreadState.Download_loacl_db;
                            break; 
                        // =====================================================================
                        // Check to load tables from SQL server to local DB
                        // ===================================================================== 

                        case GlobalVariables.BackgroundThreadState.Download_loacl_db:
                            // The backup runs only with remote SQL, tables queued for backup, and
                            // the one project type tested here.
                            if (Remote_sql_server_connection == true &&
                                Remote_sql_server_tables_to_backup.Count() > 0 &&
                                    Project_type == GlobalVariables.ProjectType.Robotools)
                            {
                                // 1) Backup all tables to xlsx files
                                Run_complete_backup();
                                // 2) Sync again local default tables
                                Sync_software_version_default_tables(new List<GlobalVariables.XlsxTablesType>(
                                                GlobalVariables.Xlsx_default_tables_file));
                                Async_background_thread_state = GlobalVariables.BackgroundThreadState.Download_stm_files;
                            }
                            else
                            {
                                // With nothing to back up, the STM step runs in this same pass
                                // instead of waiting for the next one.
                                Async_background_thread_state = GlobalVariables.BackgroundThreadState.Download_stm_files;
                                goto case GlobalVariables.BackgroundThreadState.Download_stm_files;
                            }
                            break;

                        // =====================================================================
                        // Check if robot found but find no robot configuration,
                        // Get the robot configuration from stm files
                        // ===================================================================== 
                        case GlobalVariables.BackgroundThreadState.Download_stm_files:

                            // Async is set only inside this branch. When the STM files already
                            // exist, the chain ends here, the validator sends the thread to Start,
                            // and Save_debug_param is not reached.
                            if (Stm_files_exist == false)
                            {
                                // Start downloading files from server
                                DownloadDirectory(Remote_files_stm_folder_path,
                                    (Local_files_stm_folder_path + "\\"));
                                // The download path goes on to the debug export.
                                Async_background_thread_state = GlobalVariables.BackgroundThreadState.Save_debug_param;
                            }

                            break;

                        // =====================================================================
                        // Save debug files
                        // ===================================================================== 
                        case GlobalVariables.BackgroundThreadState.Save_debug_param:
                            // Debug data goes to Excel only when Excel output is enabled and there
                            // is something queued. The state stays while rows remain, then the
                            // thread idles in Start.
                            if (Enable_excel_file && Debug_selection_data_to_save != null && Debug_selection_data_to_save.Count() > 0)
                            {
                                Debug_insert_into_excel(Debug_selection_data_to_save);
                            }

                            // Start in Async is never promoted, so whether the thread stays here
                            // or falls back to Start is decided by the validator.
                            Async_background_thread_state = GlobalVariables.BackgroundThreadState.Start;
                            break;

                        // =====================================================================
                        // Exit background thread
                        // ===================================================================== 
                        case GlobalVariables.BackgroundThreadState.Finish:
                            // Finish in Background_thread_state does nothing, and the validator
                            // always accepts it. The method returns only when Finish arrives
                            // through Async_background_thread_state.
                            break;
                       }

                }
                catch (Exception ex)
                {            
                     // The log entry carries this method's name and the source position from the
                     // exception's first stack frame.
                     Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, new StackTrace(ex, true).GetFrame(0).GetFileLineNumber(), "");
                }

                // =====================================================================
                // Check for exit
                // ===================================================================== 
                // Reset background task state in case no one requested it meanwhile
                if(Background_thread_state_is_valid(Background_thread_state) != true)
                {
                     Background_thread_state = GlobalVariables.BackgroundThreadState.Start;
                }

                // Only the listed states are promoted. Start in Async means no request and leaves
                // Background_thread_state as it is. Finish ends this async void method.
                switch (Async_background_thread_state)
                {
                    case GlobalVariables.BackgroundThreadState.Search_robot_configuration:
                    case GlobalVariables.BackgroundThreadState.Renew_network_connection:
                    case GlobalVariables.BackgroundThreadState.Insert_new_traslations:
                    case GlobalVariables.BackgroundThreadState.Download_files:
                    case GlobalVariables.BackgroundThreadState.Download_files_tamlates:
                    case GlobalVariables.BackgroundThreadState.Download_loacl_db:
                    case GlobalVariables.BackgroundThreadState.Download_stm_files:
                    case GlobalVariables.BackgroundThreadState.Save_debug_param:
                    case GlobalVariables.BackgroundThreadState.Get_settings:
                        Background_thread_state = Async_background_thread_state;
                        // Cleared so a request is taken up once only.
                        Async_background_thread_state = GlobalVariables.BackgroundThreadState.Start;
                        break;
                    case GlobalVariables.BackgroundThreadState.Finish:
                          return;
                }
            }
        }

        /// <summary>
        /// Retry budget for the background states. Entering a state sets its budget, and each
        /// further pass in the same state uses one. When the budget reaches 0 it is set back to 10
        /// and false is returned, which forces Start; a spent state that asked for itself again is
        /// not taken up again at its own request. Example: Search_robot_configuration allows about
        /// 20 passes.
        /// </summary>
        private static bool Background_thread_state_is_valid(GlobalVariables.BackgroundThreadState requested_state)
        {
            // The state is compared with the last one checked. A state that comes back through
            // goto or through its own request therefore counts as continuing and spends its
            // budget.
            bool entering_state = requested_state != Background_thread_checked_state;
            Background_thread_checked_state = requested_state;
            // A budget of 0 matters only for a continuing state. Entering a new state with 0 goes
            // to the switch and gets a fresh budget there.
            if (Background_thread_state_max_retry == 0 && !entering_state)
            {
                Background_thread_state_max_retry = 10;
                // A spent state that asked for itself again is not taken up again
                if (Async_background_thread_state == requested_state)
                    Async_background_thread_state = GlobalVariables.BackgroundThreadState.Start;
                return false;
            }
            else 
            {   
                // Each state is valid only while its own work remains. Budgets are 20 for the
                // configuration search, 50 for templates and the database backup, the
                // LONG_TIME_FOR_ROBOT_RESPONSE value for file downloads, and 10 for the rest.
                switch (requested_state)
                {
                    case GlobalVariables.BackgroundThreadState.Start:
                        // Start is not valid, so the caller writes Start again, which changes
                        // nothing.
                        break;
                    case GlobalVariables.BackgroundThreadState.Search_robot_configuration:
                        if(Robot_info.Is_connected &&
                                 Robot_info.Robot_configuration_recived == false)
                        {   
                            if(entering_state)
                                Background_thread_state_max_retry = 20;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Get_settings:
                        if(Robot_get_setting_enable == true)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = 10;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break; 
                    case GlobalVariables.BackgroundThreadState.Renew_network_connection:
                        if (Network_connection == false && Renew_communication_retry < RENEW_COMMUNICATION_RETRY_MAX)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = 10;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Insert_new_traslations:
                        // This check requires Network_connection, which is true only when remote
                        // files and remote SQL both connected.
                        if(Network_connection == true && GlobalVariables.New_translation_keys.Count > 0)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = 10;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Download_files:
                        if(Remote_files_server_connection == true && Remote_server_files_to_download.Count() > 0)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = LONG_TIME_FOR_ROBOT_RESPONSE;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Download_files_tamlates:
                        if(Local_db_tamplates_exist == false)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = 50;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Download_loacl_db:
                        if(Remote_sql_server_connection == true &&
                            Remote_sql_server_tables_to_backup.Count() > 0 &&
                                Project_type == GlobalVariables.ProjectType.Robotools)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = 50;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Download_stm_files:
                        if(Stm_files_exist == false)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = 10;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Save_debug_param:
                        if (Enable_excel_file && Debug_selection_data_to_save != null && Debug_selection_data_to_save.Count() > 0)
                        {
                            if(entering_state)
                                Background_thread_state_max_retry = 10;
                            else
                                Background_thread_state_max_retry--;
                            return true;
                        }
                        break;
                    case GlobalVariables.BackgroundThreadState.Finish:
                        // Finish is always valid, and its budget is set to 20 on every pass, so it
                        // never runs out.
                        Background_thread_state_max_retry = 20;
                        return true;   
                }
                // A state whose work is done returns false and leaves the budget untouched.
                return false;
            }
        }

        /// <summary>
        /// A single failed connection check does not drop the robot. This retries Robot_get_type up
        /// to MAX_LOST_CONNECTION_TO_ROBOT times and clears the robot only if every try fails. With
        /// debug enabled, each try makes up to three probes 30 ms apart, so a limit of N allows up
        /// to 3N probes.
        /// </summary>
        public static void Robot_lost_connection()
        {   

            // This is a shared counter, reset on each call; Set_robot_type also zeroes it when a
            // robot is set.
            robot_lost_connection_count = 0;
            bool robot_lost = true;
            // Wait in ms handed to Robot_get_type: 150 for serial, doubled to 300 for HTTP.
            int type_query_timeout = 150;
            
            if (Robot_api.Get_robot_connection_type() == GlobalVariables.ConnectionType.Http_client)
                type_query_timeout = 300;
            
            // Both sides of the non-short-circuit & are plain reads, so this behaves like &&: the
            // loop stops at the limit or at the first answer.
            while (robot_lost_connection_count < MAX_LOST_CONNECTION_TO_ROBOT & robot_lost == true)
            {   
                robot_lost_connection_count++;
                 // One log line per try, with the try number and the current check interval.
                 Add_line_to_log_file("Robot Lost Connection","index - " + robot_lost_connection_count + ", check connection time -" + Robot_Check_connection_time);    
                if(Get_robot_debug_enable() == false)
                {
                    if(Robot_get_type(true, type_query_timeout) != GlobalVariables.RobotType.None)
                    {
                        robot_lost = false;
                    }
                } 
                else
                {
                    for(int i = 0; i<3; i++)
                    {   
                        if(Robot_get_type(true, type_query_timeout) != GlobalVariables.RobotType.None)
                        {
                            robot_lost = false;
                            break;
                        }
                        Thread.Sleep(30);
                    }
                    
                }
                            
            }
            
            if (robot_lost == true)
            {   
                // Set_robot_type with None marks the robot disconnected, turns the search back on
                // and publishes the change.
                Set_robot_type(GlobalVariables.RobotType.None);
            }
        }

        /// <summary>
        /// Sets a found robot, or None for a lost one. It decides whether the API object must be
        /// replaced or only the connection state changed, updates Robot_info, and publishes. With a
        /// BLE connection it does nothing.
        /// </summary>
        private static void Set_robot_type(GlobalVariables.RobotType robot_type,string port_name = null)
        { 
            if (Robot_api.Get_robot_connection_type() != GlobalVariables.ConnectionType.Ble)
            {

                Boolean robot_change = false;
                Boolean robot_connection_state_changed = false;
                // A robot change is any of three cases with a known new type: a mainboard serial
                // differing from the one last set, a switch between two known types, or a type
                // other than the current Robot_api's. Example: the same RS robot coming back after
                // a loss (old type None, same serial, Robot_api already RS) is only a connection
                // state change.
                if (
                    (last_mainboard_serial != Robot_info.Mainboard_serial_number &&
                    robot_type != GlobalVariables.RobotType.None) ||
                    (robot_type != Robot_info.Robot_type && robot_type != GlobalVariables.RobotType.None &&
                        Robot_info.Robot_type != GlobalVariables.RobotType.None) ||
                    (robot_type != Robot_api.Robot_type && robot_type != GlobalVariables.RobotType.None))
                {
                    // robot_change is true only for a known type, so the None case in the switch
                    // below is never reached.
                    robot_change = true;
                }
                else if (robot_type != Robot_info.Robot_type)
                {
                    robot_connection_state_changed = true;
                }

                if (robot_change == true)
                {
                    // The new API takes its connection type from the current robot slot in
                    // Devices, so the connection kind is kept across a robot change.
                    switch (robot_type)
                    {
                        case GlobalVariables.RobotType.RS_robot:
                            Robot_api = RsAPI.Instance(Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type,port_name);
                            break;
                        case GlobalVariables.RobotType.RC_robot:
                            Robot_api = RcAPI.Instance(Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type,port_name);
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                            Robot_api = RxAPI.Instance(Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type,port_name);
                            break;
                        case GlobalVariables.RobotType.RK_robot:
                            Robot_api = RkAPI.Instance(Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type,port_name);
                            break;
                        case GlobalVariables.RobotType.None:
                            break;
                    }

                    // Update
                    Devices[(int)GlobalVariables.DeviceType.Robot] = Robot_api;
                    // The new API's port is opened before it is used, if it is not open already.
                    if (!Robot_api.Communication_device.Is_open() )
                    {
                        Robot_api.Communication_device.Open(5, false);
                    }
                    try
                    {
                        // Saving the recent-ports setting must not stop the connection, so its
                        // failures are ignored.
                        Update_setting_last_com();
                    }
                    catch(Exception e)
                    {}
                }
                else if(robot_type != GlobalVariables.RobotType.None)
                {
                    // The same API object is kept and only bound again to the port (null for
                    // HTTP).
                    Robot_api.Set_Connection_Type(Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type, port_name);
                }

                // No robot was connected, need to start the seraching the robot
                if (robot_type == GlobalVariables.RobotType.None)
                {
                    // None leaves the robot disconnected and turns the search on, so
                    // Connection_handler goes back to searching on its next pass.
                    Robot_info.Robot_type = GlobalVariables.RobotType.None;
                    Robot_info.Is_connected = false;
                    Search_robot_enable = true;   

                    //Publish event to update data model - Robot change
                    Publish(new EepromParametersResponseEvent(null,null,false,false,true));
                }
                else
                {
                    // The connection check is started, unless it is already on with the connected
                    // default interval.
                    if(!Robot_connection_enable || Robot_Check_connection_time != ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME)
                        Robot_check_connection(true,-1); 

                    // Update local values
                    Robot_info.Robot_type = robot_type;
                    Robot_info.Is_connected = true;
                    // The counter used by Robot_lost_connection is zeroed, so the next loss starts
                    // from a fresh count.
                    robot_lost_connection_count = 0;
                    Search_robot_enable = false;  
                    // The serial is stored so that the next call can spot a different mainboard as
                    // a robot change.
                    last_mainboard_serial = Robot_info.Mainboard_serial_number;

                    if(robot_change == true)
                    { 
                        // On a change, the configuration is looked up again for the new robot, and
                        // its notifications are cleared and checked again.
                        Robot_info.Robot_configuration_recived = Find_robot_configuration();
                        Clear_notification();
                        Check_for_notifications();
                        // Asked for here, read once the start of the communication is over
                        Robot_get_setting_enable = true;
                    }
                }
                
                // Listeners hear only about real changes; setting the same robot again publishes
                // nothing.
                if (robot_connection_state_changed || robot_change)
                {
                    Publish(new ConnectedRobotChangeEvent(
                        Robot_info.Robot_type,
                        Devices[(int)GlobalVariables.DeviceType.Robot].Connection_type));
                }
                
                Add_line_to_log_file("Set Robot Type","Robot type - " + Robot_info.Robot_type.ToString()+ ", robot connection state changed - " + robot_connection_state_changed.ToString() + ", robot_change - " + robot_change.ToString());
            }
        }

        /// <summary>
        ///  This function will be exucute in the first communication from pc app to server
        ///  Intialize communication and change the flage in order to start connection_handler
        /// </summary>
        /// <param name="project_type"></param>
        /// <param name="app_name"></param>
        /// <param name="version"></param>
        public static void Client_up(GlobalVariables.ProjectType project_type, string app_name, string version)
        {
            // The name is kept for later log lines, including the one at the end of this method.
            App_name = app_name;

            // Set project type
            Set_project_type(project_type);

            //Enable communication with robot based on thye project type selction
            Robot_enable_periodic_communication(true); 

            //Start thread to get messaged when pc app up
            Client_up_pause_event.Set();

            // The log line is written after the background thread has been released.
            Add_line_to_log_file(App_name + ": "  + project_type.ToString() + " Version -", version); 
        }

        /// <summary>
        /// Tries servers in order: HTTP, then FTP, then remote SQL, then the local database only if
        /// remote SQL fails. It sets the shared flags from the results, loads tables, publishes the
        /// state, and after a loss of a working connection queues the background reconnect. If the
        /// table load fails it rethrows after publishing.
        /// </summary>
        public static bool Check_network_connection()
        {   
            // Online before this check: failing now is a loss (see the end)
            bool was_online = Network_connection;
            // Every flag starts false, so any step that fails or throws leaves its flag false.
            Network_connection = false;
            Remote_files_server_connection = false;
            Remote_sql_server_connection = false;
            Local_sql_server_connection = false;
            Work_offline = false;
            string message = string.Empty;

            // A default SqlAPI is set first; it is replaced only when remote SQL or the local
            // database connects.
            Database_api = new SqlAPI();
            // The counter grows by one per call and stops at one above MAX_FTP_CONNECTION_TIMEOUT.
            if (!(Check_ftp_connection_timeout > MAX_FTP_CONNECTION_TIMEOUT))
                Check_ftp_connection_timeout++;
            try
            {
                Http_server_folder_path = string.Empty;
                 // =============================================================
                // 1) Check for http first connection
                // ============================================================
                foreach(GlobalVariables.HttpParamType http in Http_server_dns_list)
                {
                    if(Check_http_connection(http.Dns_path,http.User_name, http.Password) == true)
                    {
                        // Update the local server file folder from the first connected server
                        Http_server_folder_path = http.Dns_path;
                        message += http.Message;
                        Remote_files_server_connection = true;
                        break;
                    }
                }
                if(Remote_files_server_connection == false)
                message += "Remote server http connection error" + Environment.NewLine;

                Ftp_server_folder_path = string.Empty;
                // =============================================================
                // 2) Check for ftp first connection
                // ============================================================
                foreach(GlobalVariables.FtpParamType ftp in Ftp_server_dns_list)
                {
                    if(Check_ftp_connection(ftp.Dns_path,ftp.User_name, ftp.Password) == true)
                    {
                        // Update the local server file folder from the first connected server
                        Ftp_server_folder_path = ftp.Dns_path;
                        message += ftp.Message;
                        Remote_files_server_connection = true;
                        break;
                    }
                }
                if(Remote_files_server_connection == false)
                    message += "Remote server ftp connection error" + Environment.NewLine;
            }
            catch(Exception Exc)
            {
                Remote_files_server_connection = false;
                Network_connection = false;
            }

            try
            {
                
                // The first SQL server that answers wins. The database path joins Dns_path and
                // Port as plain strings, and the catalog comes from the local server's Default_db.
                foreach(GlobalVariables.SqlParamType sql in Sql_server_dns_list)
                {
                    if(Check_sql_connection(sql.Dns_path,sql.User_name, sql.Password, sql.Port) == true)
                    {   
                        Database_api = new SqlAPI{
                            Database_path = sql.Dns_path + sql.Port,
                            Database_username = sql.User_name,
                            Database_password = sql.Password,
                            Database_initial_catalog = Local_sql_server_path.Default_db};
                        message += sql.Message;
                        Remote_sql_server_connection = true;
                        break;
                    }
                }

                // The local database is tried only when no remote SQL server answered.
                if(Remote_sql_server_connection == false)
                {
                    message += "SQL connection error" + Environment.NewLine;

                     // =============================================================
                    // 4) Check for SQL Local server connection
                    // ============================================================
                    if(Check_local_sql_connection(Local_sql_server_path.Dns_path,Local_sql_server_path.User_name, Local_sql_server_path.Password) == true)
                    {
                        Local_sql_server_connection = true;
                        Database_api = new AccessOleDbAPI{
                            Database_path = Local_sql_server_path.Dns_path,
                            Database_username = Local_sql_server_path.User_name,
                            Database_password = Local_sql_server_path.Password,
                            Database_initial_catalog = Local_sql_server_path.Default_db};
                    }
                    else
                        message += "SQL Local connection error" + Environment.NewLine;
                }
            }
            catch(Exception Exc)
            {
                Remote_sql_server_connection = false;
                Network_connection = false;
            }
            
            try
            {
                // Online needs both remote files and remote SQL. A local database alone means
                // offline mode, and the stopwatch restarted here paces the reconnect in
                // Connection_handler.
                if(Remote_files_server_connection == true && Remote_sql_server_connection == true)
                    Network_connection = true;
                else if (Local_sql_server_connection == true)
                {
                    Renew_network_communication_stopwatch.Restart();
                    Work_offline = true;
                }
               

                // Tables load from whichever database connected, remote or local.
                if(Remote_sql_server_connection == true || Work_offline == true)
                {
                     Sql_server_get_tables(Database_api);

                     // A robot that connected before the tables were loaded gets its configuration now
                     if (Robot_info.Is_connected && !Robot_info.Robot_configuration_recived)
                         Robot_info.Robot_configuration_recived = Find_robot_configuration();
                }

                // Online: the files the server has newer than here are queued for download
                Check_for_new_files_to_download(Project_type);

            }
            catch(Exception Exc)
            {
                // The failure is published with both flags false, then rethrown. The final log,
                // the publish with message and the reconnect trigger below are skipped.
                Network_connection = false;
                Work_offline = false;
                message += "Get sql table error" + Environment.NewLine;
                Catch_exception(Exc, "Check_network_connection", 2643, "");
                Publish(new ServerPropertiesEvent(
                            tests_type:GlobalVariables.Tests_type_table,
                            software_verions_table:GlobalVariables.Software_version_table,
                            remote_server_connection:Network_connection,
                            work_offline:Work_offline)
                            );
                throw;
            }

        
            // Save log file
            Add_line_to_log_file("Test Connection", message); 

            Publish(new ServerPropertiesEvent(
                            tests_type:GlobalVariables.Tests_type_table,
                            software_verions_table:GlobalVariables.Software_version_table,
                            remote_server_connection:Network_connection,
                            work_offline:Work_offline,
                            message:message)
                            ); 

            // After a loss the background thread tries the servers again, up to 3 times; this
            // call's state is published first, since its own checks reset it
            if (was_online && !Network_connection)
            {
                Renew_communication_retry = 0;
                // The state is set directly, not through Async, and the pause event wakes the
                // thread if it is idle in Start.
                Background_thread_state = GlobalVariables.BackgroundThreadState.Renew_network_connection;
                Robot_background_thread_pause_event.Set();
            }
            
                return Network_connection;
        }
        
        /// <summary>
        ///  Creat list of all ports on robot
        /// </summary>
        private static void Get_Comport_list()
        {
            // Duplicate names are removed and the list is sorted before recent ports are moved to
            // the front.
            Search_robot_com_ports = Robot_api.Communication_device.Get_ports_name().Distinct().ToList();
            Search_robot_com_ports.Sort();

            if (Properties.Settings.Default.Last_used_com_ports != null)
            {
                // Walking the saved list from last to first, each port found is moved to the
                // front, so the most recent one (saved first) ends up first. Example: sorted
                // [COM1, COM3, COM7] and saved [COM7, COM3] give [COM3, COM1, COM7], then [COM7,
                // COM3, COM1]. Saved ports that are not present now are skipped.
                for (int i = Properties.Settings.Default.Last_used_com_ports.Count; i > 0; i--)
                {
                    if (Search_robot_com_ports.Contains(Properties.Settings.Default.Last_used_com_ports[i - 1]))
                    {
                        string recent_port_name = Search_robot_com_ports[Search_robot_com_ports.IndexOf(Properties.Settings.Default.Last_used_com_ports[i - 1])];
                        Search_robot_com_ports.Remove(Search_robot_com_ports[Search_robot_com_ports.IndexOf(Properties.Settings.Default.Last_used_com_ports[i - 1])]);
                        Search_robot_com_ports.Insert(0, recent_port_name);
                    }
                }
            }
        }
       
        /// <summary>
        /// Registers a device's API object in its Devices slot. This is the list Connection_handler
        /// walks when it searches.
        /// </summary>
        public static void Add_new_device(
                                GlobalVariables.DeviceType deviceType,
                                GlobalVariables.ConnectionType connection_type,
                                GlobalVariables.RobotType robot_type,
                                string com_port = null)
        {
            switch (deviceType)
            {
                case GlobalVariables.DeviceType.Robot:
                    switch (robot_type)
                    {
                        // For None the current Robot_api is left as it is, but it is still written
                        // to the robot slot below.
                        case GlobalVariables.RobotType.None:
                            break;
                        case GlobalVariables.RobotType.RS_robot:
                            Robot_api = new RsAPI(connection_type,com_port);
                            break;
                        case GlobalVariables.RobotType.RC_robot:
                            Robot_api = new RcAPI(connection_type,com_port);
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                            Robot_api = new RxAPI(connection_type,com_port);
                            break;
                        case GlobalVariables.RobotType.RK_robot:
                            Robot_api = new RkAPI(connection_type,com_port);
                            break;
                    }
                    Devices[(int)GlobalVariables.DeviceType.Robot] = Robot_api;
                    break;

                case GlobalVariables.DeviceType.Docking_station:
                        Docking_station_api = new DockingStationAPI(connection_type,com_port);
                        // Only the docking station gets its Device_type set here.
                        Docking_station_api.Device_type = deviceType;
                        Devices[(int)GlobalVariables.DeviceType.Docking_station] = Docking_station_api;
                    break;

                case GlobalVariables.DeviceType.Ate:
                        Ate_api = new AteAPI(connection_type,com_port);
                        Devices[(int)GlobalVariables.DeviceType.Ate] = Ate_api;
                    break;

                case GlobalVariables.DeviceType.Mulitimeter:
                        Multimeter_api = new MultimeterAPI(connection_type,com_port);
                        Devices[(int)GlobalVariables.DeviceType.Mulitimeter] = Multimeter_api;
                    break;
            }
        }

        public static void Release_device(GlobalVariables.DeviceType deviceType,GlobalVariables.ConnectionType connection_type)
        {
            // An empty slot is skipped. A filled slot is cast to RobotAPI before its port is
            // closed.
            if(Devices[(int)deviceType] != null)
                ((RobotAPI)Devices[(int)deviceType]).Communication_device.Close("Release_device");
        }


        /// <summary>
        /// Sets up or stops the robot search and clears the connected state. A search request
        /// without a port name returns at once with nothing changed.
        /// </summary>
        public static void Find_robot(bool search_robot,string com_port = null)
        {
            if(search_robot == true)
            {
                if(com_port == null || com_port == string.Empty)
                {
                    return;
                }

                // Search_mode - init to all ports in default
                lock (Search_mode_lock)
                {
                    // "Auto" searches every port; any other name searches that port only.
                    if(com_port == "Auto")
                        Search_mode = GlobalVariables.SearchRobotComPortMode.all_ports;
                    else
                    {
                        Search_mode = GlobalVariables.SearchRobotComPortMode.singel_port;
                        // The lock is the same one Connection_handler holds while it reads the
                        // mode, so the mode and the port list change together.
                        Search_robot_com_ports = new List<string> {com_port};
                    }
                }
            }

            // Update view layer
            Publish(new ConnectedRobotChangeEvent(GlobalVariables.RobotType.None,GlobalVariables.ConnectionType.Serial_port));

            // Reset local flag
            Robot_info.Is_connected = false;
            // Search_robot_enable is set last, after the mode, the port list and the cleared robot
            // state.
            Robot_info.Robot_type = GlobalVariables.RobotType.None;

            // search for robot
            Search_robot_enable = search_robot;
        }

        /// <summary>
        /// Starts the link after a robot is found. It reads parameters, enables telemetry, reads
        /// the EEPROM strings, then turns on the periodic jobs that Connection_handler runs. Search
        /// is turned off near the end.
        /// </summary>
        public static void Start_robot_communication()
        {
            Get_robot_eeprom_parameter_by_index((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM"), 2, false);
            
            // The event is reset before the bitmap request, so the wait below wakes only for its
            // answer.
            Robot_api.Eeprom_params_received.Reset();
            Get_robot_debug_misc_bitmap();
            // Reads the value left by the bitmap request just above, once its answer is in, so the
            // two calls must stay in this order.
            Robot_api.Eeprom_params_received.WaitOne(TIME_FOR_ROBOT_RESPONSE);
            // The wait's result is not checked. On a timeout, the value read is whatever
            // Requested_eeprom_param_value holds at that moment.
            robot_debug_bitmap = (uint)RobotAPI.Requested_eeprom_param_value;
            Add_line_to_log_file("Robot Debug Bitmap", robot_debug_bitmap.ToString());
            
           Robot_enable_telemetry(true, 0);

            // Semi tmp fix (RND-4722), for some reason when connecting to a robot (more then one board)
            // we are getting a random RS 254 error code (also when a robot does not supporting gsm).
            // For that we are trying several times
            for(int i = 0; i < 10; i++)
            {
                Add_line_to_log_file("GET First EEprom String", i.ToString());
                Thread.Sleep(30);

                // The loop stops at the first success; if all ten tries fail, the start goes on
                // anyway.
                if (Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE))
                {
                    break;
                }
            }
            
            // These enable flags are the ones Connection_handler checks before it runs its
            // periodic jobs.
            Robot_check_connection(true, -1);
            Robot_enable_keep_alive(true, -1);
            Robot_reset_sleep_counter(true, -1);
            Robot_api.Robot_get_telemetry();
            
            Robot_get_user_messages_enable(true, -1);
            
            // Connection_handler now stops searching and runs the periodic jobs on its next pass.
            Search_robot_enable = false;
            
            // The debug file is named after the robot serial and the application start time.
            Debug_file_name = Robot_info.Robot_serial_number + "-" + Start_application_date_time;
            if (Robot_get_debug_enable == true)
                Robot_debug_enable(true, true);
            // The settings a robot change asked for, read once the start is over and on this thread,
            // as the HTTP connection reads them, so that no periodic job talks on the line meanwhile
            if (Robot_get_setting_enable)
            {
                Get_robot_settings(2000, 2000);
                Robot_get_setting_enable = false;
            }
        }

        /// <summary>
        /// Keeps the saved port list in most-recent-first order. An empty list becomes the current
        /// port; a port already first changes nothing. A known port is moved to the front, and a
        /// full list drops its last entry to make room. Example: with a limit of 3, [A, B, C] plus
        /// D gives [D, A, B].
        /// </summary>
        private static void Update_setting_last_com()
        {
            string port_name = Robot_api.Communication_device.Get_port_name();

            if (Properties.Settings.Default.Last_used_com_ports == null ||  Properties.Settings.Default.Last_used_com_ports.Count == 0)
            {
                Properties.Settings.Default.Last_used_com_ports = new StringCollection() { port_name };
                // Save writes the setting to storage, and Reload reads it back so later reads see
                // the saved copy.
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
            }
            else if (Properties.Settings.Default.Last_used_com_ports[0] != port_name)
            {
                if (Properties.Settings.Default.Last_used_com_ports.Contains(port_name))
                {
                    Properties.Settings.Default.Last_used_com_ports.Remove(port_name);
                    Properties.Settings.Default.Last_used_com_ports.Insert(0, port_name);
                }
                else if (Properties.Settings.Default.Last_used_com_ports.Count == GlobalVariables.MAX_PORTS_SETTING_TO_SAVE)
                {
                    Properties.Settings.Default.Last_used_com_ports.Insert(0, port_name);
                    Properties.Settings.Default.Last_used_com_ports.RemoveAt(Properties.Settings.Default.Last_used_com_ports.Count - 1);
                }
                else
                    Properties.Settings.Default.Last_used_com_ports.Insert(0, port_name);

                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
            }
        }
        /// <summary>
        ///  Get all cutten com port name
        /// </summary>
        /// <returns></returns>
        public static string Get_com_setting()
        {
            // The port of the current Robot_api, not of a given device slot.
            return Robot_api.Communication_device.Get_port_name();
        }

        public static void Get_all_ports()
        {
            // The ports listed are the ones the current Robot_api's device reports.
            Publish(new ServerSettingEvent { Server_com_ports = Robot_api.Communication_device.Get_available_port_names() });
        }

        public static void Get_all_ports(GlobalVariables.DeviceType device_type)
        {
            ServerSettingEvent server_setting_event = new ServerSettingEvent();
            // The device slot is cast to RobotAPI, so this needs a device whose API is a RobotAPI.
            server_setting_event.Server_com_ports = ((RobotAPI)Devices[(int)device_type]).Communication_device.Get_available_port_names();
            Publish(server_setting_event);
        }       

        public static void Close_com_port(bool close)
        {
            // Closing also resets the pause event, which holds Connection_handler at the top of
            // its loop until the event is set again.
            if (close == true)
            {  
                Robot_api.Communication_device.Close("Close_com_port");
                Robot_connection_thread_pause_event.Reset();
            }
            else
            {
                Robot_enable_periodic_communication(true);
                if (!Robot_api.Communication_device.Is_open())
                {
                    try
                    {
                        // Only a closed port is opened again.
                        Robot_api.Communication_device.Open(5, false);
                    }
                    catch(Exception Exc)
                    {
                        // This check is true when the thrown type is UnauthorizedAccessException
                        // or one of its base types, such as SystemException. Only those are shown
                        // to the user; other failures are dropped.
                        if(Exc.GetType().IsAssignableFrom(typeof(UnauthorizedAccessException)))
                        {
                            Show_user_message("Open Comport", Exc.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes a serial-port API for the chosen type and then gives it the port. For None the
        /// current Robot_api is kept, and its own type is passed on.
        /// </summary>
        public static void Set_robot_params(GlobalVariables.RobotType robot_type, string port)
        {
            switch (robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                    Robot_api = new RsAPI(GlobalVariables.ConnectionType.Serial_port,null);
                    break;
                case GlobalVariables.RobotType.RC_robot:
                    Robot_api = new RcAPI(GlobalVariables.ConnectionType.Serial_port,null);
                    break;
                case GlobalVariables.RobotType.RX_robot:
                    Robot_api = new RxAPI(GlobalVariables.ConnectionType.Serial_port,null);
                    break;
                case GlobalVariables.RobotType.RK_robot:
                    Robot_api = new RkAPI(GlobalVariables.ConnectionType.Serial_port,null);
                    break;
                case GlobalVariables.RobotType.None:
                    break;
            }
            Devices[(int)GlobalVariables.DeviceType.Robot] = Robot_api;
            Robot_api.Communication_device.Update_port_parameters(port, GlobalVariables.DeviceType.Robot,
                robot_type == GlobalVariables.RobotType.None ? Robot_api.Robot_type : robot_type);
        }
        public static void Set_connect_robot_wating_time(int time)
        {
            // The wait time is set on the current robot's device only.
            Robot_api.Communication_device.Robot_get_configuration_wait_time = time;
        }

        /// <summary>
        /// The port name is changed first, then opening is tried on the new port.
        /// </summary>
        public static void Change_com_port(GlobalVariables.DeviceType device_type, string port_name)
        {
            ((RobotAPI)Devices[(int)device_type]).Communication_device.Update_port_name(port_name);
            ((RobotAPI)Devices[(int)device_type]).Communication_device.Try_open();
        }

        public static async Task Start_test(int test_id)
        {
            // Cleared before the test starts, marking the run as a normal test; Start_bit_test
            // sets the same flag to true.
            Is_bit_test = false;
            await Testing.Start_test(test_id);
        }
        public static void Add_temp_test(GlobalVariables.TestType test)
        {
            // Replaces by Test_id. Find removes only the first match, and the new test is added at
            // the end of the table.
            GlobalVariables.TestType remove_test = GlobalVariables.Tests_type_table.Find(t=>t.Test_id == test.Test_id);
            if(remove_test != null)
                GlobalVariables.Tests_type_table.Remove(remove_test);
            GlobalVariables.Tests_type_table.Add(test);
        }
        public static bool Miscellaneous_send(GlobalVariables.TestDeviceType device, int miscellaneous_type, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
           // The send goes to the device slot of the given device's type.
           bool result = ((RobotAPI)Devices[(int)device.Device_type]).Robot_send_miscellaneous(miscellaneous_type, parameters, wait_for_ack, max_waiting_time);
            // Without an ack wait, true is returned whatever the send reported.
            if (wait_for_ack == true)
                return result;
            else
                return true;
        }

        public static bool Eeprom_param_get(GlobalVariables.TestDeviceType device, int api_message_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // The first two bytes of parameters are read as the parameter index and stored before
            // the send, so the reply handler can match the answer to it.
            RobotAPI.Requested_eeprom_param_index = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters.ToArray(), 0); ;
            return Device_send_api_message(device, api_message_id, parameters, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Builds a raw API packet: preamble, a length slot, message type, the message id cut to
        /// one byte (300 becomes 44), two zero bytes, the parameters and a checksum. It sends the
        /// packet and waits for the device's reply event.
        /// </summary>
        public static bool Device_send_api_message(GlobalVariables.TestDeviceType device, int api_message_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            List<byte> data = new List<byte>();
            data.Add(GlobalVariables.API_MSG_PREAMBLE); // packet start
            data.Add(0); // length
            data.Add(GlobalVariables.API_MSG_TYPE_UART); // message type
            data.Add((byte)api_message_id);
            data.Add(0); // msg ID
            data.Add(0); // reserved

            data.AddRange(parameters);

            // The length counts the checksum byte still to come. Example: three parameters make 9
            // bytes so far, so the length is 10. A length above 255 wraps in the byte cast.
            data[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] = (byte)(data.Count() + 1);
            // The checksum covers the bytes so far, with the length byte passed as well.
            data.Add(GlobalFunctions.Check_sum(data.ToArray(), data[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE]));

            ((RobotAPI)Devices[(int)device.Device_type]).Api_params_returned.Reset();
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_packet_send(data.ToArray());

            // True when the device signals a returned reply within max_waiting_time milliseconds;
            // this wait happens whatever wait_for_ack says.
            if (((RobotAPI)Devices[(int)device.Device_type]).Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }

        public static bool Telemetry_send(GlobalVariables.TestDeviceType device, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            ((RobotAPI)Devices[(int)device.Device_type]).Api_params_returned.Reset();
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_get_telemetry();

            // The reply event is reset before the request, so only a reply to this request counts.
            if (((RobotAPI)Devices[(int)device.Device_type]).Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }

        public static void Bit_send(GlobalVariables.TestDeviceType device, byte test_type, int test_id, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // The error lists are new for each BIT run, so errors from an earlier run do not carry
            // over.
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_start_bit(test_type, test_id, param_to_change, true, LONG_TIME_FOR_ROBOT_RESPONSE, 3);
        }

        public static void Start_bit_test(byte test_type, string test_name, Dictionary<int, string> param_to_change = null)
        {
            // Marked as a BIT run on the current Robot_api, unlike Bit_send, which picks the
            // device slot from its argument.
            Is_bit_test = true;
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();
            Robot_api.Robot_start_bit(test_type, test_name, param_to_change, true, LONG_TIME_FOR_ROBOT_RESPONSE, 3);
        }
    }
}

/*
 * Holds the shared static state of the Manager back-end and the general operations built on it:
 * per-edition server setup, remote sessions, software update checks, saving and loading robot
 * settings, and user notifications. Set_project_type must run first, because it fills the server
 * lists and table handlers and opens the debug files under the edition's local folder. Most other
 * methods read and write the same static fields, above all Robot_info and Robot_api. Results do
 * not go back to callers as return values. Methods report them by passing events to Publish, which
 * forwards each one to the Publisher singleton. The notification methods use lists that
 * Clear_notification resets, so each distinct text is published once per cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;
using Server.Events;


namespace Server
{
    public static partial class Manager
    {
        #region Setting Variables
        /// <summary>
        /// Rebuilds every server list and table list from scratch, so a second call replaces the
        /// previous edition's setup instead of adding to it. Debug_file_name must be set before
        /// calling, because both debug file names are built from it. Any edition not listed in the
        /// switch leaves all lists empty and the local folder empty.
        /// </summary>
        public static void Set_project_type(GlobalVariables.ProjectType project_type)
        {
            Project_type = project_type;
            Db_tables = new List<GlobalVariables.DbTablesType>();
            Http_server_dns_list = new List<GlobalVariables.HttpParamType>();
            Ftp_server_dns_list = new List<GlobalVariables.FtpParamType>();
            Sql_server_dns_list = new List<GlobalVariables.SqlParamType>();
            // Gives the local SQL entry an all-empty object, so editions that never set it still
            // have a non-null value.
            Local_sql_server_path = new GlobalVariables.SqlParamType("", "", "", "", "", "");
            Folders_to_download_from_remote_server = new List<string>();
            Application_local_folder_path = string.Empty;
            switch (project_type)
            {
                case GlobalVariables.ProjectType.Robotools:
                    // Three HTTP lines in priority order: main first, then two backups. The FTP
                    // and SQL lists below follow the same order.
                    Http_server_dns_list.Add(new GlobalVariables.HttpParamType("http://Robotoolsfsmain.synodor.example/rt/Files/", "Remote Server HTTP Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Http_server_dns_list.Add(new GlobalVariables.HttpParamType("http://Robotoolsfsback1.synodor.example/rt/Files/", "Remote Server HTTP Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Http_server_dns_list.Add(new GlobalVariables.HttpParamType("http://robotoolsfsback2.synodor.example/rt/Files/", "Remote Server HTTP Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));

                    Ftp_server_dns_list.Add(new GlobalVariables.FtpParamType("ftp://robotoolsfsmain.synodor.example:2120/Files/", "Remote Server FTP Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Ftp_server_dns_list.Add(new GlobalVariables.FtpParamType("ftp://robotoolsfsback1.synodor.example:2120/Files/", "Remote Server FTP Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Ftp_server_dns_list.Add(new GlobalVariables.FtpParamType("ftp://robotoolsfsback2.synodor.example:2120/Files/", "Remote Server FTP Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));

                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlmain.synodor.example", "SQL Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlback1.synodor.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlback2.synodor.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Local_sql_server_path = new GlobalVariables.SqlParamType(@"C:\RenbeLio\Robotools\Project\Files\Local DB", "", "<SERVER_USER>", "<SERVER_PASSWORD>", "", "SW_ROBOTOOLS");
                    Application_local_folder_path = @"C:\RenbeLio\Robotools\Project\Files\";
                    // Remove(Length - 1) strips the trailing backslash, so the list stores folder
                    // names such as "Test Images" with no separator.
                    Folders_to_download_from_remote_server.Add(@"Test Images\".Remove(@"Test Images\".Length - 1));
                    Folders_to_download_from_remote_server.Add(@"Software Versions\".Remove(@"Software Versions\".Length - 1));
                    Folders_to_download_from_remote_server.Add(@"Buttons Icon\".Remove(@"Buttons Icon\".Length - 1));
                    // Each entry pairs a database and table name with the method that loads that
                    // table's rows into memory. The optional fourth argument names columns, and
                    // only the Debug Parameters table passes them.
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_PRODUCT_LINE", "Model", Insert_model_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Software Versions]", Insert_software_versions_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Debug Parameters]", Insert_debug_info_table_to_list,
                                                                    new List<string> { "Debug Type", "Row Prefix", "Debug Row Number" }));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Test Types]", Insert_tests_type_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Test Commands]", Insert_test_commands_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Test Results]", Insert_test_results_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Test Input Param]", Insert_bit_input_param_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Output Param Name]", Insert_bit_output_param_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Tests Error Messages]", Insert_bit_error_messages_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Robot Messages]", Insert_robot_user_messages_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Mail Configuration]", Get_mail_configurations, null));
                    break;
                // This edition sets up only SQL and has no HTTP or FTP lines, so no remote file
                // folders are listed for download.
                case GlobalVariables.ProjectType.Robotest:
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlmain.synodor.example", "SQL Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTESTS"));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlback1.synodor.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlback2.synodor.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Local_sql_server_path = new GlobalVariables.SqlParamType(@"C:\RenbeLio\Robotests\Project\Files\Local DB", "", "<SERVER_USER>", "<SERVER_PASSWORD>", "", "SW_ROBOTESTS");
                    Application_local_folder_path = @"C:\RenbeLio\Robotests\Project\Files\";
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTESTS", "[Test Types]", Insert_tests_type_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTESTS", "[Test Devices]", Insert_test_devices_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTESTS", "[Test Commands]", Insert_test_commands_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTESTS", "[Test Results]", Insert_test_results_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Software Versions]", Insert_software_versions_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Test Input Param]", Insert_bit_input_param_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Output Param Name]", Insert_bit_output_param_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Tests Error Messages]", Insert_bit_error_messages_table_to_list, null));
                    break;
                // Uses the same three SQL lines as Robotest, but its local database and folder
                // point to the RndTools location, and it loads only the version and BIT tables.
                case GlobalVariables.ProjectType.Devtools:
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlmain.synodor.example", "SQL Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTESTS"));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlback1.synodor.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("Robotoolssqlback2.synodor.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", @"\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    
                    Local_sql_server_path = new GlobalVariables.SqlParamType(@"C:\RenbeLio\RndTools\Project\Files\Local DB", "", "<SERVER_USER>", "<SERVER_PASSWORD>", "", "SW_RNDTOOLS");                              
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOTOOLS", "[Software Versions]", Insert_software_versions_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Test Input Param]", Insert_bit_input_param_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Output Param Name]", Insert_bit_output_param_table_to_list, null));
                    Db_tables.Add(new GlobalVariables.DbTablesType("SW_ROBOT_BIT_TESTS", "[Tests Error Messages]", Insert_bit_error_messages_table_to_list, null));
                    Application_local_folder_path = @"C:\RenbeLio\RndTools\Project\Files\";             
                    break;
                default:
                    break;
            }
            // create debug file
            Debug_file = new System.IO.StreamWriter(Application_local_folder_path + @"Temp\" + Debug_file_name + ".txt", true, Encoding.UTF8, 65536);
            // Each writer uses UTF-8 and a 64 KB buffer. The Temp subfolder must already exist, or
            // the StreamWriter constructor throws DirectoryNotFoundException.
            Debug_file.Flush();
            Unfiltered_debug_file = new System.IO.StreamWriter(Application_local_folder_path + @"Temp\" + "unfiltered_" + Debug_file_name + ".txt", true, Encoding.UTF8, 65536);
            Unfiltered_debug_file.Flush();
        }
        #endregion

        #region Enter/Exit remote access
        /// <summary>
        /// Being async void, the method returns to its caller at the first await, and its outcome
        /// reaches callers only through RemoteAccessEvent. The start path first stops robot search,
        /// keep-alive and sleep-counter reset, and closes the local port. It then switches device 0
        /// to the HTTP client and waits before opening the session. The stop path reverses each of
        /// these steps and clears the robot type.
        /// </summary>
        public static async void Remote_access(bool start_connection, string robot_serial, string station_name)
        {
            if (start_connection)
            {
                Search_robot_enable = false;
                Robot_enable_keep_alive(false, -1);
                Robot_reset_sleep_counter(false, -1);
                if (Robot_api.Communication_device.Is_open())
                    Robot_api.Communication_device.Close("Remote_access");
                // Devices[0] is the device whose connection type is switched here and passed to
                // Set_Connection_Type.
                Devices[0].Connection_type = GlobalVariables.ConnectionType.Http_client;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type, null);

                // Waits LONG_TIME_FOR_ROBOT_RESPONSE (1000 ms) after the switch, before the inputs
                // are checked and the port is opened.
                await Task.Delay(LONG_TIME_FOR_ROBOT_RESPONSE);
                if (robot_serial == string.Empty || station_name == string.Empty)
                {
                    // No session: device 0 goes back to the serial port and its search, as on a
                    // failed open
                    Devices[0].Connection_type = GlobalVariables.ConnectionType.Serial_port;
                    Robot_api.Set_Connection_Type(Devices[0].Connection_type, null);
                    Search_robot_enable = true;
                    Show_user_message("Remote Access", "Please enter a vaild robot serial and station name");
                    return;
                }
                // Starts from the session id saved by the last successful session; after Open, the
                // id is read back from the device and saved.
                int session_id = Properties.Settings.Default.Remote_access_session_id;
                Add_line_to_log_file("Remote Access", "Robot Serial: " + robot_serial + ", station: " + station_name + ", session id: " + session_id + 
                    ", server type: " + (Robot_api.Communication_device as HttpClientDevice).Get_http_server_type().ToString());
                Robot_api.Communication_device.Update_port_parameters(robot_serial, station_name, session_id, true);
                // On success the serial, station and session id that the device now holds are
                // stored in user settings, so the next call reuses them.
                if (Robot_api.Communication_device.Open(5, true))
                {
                    // save valuable information
                    Properties.Settings.Default.Remote_access_robot_serial_number = robot_serial;
                    // Stores the id read back from the device rather than the one passed to
                    // Update_port_parameters, since the two can differ after Open.
                    Properties.Settings.Default.Remote_access_session_id = (Robot_api.Communication_device as HttpClientDevice).Get_Session_id();
                    Properties.Settings.Default.Remote_access_staion_name = station_name;
                    Properties.Settings.Default.Save();
                    // Save persists the values first; Reload is called after it, the same
                    // sequence Set_dealer_info uses.
                    Properties.Settings.Default.Reload();
                    
                    Publish(new Server.Events.RemoteAccessEvent(true, station_name, Properties.Settings.Default.Remote_access_session_id, robot_serial, false, "", 0, 0));
                    await Task.Delay(SHORT_TIME_FOR_ROBOT_RESPONSE);
                }
                else
                {
                    // On failure device 0 goes back to the serial port, and a failed
                    // RemoteAccessEvent carrying the previous session id is published.
                    Devices[0].Connection_type = GlobalVariables.ConnectionType.Serial_port;
                    Robot_api.Set_Connection_Type(Devices[0].Connection_type, null);
                    Publish(new Server.Events.RemoteAccessEvent(false, station_name, Properties.Settings.Default.Remote_access_session_id, robot_serial, false, "", 0, 0));
                }
                Search_robot_enable = true;
            }
            else
            {
                // Ending a session closes the HTTP link, switches device 0 back to serial, turns
                // keep-alive and sleep-counter reset back on, and sets the robot type to None.
                Robot_api.Communication_device.Close("Remote_access");
                Devices[0].Connection_type = GlobalVariables.ConnectionType.Serial_port;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type, null);
                Robot_enable_keep_alive(true, -1);
                Robot_reset_sleep_counter(true, -1);
                Set_robot_type(GlobalVariables.RobotType.None, null);
                Search_robot_enable = true;
            }
        }

        /// <summary>
        /// Parameters left at -1 are passed through unchanged to Set_client_setting. The cast
        /// through 'as' gives null unless the communication device is an HttpClientDevice, so this
        /// call needs a remote session to be active.
        /// </summary>
        public static void Set_incoming_timer_interval(int http_server_type = -1, int robot_get_configuration_wait_time = -1,
                                                        int pull_data_interval = -1)
        {
            (Robot_api.Communication_device as HttpClientDevice).Set_client_setting(http_server_type, robot_get_configuration_wait_time, pull_data_interval);
        }

        #endregion

        #region Check user robot
        // This function determines whether your button will be enabled
        public static bool Check_robot_validation(List<int> configurations = null, int? software_version = null, int? software_test_version = null,
            int? api_version = null)
        {
            // The result is true only when the list contains Robot_info.Robot_configuration. A
            // null or empty list returns false. The update check can overwrite that configuration
            // value.
            var valid = false;

            if (configurations != null)
            {
                foreach (var config in configurations)
                    if (config == Robot_info.Robot_configuration)
                        valid = true;             
            }
            
           return valid;
        }
        #endregion

        #region Check for Software update
        /// <summary>
        /// Runs the update decision and publishes its SoftwareUpdatesEvent. Any writes the check
        /// makes to Robot_info happen before the event is published.
        /// </summary>
        public static void Check_for_software_update(string selected_esb = null)
        {
            Publish(Get_Software_Update_Event(selected_esb));
        }

        /// <summary>
        /// In every branch, have_update is true when no usable version row was found and carries an
        /// error text in update_result. It is false whenever a row matched, and only then are the
        /// row's download details copied into Robot_info. need_update is true when the robot's
        /// release.test differs from the row, and required_download_version is then set to
        /// "release.test".
        /// </summary>
        private static SoftwareUpdatesEvent Get_Software_Update_Event(string selected_esb = null)
        {                      
            // A null or empty version table means neither the SQL server nor the local database
            // was loaded, so no lookup is attempted.
            if (GlobalVariables.Software_version_table == null || GlobalVariables.Software_version_table.Count == 0)
                return new SoftwareUpdatesEvent(true, false, "there is no Connection to the sql server or local DB", "");
            
            bool have_update = true;
            bool need_update = false;
            string update_result = String.Empty;         
            string required_download_version = string.Empty;
            GlobalVariables.SoftwareVerions current_software_version = new GlobalVariables.SoftwareVerions();

            if (Robot_info.Is_connected)
            {
                //- Normal robot without mainboard version
                if (Robot_info.Mainboard_version == 0)
                {
                    // With no mainboard version, the row is matched by release id alone and only
                    // the test id is compared.
                    current_software_version = GlobalVariables.Software_version_table.Find(current_version =>
                                                            current_version.software_version_release_id == Robot_info.Software_release_id);

                    if (current_software_version == null)
                    {
                        have_update = true;
                        need_update = false;
                        update_result = "Unknown path";
                        required_download_version = string.Empty;
                    }
                    else
                        if (Robot_info.Software_test_id != current_software_version.software_version_test_id)
                        {
                            have_update = false;
                            need_update = true;
                            update_result = String.Empty;
                            required_download_version = current_software_version.software_version_release_id + "." + current_software_version.software_version_test_id;
                        }
                        else
                        {
                            have_update = false;
                            need_update = false;
                            update_result = string.Empty;
                            required_download_version = string.Empty;
                        }
                }
                else
                {
                    // mainboard_check_message collects the mainboard service reply or a validation
                    // message, and it is appended to every result text in this branch.
                    string mainboard_check_message = string.Empty;
                    if (Network_connection)
                    {
                        // Accepts only letters, digits and spaces; the empty string also matches,
                        // which is why emptiness is checked separately.
                        System.Text.RegularExpressions.Regex serial_number_pattern = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9 ]*$");
                        if (Robot_info.Robot_serial_number != string.Empty && serial_number_pattern.IsMatch(Robot_info.Robot_serial_number) && Robot_info.Mainboard_serial_number != string.Empty)
                            mainboard_check_message = API.PriorityAPI.Update_priority_mainboard_version(Robot_info.Robot_serial_number, (int)Robot_info.Robot_type, 
                                Robot_info.Mainboard_serial_number, Robot_info.Mainboard_version);
                        else if (Robot_info.Robot_serial_number == string.Empty || !serial_number_pattern.IsMatch(Robot_info.Robot_serial_number))
                            mainboard_check_message += "Invalid Robot Serial Number";
                        else
                            mainboard_check_message += "Invalid Mainboard Serial Number";
                    }

                    // Matches the first row for this robot type whose mainboard version list
                    // contains the robot's mainboard version. GetHashCode on an enum returns its
                    // underlying integer value.
                    current_software_version = GlobalVariables.Software_version_table.Find(current_version =>
                                current_version.Robot_type == Robot_info.Robot_type.GetHashCode() &&
                                current_version.Mainboard_versions.Contains(Robot_info.Mainboard_version));


                    if (current_software_version == null)
                    {
                        have_update = true;
                        need_update = false;
                        update_result = "Unsupported Mainboard Version" + Environment.NewLine + mainboard_check_message;
                        required_download_version = string.Empty;
                    }
                    else if (Robot_info.Software_test_id == 255 && Robot_info.Software_release_id != current_software_version.software_version_release_id)
                    {
                        have_update = false;
                        need_update = true;
                        update_result = mainboard_check_message;
                        required_download_version = current_software_version.software_version_release_id + "." + current_software_version.software_version_test_id;
                    }
                    else if ((Robot_info.Software_release_id != current_software_version.software_version_release_id) ||
                            (Robot_info.Software_release_id == current_software_version.software_version_release_id && Robot_info.Software_test_id != 255 && Robot_info.Software_test_id != current_software_version.software_version_test_id))
                    {
                        have_update = false;
                        need_update = true;
                        update_result = mainboard_check_message;
                        required_download_version = current_software_version.software_version_release_id + "." + current_software_version.software_version_test_id;
                    }
                    else
                    {
                        have_update = false;
                        need_update = false;
                        update_result = mainboard_check_message;
                        required_download_version = string.Empty;
                    }

                }
            }
            else if(selected_esb != null)
            {
                // With no robot connected, the caller's ESB selection picks the first row whose
                // esb contains it, and a match always yields need_update.
                current_software_version = GlobalVariables.Software_version_table.Find(current_version => current_version.esb.Contains(selected_esb));
                
                if (current_software_version == null)
                {
                    have_update = true;
                    need_update = false;
                    update_result = "Invalid ESB";
                    required_download_version = string.Empty;
                }
                else
                {
                    have_update = false;
                    need_update = true;
                    update_result = string.Empty;
                    required_download_version = current_software_version.software_version_release_id + "." + current_software_version.software_version_test_id;
                }
            }
            else
            {
                // Neither a connected robot nor an ESB selection, so no lookup is possible.
                have_update = true;
                need_update = false;
                update_result = "Proccess has failed, Try again.";
                required_download_version = string.Empty;
            }

            // Copies the matched row's CRC, memory size, download path and configuration into
            // Robot_info for the later download and burn steps. These fields are left untouched
            // when no row matched.
            if (have_update == false)
            {
                //- for download versions in the update upload
                Robot_info.Rom_crc = current_software_version.Rom_crc;
                Robot_info.Cpu_memory_size = current_software_version.cpu_memory_size;
                // The full path is Http_server_folder_path with the row's relative path appended.
                Robot_info.Software_update_version_path = Http_server_folder_path + current_software_version.Software_version_path;
                Robot_info.Robot_configuration = current_software_version.Configuration;
            }

            return new SoftwareUpdatesEvent(have_update, need_update, update_result, required_download_version);
        }

        /// <summary>
        /// Reads three "key=value" lines: index 0 is have_update, index 1 is need_update, and index
        /// 2 is an optional result text. Split('=')[1] keeps only the text between the first and
        /// second '=', and bool.Parse throws on anything other than True or False. An empty third
        /// line leaves the text empty, and the download version is always empty.
        /// </summary>
        private static SoftwareUpdatesEvent Analyze_software_update_result(List<string> result)
        {
            bool have_update = bool.Parse(result[0].Split('=')[1]);
            bool need_update = bool.Parse(result[1].Split('=')[1]);
            string update_result = string.Empty;
            if (result[2] != string.Empty)
                update_result = result[2].Split('=')[1];

            return new SoftwareUpdatesEvent(have_update, need_update, update_result, "");
        }
        #endregion

        #region Eeprom Setting parameters
        /// <summary>
        /// Writes one CSV row per parameter (id, name, default value, current value) to a new
        /// timestamped file in Temp. On any exception it logs through Catch_exception and returns
        /// false.
        /// </summary>
        public static bool Save_robot_eeprom_to_file()
        {
            try
            {
                // The timestamp uses dots and an underscore, so the file name holds no colon,
                // which Windows file names forbid. A file per second is unique unless two saves
                // fall in the same second, in which case AppendAllText adds to the same file.
                string file_path = Application_local_folder_path + @"Temp\" + Robot_info.Robot_serial_number + " - " + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv";
                string txt = String.Empty;
                foreach (GlobalVariables.APIEepromParameterType eeprom_param in GlobalVariables.Eeprom_param_values)
                {
                    txt += eeprom_param.Parameter_id + "," + eeprom_param.Parameter_name + "," + eeprom_param.Parameter_default_value + "," + eeprom_param.Parameter_value + Environment.NewLine;
                }
                System.IO.File.AppendAllText(file_path, txt);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Save_robot_eeprom_to_file");
                return false;
            }
        }

        /// <summary>
        /// Writes index, name and value rows to User Settings. Load_robot_settings later reads
        /// columns 0 and 2 of these files, so the column order must stay the same.
        /// </summary>
        public static bool Save_robot_setting()
        {
            try
            {
                // Inside the folder Get_robot_settings_List lists
                string file_path = AccessOleDbAPI.File_path(Application_local_folder_path + "User Settings", Robot_info.Robot_serial_number + " - " + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv");
                string txt = String.Empty;
                foreach (GlobalVariables.UserSettingType user_setting in GlobalVariables.User_settings_dictionary)
                {
                    txt += user_setting.Param_index + "," + user_setting.Param_name + "," + user_setting.Param_value + Environment.NewLine;
                }
                System.IO.File.AppendAllText(file_path, txt);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Save_robot_setting");
                return false;
            }
        }

        /// <summary>
        /// Lists the files in User Settings whose names start with the current robot serial. When
        /// get_dates_only is true, the key is the timestamp with the serial prefix and extension
        /// removed; otherwise it is the file name without ".csv". Each value is the file's full
        /// path.
        /// </summary>
        public static Dictionary<string, string> Get_robot_settings_List(bool get_dates_only = true)
        {
            Dictionary<string, string> setting_dictionary = new Dictionary<string, string>();
            System.IO.DirectoryInfo user_settings_folder = new System.IO.DirectoryInfo(Application_local_folder_path + @"User Settings\");
            System.IO.FileInfo[] sorted_files = user_settings_folder.GetFiles().OrderBy(file => file.Name).ToArray();
            foreach (System.IO.FileInfo file in sorted_files)
            {
                // The files of this serial: "<serial> - <date>.csv"
                if (file.Name.StartsWith(Robot_info.Robot_serial_number + " - "))
                {
                    if (get_dates_only)
                        setting_dictionary.Add(file.Name.Replace(Robot_info.Robot_serial_number + " - ", "").Replace(".csv", ""), file.FullName);
                    else
                        setting_dictionary.Add(file.Name.Replace(".csv", ""), file.FullName);
                }
            }
            return setting_dictionary;
        }

        /// <summary>
        /// With no path given, it takes the last entry from Get_robot_settings_List. If no file
        /// exists, Last() throws, and the catch publishes a failed result. Each row is written to
        /// the robot with up to three attempts. A result event is published once: success after all
        /// rows, or failure on the first parameter that still fails after its third attempt.
        /// </summary>
        public static void Load_robot_settings(string path = null)
        {
            try
            {
                if (path == null)
                {
                    path = Get_robot_settings_List().Last().Value;
                }

                System.IO.StreamReader file = new System.IO.StreamReader(System.IO.File.OpenRead(path));
                int retry_amount = 3;
                while (!file.EndOfStream)
                {
                    string line = file.ReadLine();
                    int index, value;
                    // A field that fails to parse leaves 0. For example, the row "17,Blade
                    // height,40" writes value 40 to parameter 17.
                    int.TryParse(line.Split(',')[0], out index);
                    int.TryParse(line.Split(',')[2], out value);

                    // Stops retrying as soon as one write succeeds. After three failures it
                    // publishes false and returns, so the remaining rows are not written.
                    for (int retry = 1; retry <= retry_amount; retry++)
                    {
                        if (Set_robot_eeprom_param(index, (uint)value, true, LONG_TIME_FOR_ROBOT_RESPONSE) == false)
                        {
                            if (retry == retry_amount)
                            {
                                Publish(new Server.Events.LoadSettingsResultEvent(false));
                                return;
                            }
                        }
                        else // no need to retry
                            break;
                    }
                }
                Publish(new Server.Events.LoadSettingsResultEvent(true));
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Load_robot_settings");
                Publish(new Server.Events.LoadSettingsResultEvent(false));
            }
        }
        #endregion

        #region Result Functions
        /// <summary>
        /// Every result, message and log event in this class goes out through this single
        /// publisher.
        /// </summary>
        public static void Publish(BaseEventArgs base_event)
        {
            Publisher.Instance.Publish(base_event);
        }

        #region Get/set dealer info
        /// <summary>
        /// Resets dealer info to a new object whose logo path is the built-in icon, a path relative
        /// to the application.
        /// </summary>
        static void Load_dealer_info()
        {
            Dealer_info = new GlobalVariables.DealerInfoType();
            Dealer_info.Logo_image_path = @"\Icons\Veltevex Logo.png";
        }

        /// <summary>
        /// Only the logo detail is handled. Other values return before saving settings, so they
        /// change nothing.
        /// </summary>
        public static void Set_dealer_info(GlobalVariables.DealerDetails dealer_detail, string dealer_logo_path)
        {
            switch (dealer_detail)
            {
                case GlobalVariables.DealerDetails.logo_path:
                    // This part is to ensure that always the same one will be updated in the DB
                    string file_name = System.IO.Path.GetFileName(dealer_logo_path);
                    // The logo is copied into Company Settings only when no file of that name is
                    // there yet, so an existing file is never overwritten. Dealer_info and the
                    // saved setting keep the original source path, not the path of the copy.
                    if (file_name != string.Empty && !System.IO.File.Exists(Application_local_folder_path + @"Company Settings\" + file_name))
                        System.IO.File.Copy(dealer_logo_path, Application_local_folder_path + @"Company Settings\" + file_name);

                    Dealer_info.Logo_image_path = dealer_logo_path;
                    Properties.Settings.Default.Dealer_logo_image_path = dealer_logo_path;
                    break;
                default:
                    return;
            }
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();
        }

        public static GlobalVariables.DealerInfoType Get_dealer_info()
        {
            return Dealer_info;
        }
        #endregion
               
        /// <summary>
        /// CallerMemberName fills sender_id with the calling method's name, which is appended in
        /// parentheses to the log text.
        /// </summary>
        public static void Add_data_to_log(string type, string message, [System.Runtime.CompilerServices.CallerMemberName] string sender_id = null)
        {
            Publish(new DebugerEvent(type + ": " + message + " (" + sender_id + ")"));
        }

        /// <summary>
        /// Publishes an event with the clear flag set, then empties all de-duplication lists so
        /// that the same texts can be raised again.
        /// </summary>
        public static void Clear_notification()
        {
            Publish(new UserNotificationEvent("", "", "", "", true, ""));
            Notification_messages = new List<string>();
            Robot_messages = new List<string>();
            Robot_system_failures = new List<string>();
            Robot_stop_reasons = new List<string>();
        }

        #region Check For Notifications
        /// <summary>
        /// Turns on telemetry and waits 200 ms before checking for updates. The check runs on the
        /// connected robot's data, and when a version row matches it also updates Robot_info. A
        /// "new software" notice carrying the "Burn." action is raised when Have_update is true,
        /// and only once until Clear_notification runs.
        /// </summary>
        public static async void Check_for_notifications()
        {           
            string message = string.Empty;
            Robot_enable_telemetry(null, 0);
            await Task.Delay(200);
            if (Get_Software_Update_Event().Have_update == true)
            {
                message = "A new robot software is available";
                if (!Notification_messages.Contains(message))
                {
                    Notification_messages.Add(message);
                    Publish(new UserNotificationEvent(message, "", "", "", false, "Burn."));
                }
            }

            //- Alert if robot is stolen
            string[] stolen_robot_result =  API.PriorityAPI.Check_stolen_robot_flag(Robot_info.Robot_serial_number);
            if (stolen_robot_result.Length > 1 && stolen_robot_result[1] == "Y")
                Send_notifications("The robot is reported stolen");
        }

        /// <summary>
        /// Publishes a general notice only the first time a given text is seen since the last
        /// Clear_notification.
        /// </summary>
        public static async void Send_notifications(string message)
        {
            if (!Notification_messages.Contains(message))
            {
                Notification_messages.Add(message);
                Publish(new UserNotificationEvent(message, "", "", "", false, ""));
            }         
        }

        /// <summary>
        /// A text already in the general list is skipped for every category. Otherwise each
        /// category keeps its own list and publishes the text in its own slot of
        /// UserNotificationEvent.
        /// </summary>
        public static void Send_robot_message_Notification(string message, GlobalVariables.RobotMessageType robot_message_type)
        {
            if (!Notification_messages.Contains(message))
            {
                switch (robot_message_type)
                {
                    case GlobalVariables.RobotMessageType.User_message:
                        if (!Robot_messages.Contains(message))
                        {
                            Robot_messages.Add(message);
                            // The status words N/A, Failure, Passed and Wait are recorded as seen
                            // but never shown to the user.
                            if (message != "N/A" && message != "Failure" && message != "Passed" && message != "Wait")
                                Publish(new UserNotificationEvent("", message, "", "", false, ""));
                        }
                        break;
                    case GlobalVariables.RobotMessageType.System_failure:
                        if (!Robot_system_failures.Contains(message))
                        {
                            Robot_system_failures.Add(message);
                            Publish(new UserNotificationEvent("", "", message, "", false, ""));
                        }
                        break;
                    case GlobalVariables.RobotMessageType.Stop_reason:
                        if (!Robot_stop_reasons.Contains(message))
                        {
                            Robot_stop_reasons.Add(message);
                            Publish(new UserNotificationEvent("", "", "", message, false, ""));
                        }
                        break;                   
                    default:
                        break;

                }
            }           
        }

        #endregion

        #region Set Report tables
        public static void Last_robot_operation_get_tables()
        {
        }
        #endregion

        /// <summary>
        /// Exceptions from the listed callers are dropped without any log. All others go both to
        /// the debug event stream and to the log file, with the caller name, the line number and
        /// any description.
        /// </summary>
        public static void Catch_exception(Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string caller_name = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int line_number = 0, string error_description = "")
        {
            switch (caller_name)
            {
                case "Get_all_files":
                case "Insert_priority_result_to_priority_robot_params":
                case "Check_for_available_ports":
                case "Init_debug_excel_param":
                    break;
                default:
                    Add_data_to_log(caller_name, ex.Message);
                    Add_line_to_log_file("EXCEPTION!!!", "Error - " + error_description + ", Line - " + line_number + ", method name - " + caller_name + ", Exception - " + ex.Message);
                    break;
            }
        }

        /// <summary>
        /// Sends a header, text and optional image to the UI as a UserMessageEvent rather than
        /// showing a dialog directly.
        /// </summary>
        public static void Show_user_message(string header, string message, string image_path = null)
        {
            Publish(new UserMessageEvent(header, message, image_path));
        }

        #endregion
    }
}

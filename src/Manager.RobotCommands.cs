/*
 * Collects the commands the server sends to a connected robot, plus the debug capture and settings
 * toggles around them. Debug packets are handled in two ways. Add_debug_row_to_text_file appends
 * each packet to two temporary text files. Add_new_debug_line_to_excel_file queues a copy of each
 * packet and wakes a background thread, through Background_thread_state and
 * Robot_background_thread_pause_event, so rows can be written into an Excel workbook through
 * Add_debug_row_to_excel. Init_debug_excel_param must run before rows are queued, because it
 * creates the workbook, the sheet-index dictionary, the queue and the user-selection table that
 * the later steps use. Save_debug_file drains that queue, saves and releases the workbook. Most
 * other methods are thin wrappers over Robot_api, or multi-step procedures such as mainboard
 * replacement and firmware burning, that report their outcome through Publish events rather than
 * return values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    public static partial class Manager
    {
        #region Public Functions

        /// <summary>
        /// Looks in Debug_info_Table for rows of the current robot type and the given debug id, and
        /// takes the first row that has a parameter named param_name. It sets Show_param on that
        /// one parameter only, so a name repeated in later rows of the same debug type is left as
        /// it was. If no row holds the name, indexing the empty list throws, and the exception goes
        /// to Catch_exception. Show_param decides whether Add_debug_row_to_excel copies the value
        /// into the user-selection table.
        /// </summary>
        public static void Set_robot_gebug_parameter_visibility(int debug_type, string param_name, bool is_enable)
        {
            try
            {
                List<GlobalVariables.DebugInfoType> debug_info_type_list = GlobalVariables.Debug_info_Table.FindAll(current_debug_type => current_debug_type.Robot_type == Robot_info.Robot_type && current_debug_type.Debug_id == debug_type);
                var matching_debug_info = debug_info_type_list.Where(current_row => current_row.Debug_data.Find(current_param => current_param.Name == param_name) != null).ToList()[0];
                matching_debug_info.Debug_data.Find(current_param => current_param.Name == param_name).Show_param = is_enable;
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Set_robot_gebug_parameter_visibility", 964);
            }
        }

        /// <summary>
        /// Sends the bitmap to the robot (second argument 0) and caches it in robot_debug_bitmap
        /// once the send call returns.
        /// </summary>
        public static void Set_robot_debug_misc_bitmap(uint param_value)
        {
            Robot_api.Robot_set_debug_misc_bitmap(param_value, 0);
            robot_debug_bitmap = param_value;
        }

        /// <summary>
        /// A null argument queues nothing but still runs the wake-up below; Save_debug_file relies
        /// on this to nudge the background thread. Queuing depends only on the queue list existing,
        /// while the wake-up depends on Enable_excel_file.
        /// </summary>
        public static void Add_new_debug_line_to_excel_file(GlobalVariables.DebugInfoType debug_info)
        {
            // The robot overwrites one DebugInfoType per debug row with each packet, so a copy of
            // the row as it is now is queued; the background thread takes it under the lock.
            if (debug_info != null && Debug_selection_data_to_save != null)
                lock (Debug_selection_data_to_save)
                    Debug_selection_data_to_save.Add(new GlobalVariables.DebugInfoType { Debug_name = debug_info.Debug_name, Debug_row_number = debug_info.Debug_row_number, Time_stamp = debug_info.Time_stamp,
                        Debug_data = debug_info.Debug_data.Select(param => new GlobalVariables.DebugInfoType.DebugParametersType { Show_param = param.Show_param, Name = param.Name, Value = param.Value }).ToList() });

            if (Enable_excel_file)
            {
                // The state is set before the event is signalled, so the thread sees
                // Save_debug_param as soon as it resumes.
                Background_thread_state = GlobalVariables.BackgroundThreadState.Save_debug_param;
                Robot_background_thread_pause_event.Set();
            }
        }

        /// <summary>
        /// Resets all Excel capture state for a new debug session. Any earlier workbook is released
        /// first. The "User Selection" sheet is created first, and its index is kept in Sheets_name
        /// so Save_debug_file can write the selection table there later. Excel_file_empty starts
        /// true, so a save with no rows skips the Excel branch.
        /// </summary>
        public static void Init_debug_excel_param()
        {
            try
            {
                if (Enable_excel_file)
                {
                    Release_excel_file();

                    Debug_excel = new ExcelAPI();
                    Sheets_name = new Dictionary<string, int>();
                    Debug_selection_data_to_save = new List<GlobalVariables.DebugInfoType>();
                    int index_for_new_sheet = Debug_excel.Create_excel_application("User Selection");
                    Sheets_name.Add("User Selection", index_for_new_sheet);
                    Debug_user_selection_table = new DataTable();
                    // The table starts with only the time-stamp column; Add_debug_row_to_excel
                    // adds a column for each selected parameter the first time its name appears.
                    Debug_user_selection_table.Columns.Add("Time Stamp");
                    Excel_file_empty = true;
                }
                // The temporary text files are deleted whether or not Excel is enabled.
                // File.Delete does not fail on a missing file, but a missing Temp folder throws.
                // That exception is caught below, and the second delete is then skipped.
                File.Delete(Application_local_folder_path + "Temp\\" + Debug_file_name + ".txt");
                File.Delete(Application_local_folder_path + "Temp\\unfiltered_" + Debug_file_name + ".txt");
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Init_debug_excel_param", 1008);
            }
        }

        /// <summary>
        /// The text part moves the temporary filtered file to file_path\file_name.txt and records
        /// the outcome in Responses. An exception replaces the message instead of adding to it.
        /// Everything said is published once at the end with the finish state.
        /// </summary>
        public static void Save_debug_file(string file_path, string file_name, bool override_file)
        {
            // Stop Debug
            Set_debug_parameters(false);

            // Save Text file
            string Responses = string.Empty;
            try
            {
                if (File.Exists(Application_local_folder_path + "Temp\\" + Debug_file_name + ".txt"))
                {
                    Move_File(Application_local_folder_path + "Temp\\" + Debug_file_name + ".txt", file_path + "\\" + file_name + ".txt", false);
                    Responses = "Text File Saved";
                }
                else
                    Responses += "There is no text file to save.";
            }
            catch (Exception)
            {
                Responses = "Error, Text File Not Saved";
            }

            // Save Excel file
            if (Enable_excel_file && Excel_file_empty == false)
            {
                // Busy-waits until the background thread has drained every queued debug row into
                // the workbook, publishing the remaining count on each pass and waking the thread
                // again (its retry budget can send it idle with rows left); the Excel file must
                // not be saved while rows are still pending.
                while (Debug_selection_data_to_save.Count() != 0)
                {
                   Add_new_debug_line_to_excel_file(null);
                   Publish(new Events.UpdateProgressBarEvent(GlobalVariables.ProccesState.in_proccess, double.NaN, "Left Rows: " + Debug_selection_data_to_save.Count().ToString()));
                }
                // The user-selection table is written only after the queue is empty, so it holds
                // every selected value.
                Debug_excel.Add_table(Debug_user_selection_table, Sheets_name["User Selection"], "User Selection", true, 0);
                // The directory and file name come from the joined path. For example, file_path
                // "C:\logs" and file_name "run1" give directory "C:\logs" and name "run1".
                Debug_excel.Save_excel(Path.GetDirectoryName(file_path + "\\" + file_name), Path.GetFileName(file_path + "\\" + file_name), override_file);
                // Releasing sets Excel_file_empty back to true, so a second save with no new rows
                // skips the Excel branch.
                Release_excel_file();
                Responses += Environment.NewLine + "Excel File Saved";
            }
            Publish(new Events.UpdateProgressBarEvent(GlobalVariables.ProccesState.finish, double.NaN, Responses));
        }

        /// <summary>
        /// Does nothing when no workbook was ever created. Debug_excel is not set to null, so a
        /// later call calls Release_excel again on the same object.
        /// </summary>
        public static void Release_excel_file()
        {
            // Release Excel
            if (Debug_excel != null)
            {
                Debug_excel.Release_excel();
                Excel_file_empty = true;
            }
        }

        /// <summary>
        /// Flattens the parameter names of every matching debug row into one list, in table order.
        /// A name that appears in several rows is listed each time, and the list is empty when
        /// nothing matches.
        /// </summary>
        public static List<string> Get_robot_all_debug_parameters(int debug_type)
        { 
            return GlobalVariables.Debug_info_Table.
                    FindAll(selected_debug => selected_debug.Robot_type == Robot_info.Robot_type && selected_debug.Debug_id == debug_type).
                    SelectMany(debug_data => debug_data.Debug_data.Select(names => names.Name)).ToList(); 
        }

        
        /// <summary>
        /// Each call opens, appends to and closes both files, so every row is on disk before the
        /// call returns. Only Environment.NewLine ("\r\n" on Windows) is removed, so each call adds
        /// exactly one line per file. For example, "a\r\nb" becomes "ab", while a lone "\n" stays.
        /// If the first file throws, the unfiltered line for that row is not written, and the two
        /// files differ by that row.
        /// </summary>
        public static void Add_debug_row_to_text_file(string row_data, string unfiltered_raw_data)
        {
            try
            {
                using (Debug_file = File.AppendText(Application_local_folder_path + "Temp\\" + Debug_file_name + ".txt"))
                {
                    Debug_file.WriteLine(row_data.Replace(Environment.NewLine, ""));
                }

                using (Unfiltered_debug_file = File.AppendText(Application_local_folder_path + "Temp\\unfiltered_" + Debug_file_name + ".txt"))
                {
                    Unfiltered_debug_file.WriteLine(unfiltered_raw_data.Replace(Environment.NewLine, ""));
                }
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Add_debug_row_to_text_file", 1086);
            }
        }

        /// <summary>
        /// Each debug name and row number gets its own sheet; for example, Debug_name "Motors" with
        /// row number 2 goes to sheet "Motors_2". The header of time stamp plus parameter names is
        /// written only when the sheet is created. Later rows are placed by parameter order under
        /// that header. Every parameter value is written to the sheet whether or not it is
        /// selected. The method needs Init_debug_excel_param to have run first; otherwise the null
        /// fields throw and Catch_exception handles it.
        /// </summary>
        public static void Add_debug_row_to_excel(GlobalVariables.DebugInfoType debug_info_type)
        {
            try
            {
                if (debug_info_type == null)
                    return;

                // The flag is set before any writing, so a row that fails partway still marks the
                // workbook as having content to save.
                Excel_file_empty = false; // mark that the excel file is not empty 

                List<string> new_row = new List<string>();
                List<string> new_page_first_row = new List<string>();

                string sheetName = debug_info_type.Debug_name + "_" + debug_info_type.Debug_row_number;

                if (!Sheets_name.ContainsKey(sheetName))
                {
                    Sheets_name.Add(sheetName, Debug_excel.Create_new_sheet(sheetName));
                    new_page_first_row.Add("Time Stamp");
                    new_page_first_row.AddRange(debug_info_type.Debug_data.Select(param => param.Name));
                    Debug_excel.Add_row(Sheets_name[sheetName], new_page_first_row, true);
                    new_page_first_row = new List<string>();
                }

                new_row.Add(debug_info_type.Time_stamp);

                foreach (GlobalVariables.DebugInfoType.DebugParametersType param in debug_info_type.Debug_data)
                {
                    new_row.Add(param.Value);
                    if (param.Show_param == true)
                    {
                        // Selected parameters sharing one time stamp are merged into the last row
                        // of the user-selection table; a new time stamp starts a new row, and
                        // columns are added the first time a parameter name appears. The time
                        // stamps are compared as text.
                        if (Debug_user_selection_table.Rows.Count == 0 || (Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]["Time Stamp"].ToString() != debug_info_type.Time_stamp))
                        {
                            // Example: packets from rows A and B both stamped "10:00:01", with x
                            // selected in A and y in B, give one table row {10:00:01, x, y}. A
                            // packet stamped "10:00:02" starts a new row, and cells not set in
                            // that row stay empty. A packet with no selected parameters adds no
                            // row.
                            Debug_user_selection_table.Rows.Add();
                            Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]["Time Stamp"] = debug_info_type.Time_stamp;
                        }
                        if (!Debug_user_selection_table.Columns.Contains(param.Name))
                            Debug_user_selection_table.Columns.Add(param.Name);
                        Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1][param.Name] = param.Value;
                    }
                }
                Debug_excel.Add_row(Sheets_name[sheetName], new_row, true);
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Add_debug_row_to_excel");
            }
        }

        /// <summary>
        /// Updates the in-memory flags and saves them to user settings every time. Unlike the
        /// toggles below, there is no early return for unchanged values, and no event is published.
        /// </summary>
        public static void Set_debug_window_view_configuration(bool debug_show_raw_data_window, bool debug_show_selection_window, bool debug_show_graph_window)
        {
            Debug_show_raw_data_window = debug_show_raw_data_window;
            Debug_show_selection_window = debug_show_selection_window;
            Debug_show_graph_window = debug_show_graph_window;
            
            Properties.Settings.Default.Debug_window_show_raw_data = debug_show_raw_data_window;
            Properties.Settings.Default.Debug_window_show_selection = debug_show_selection_window;
            Properties.Settings.Default.Debug_window_show_graph = debug_show_graph_window;
            Properties.Settings.Default.Save();
            // Reload runs after Save, so the values in memory are the ones just written.
            Properties.Settings.Default.Reload();

        }

        /// <summary>
        /// Returns early when the value is unchanged, so a repeated enable does not re-run the init
        /// and discard a workbook that is being filled. Enabling re-runs Init_debug_excel_param,
        /// which also deletes the temporary text files, and disabling releases the workbook.
        /// </summary>
        public static void Enable_debug_excel_file(bool enable)
        {
            if (Enable_excel_file == enable)
                return;

            Enable_excel_file = enable;
            Properties.Settings.Default.Enable_excel_file = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();
            if (enable)
            {
                Init_debug_excel_param();
            }
            else
            {
                Release_excel_file();
            }
        }

        public static void Select_language(GlobalVariables.LanguagesType language)
        {
            if (language == GlobalVariables.Selected_language) return;
            GlobalVariables.Selected_language = language;
            // The language is stored as its GetHashCode value, which for an int-backed enum is its
            // numeric value.
            Properties.Settings.Default.Selected_language = language.GetHashCode();
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();
        }

        /// <summary>
        /// This is the only settings toggle here that publishes DebugWindowConfigurationEvent,
        /// carrying every current window and capture flag so listeners can refresh together.
        /// </summary>
        public static void Enable_debug_auto_start(bool enable)
        {
            if (Debug_auto_start_enable == enable)
                return;

            Debug_auto_start_enable = enable;
            Properties.Settings.Default.debug_auto_start_enable = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();

         Publish(new Events.DebugWindowConfigurationEvent(Debug_show_raw_data_window, Debug_show_selection_window, Debug_show_graph_window, Enable_excel_file, Debug_auto_start_enable, Robot_sleep_mode_enable));

        }

        /// <summary>
        /// Only saves the flag locally; no command is sent to the robot here.
        /// </summary>
        public static void Enable_robot_sleep_mode(bool enable)
        {
            if (Robot_sleep_mode_enable == enable)
                return;

            Robot_sleep_mode_enable = enable;
            Properties.Settings.Default.Robot_sleep_mode_enable = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();
        }
        
        /// <summary>
        /// The name is turned into an index of the "MiscellaneousType" enum before sending. Without
        /// wait_for_ack the method returns true whatever the send reported, so only a waited call
        /// can return false.
        /// </summary>
        public static bool Robot_miscellaneous(string miscellaneous_type, List<byte> parameters, bool wait_for_ack=false, int max_waiting_time=SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
             bool sent_ack = Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", miscellaneous_type),parameters, wait_for_ack, max_waiting_time);
             if (wait_for_ack)
                 return sent_ack;
             else
                 return true;
        }

        /// <summary>
        /// The result is always written to the log file, while the FactoryDefaultEvent is published
        /// only when show_message_to_user is set. The message is the readable enum name followed by
        /// " Success." or " Failed.".
        /// </summary>
        public static void Robot_factory_default(RobotAPI.FactoryDefaultType factory_default_type, bool wait_for_ack=false, int max_waiting_time = LONG_TIME_FOR_ROBOT_RESPONSE, bool show_message_to_user = false)
        {
            bool received = Robot_api.Factory_default_performe(factory_default_type, wait_for_ack, max_waiting_time);

            if (show_message_to_user)
            {
                string responses = string.Empty;
                if (received)
                    responses = GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + " Success.";
                else
                    responses = GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + " Failed.";

                Publish(new Events.FactoryDefaultEvent(received, responses, factory_default_type));
            }
            Add_line_to_log_file("Factory Default " + GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()),
                                 received.ToString());
        }

        /// <summary>
        /// With wait_for_wake_up, it pauses SHORT_TIME_FOR_ROBOT_RESPONSE and then sends one dummy
        /// message that waits up to 3000 ms. The dummy's result is ignored, and the returned value
        /// is still the reset acknowledgement, not whether the robot answered afterwards.
        /// </summary>
        public static bool Robot_reset(bool wait_for_wake_up, bool wait_for_ack=false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            bool ack_received = Robot_api.Reset(wait_for_ack, max_waiting_time);
            if (wait_for_wake_up)
            {
                Thread.Sleep(SHORT_TIME_FOR_ROBOT_RESPONSE);

                    Robot_dummy(3000);

            }
            return ack_received;
        }

        /// <summary>
        /// Used as a liveness probe by Robot_reset and Wait_for_robot_response.
        /// </summary>
        public static bool Robot_dummy(int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
           return Robot_api.Dummy(max_waiting_time);
        }

        public static void Final_test_enable()
        {
            Robot_api.Final_test_enable();
        }

        public static GlobalVariables.RobotType Robot_get_type(bool wait_for_ack=false, int max_waiting_time=SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Robot_get_type(wait_for_ack,max_waiting_time);
        }

        public static void Robot_fake_button_press(byte button_index)
        {
            Robot_api.Robot_fake_button_press(button_index);
        }

        /// <summary>
        /// The mow-motor call takes the PWM values before the directions, while the drive-motor
        /// call below takes the directions first; callers must match each order.
        /// </summary>
        public static void Robot_mow_motors_enable(short time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            Robot_api.Mow_motors_enable(time,left_pwm,right_pwm,left_direction,right_direction);
        }
        public static void Robot_drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm)
        {
            Robot_api.Drive_motors_enable(left_direction, right_direction, left_pwm, right_pwm);
        }

        /// <summary>
        /// Runs the replacement steps in a fixed order. First it checks for software updates and
        /// requires a connected robot. Then it reads the mainboard serial, updates the remote
        /// priority parameters, writes the robot serial and software version to eeprom, applies a
        /// type-specific step and re-sends the Bluetooth identity. Finally it resets the robot.
        /// Each failed step logs, publishes a MainboardReplecementEvent and stops. The returned
        /// value is null on every path, so the outcome is known only through events and the log.
        /// </summary>
        public static Task Robot_mainboard_replacement(string serial_number)
        {
            try
            {
                Add_line_to_log_file("Mainboard Replacement", "Start, Robot serial- " + serial_number);

                Events.SoftwareUpdatesEvent software_updates_event = Get_Software_Update_Event();
                if (software_updates_event.Check_Fail)
                {
                    // A failed update check sets the event's second flag, and a pending update
                    // sets the third; both stop before anything is written to the robot.
                    Publish(new Events.MainboardReplecementEvent(software_updates_event.Error_message, true, false));
                    Add_line_to_log_file("Mainboard Replacement", "software_updates_event.Check_Fail");
                    return null;
                }
                else if(software_updates_event.Have_update)
                {
                    Publish(new Events.MainboardReplecementEvent("", false, true));
                    Add_line_to_log_file("Mainboard Replacement", "software_updates_event.Have_update");
                    return null;
                }

                string responses = string.Empty;
                int mainboard_serial_number_string_id = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER");

                if (Robot_info.Is_connected == false)
                {
                    responses = "Please Connect Robot before performe mainboard replacement";
                    Add_line_to_log_file("Mainboard Replacement", "Robot not Connected");
                    Publish(new Events.MainboardReplecementEvent(responses, false, false));
                    return null;
                }
                // The same string id is passed as both bounds, so only the mainboard serial string
                // is requested before Robot_info's mainboard data is sent in the next step.
                if (Get_robot_eeprom_strings(mainboard_serial_number_string_id, mainboard_serial_number_string_id, LONG_TIME_FOR_ROBOT_RESPONSE) == false)
                {
                    responses = "eeprom get problem - Check communication with robot";
                    Add_line_to_log_file("Mainboard Replacement", "can't get mainboard serial number");
                    Publish(new Events.MainboardReplecementEvent(responses, false, false));
                    return null;
                }
                else
                {
                    responses = API.PriorityAPI.Update_priority_parameters(serial_number, (int)Robot_info.Robot_type, Robot_info.Mainboard_version, Robot_info.Mainboard_serial_number, API.PriorityAPI.PriorityUpadateParamsProcedure.Mainboard_replacement);
                    Add_line_to_log_file("Mainboard Replacement", "Mainboard_replacement_result - " + responses);
                    // An empty reply or one containing the "Unsuccessful" text stops the
                    // procedure; any other reply is expected to be the software version number
                    // that is parsed below.
                    if (responses == string.Empty || responses.Contains("Replacement procedure was: Unsuccessful"))
                    {
                        Publish(new Events.MainboardReplecementEvent(responses, false, false));
                        return null;
                    }
                    
                    int robot_serial_number_string_id = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER");
                    if (Robot_api.Robot_set_eeprom_string(robot_serial_number_string_id, serial_number) == false)
                    {
                        responses = "eeprom set problem - Check communication with robot";
                        Add_line_to_log_file("Mainboard Replacement", "Set eeprom string fail");
                        Publish(new Events.MainboardReplecementEvent(responses, false, false));
                        return null;
                    }
                    int software_version_param_id = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_SOFTWARE_VERSION");
                    // For example, a reply of "4" gives software_version 4. A non-numeric reply
                    // throws here and goes to the catch below, which publishes no event.
                    uint software_version = uint.Parse(responses);
                    Add_line_to_log_file("Mainboard Replacement", "software_version - " + software_version.ToString());
                    if (Robot_api.Robot_set_eeprom_param((byte)software_version_param_id, software_version) == false) // set software version
                    {
                        responses = "eeprom set problem - Check communication with robot";
                        Add_line_to_log_file("Mainboard Replacement", "Set eeprom string fail");
                        Publish(new Events.MainboardReplecementEvent(responses, false, false));
                        return null;
                    }

                    if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                    {
                        // The event is reset before the request, so WaitOne can only complete for
                        // a reply to this telemetry request.
                        Robot_api.Api_params_returned.Reset();
                        Robot_api.Robot_get_telemetry();
                        if (!Robot_api.Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                        {
                            responses = "Check communication with robot";
                            Add_line_to_log_file("Mainboard Replacement", "RX get telemetry failed");
                            Publish(new Events.MainboardReplecementEvent(responses, false, false));
                            return null;
                        }
                    }

                    switch (Robot_info.Robot_type)
                    {
                        case GlobalVariables.RobotType.RS_robot:
                        case GlobalVariables.RobotType.RC_robot:
                            // RS and RC robots get a hardware factory default that waits up to
                            // 1500 ms for an acknowledgement and shows no message. The result is
                            // ignored, and the long pause gives the robot time before the
                            // Bluetooth steps.
                            Robot_factory_default(RobotAPI.FactoryDefaultType.Factory_default_hardware, true, 1500, false);
                            Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                            int rx_model_param_id = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ROBOT_MODEL_ID");
                            uint rx_model = 0;
                            // The model id is derived from the version: 0 to 3 are used as they
                            // are, and higher values drop by one, so 3→3, 4→3, 5→4.
                            if (software_version <= 3)
                                rx_model = software_version;
                            else
                                rx_model = software_version-1;
                            if (Robot_api.Robot_set_eeprom_param(rx_model_param_id, rx_model) == false)
                            {
                                responses = "eeprom set problem - Check communication with robot";
                                Publish(new Events.MainboardReplecementEvent(responses, false, false));
                                return null;
                            }
                            break;
                        default:
                            responses = "Invalid Robot Type";
                            Publish(new Events.MainboardReplecementEvent(responses, false, false));
                            return null;
                    }
                    Add_line_to_log_file("Mainboard Replacement", " set ble device name start");
                    // Each pass waits 250 ms, sends the command, then checks for a BLE connection
                    // up to 20 times. Each check sleeps 250 ms and waits up to 250 ms, so a pass
                    // can take about 10 s. A BLE connection ends the loop. Otherwise the loop ends
                    // after one pass for RX robots or once a UART connection is seen, and it keeps
                    // repeating while neither happens.
                    int delay_time = 250;
                    int counter_number = 20;
                    bool ble_connected = false;
                    do
                    {
                        Thread.Sleep(delay_time);
                        Robot_miscellaneous("bluetooth_mainboard_serial_number", new List<byte>());
                        for (int i = 0; i < counter_number; i++)
                        {
                            Thread.Sleep(delay_time);
                            if (Robot_api.Wait_for_ble_connection(delay_time))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        Thread.Sleep(delay_time);
                    } while (Robot_api.Wait_for_uart_connection(delay_time) == false && Robot_info.Robot_type != GlobalVariables.RobotType.RX_robot);

                    // The device-name block runs twice with identical steps, so the name command
                    // is sent in two separate rounds. Each round ends on the same BLE, UART or RX
                    // condition as the block above.
                    Thread.Sleep(delay_time);
                    ble_connected = false;
                    do
                    {
                        Thread.Sleep(delay_time);
                        Robot_miscellaneous("bluetooth_device_name", new List<byte>());
                        for (int i = 0; i < counter_number; i++)
                        {
                            Thread.Sleep(delay_time);
                            if (Robot_api.Wait_for_ble_connection(delay_time))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        Thread.Sleep(delay_time);
                    } while (Robot_api.Wait_for_uart_connection(delay_time) == false && Robot_info.Robot_type != GlobalVariables.RobotType.RX_robot);

                    Thread.Sleep(delay_time);
                    ble_connected = false;
                    do
                    {
                        Thread.Sleep(delay_time);
                        Robot_miscellaneous("bluetooth_device_name", new List<byte>());
                        for (int i = 0; i < counter_number; i++)
                        {
                            Thread.Sleep(delay_time);
                            if (Robot_api.Wait_for_ble_connection(delay_time))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        Thread.Sleep(delay_time);
                    } while (Robot_api.Wait_for_uart_connection(delay_time) == false && Robot_info.Robot_type != GlobalVariables.RobotType.RX_robot);

                    Add_line_to_log_file("Mainboard Replacement", " set ble device name finished");

                    responses = "Mainboard Replacement procedure Finished Successfully." + Environment.NewLine +
                                "Factory default hardware was done." + Environment.NewLine +
                                "Note: These Calibrations must be executed:" + Environment.NewLine;
                    // The required calibrations listed in the message depend on the robot type.
                    if (Robot_info.Robot_type == GlobalVariables.RobotType.RS_robot)
                    {
                        responses += "1. Wire Calibration." + Environment.NewLine +
                                     "2. Front Wheel Calibration." + Environment.NewLine +
                                     "3. Bumper Calibration." + Environment.NewLine +
                                     "4. Tilt Calibration.";                            
                    }
                    else if (Robot_info.Robot_type == GlobalVariables.RobotType.RC_robot)
                    {
                        responses += "1. Wire Calibration." + Environment.NewLine +
                                     "2. Front Wheel Calibration." + Environment.NewLine +
                                     "3. Tilt Calibration.";
                    }
                    else if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                    {
                        responses += "1. Drive Calibration." + Environment.NewLine;
                    }

                    // The robot is reset and waited for before the final event is published, and
                    // the eeprom strings are then read again.
                    Robot_reset(true);
                    Publish(new Events.MainboardReplecementEvent(responses, false, false));
                    Get_robot_eeprom_strings(0, -1);
                }
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Robot_mainboard_replacement", 1547);
            }
            return null;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; its progress and errors reach the user
        /// through published events and Catch_exception. Whether the burn succeeds or the download
        /// fails, periodic communication is turned back on before returning.
        /// </summary>
        public static async void Robot_burnning(GlobalVariables.RobotType robot_type, string baud_rate, string path = null, string com_port = null, bool verify = false)
        {
            if (path == null)
            {
                string software_version_file_name = Path.GetFileName(Robot_info.Software_update_version_path);
                // With no explicit path, the firmware file is taken from the local Software
                // Versions folder, downloaded there first if missing; a download that fails or
                // leaves a zero-length file is reported as not found on the server, and nothing
                // is burned or kept.
                software_version_local_full_path = Application_local_folder_path + "Software Versions\\" + software_version_file_name;
                if (!File.Exists(software_version_local_full_path))
                {
                    long server_software_version_size = 0;
                    try
                    {
                        await File_download_http(Robot_info.Software_update_version_path, software_version_local_full_path);
                    }
                    catch (Exception ex)
                    {
                        Catch_exception(ex, "Robot_burnning");
                    }
                    // A file that is missing after the download counts as size 0, so a failed and
                    // an empty download are handled the same way.
                    server_software_version_size = File.Exists(software_version_local_full_path) ? new FileInfo(software_version_local_full_path).Length : 0;
                    if (server_software_version_size == 0)
                    {
                        Publish(new Events.UpdateProgressBarEvent(GlobalVariables.ProccesState.file_download, 0, "Can't Find the file in the server, Please check your FTP connection."));
                        File.Delete(software_version_local_full_path);
                        Robot_enable_periodic_communication(true);
                        return;
                    }
                    else
                        Publish(new Events.UpdateProgressBarEvent(GlobalVariables.ProccesState.file_download, 0, "Download Burning File"));
                }
                path = software_version_local_full_path;
            }
            await Burn_new_software_version(robot_type, baud_rate, path, com_port, false);
            Robot_enable_periodic_communication(true);
            // After burning, eeprom strings 0 to 3 are requested with the long timeout.
            Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE);
        }

        public static void Robot_remote_control(bool mow_enable, bool down_enable, bool up_enable, bool right_enable, bool left_enable)
        {
            Robot_api.Remote_control_enable( mow_enable, down_enable, up_enable, right_enable, left_enable);
        }
        /// <summary>
        /// Writes the flag, waits 400 ms and reads the parameter back, repeating up to max_retry
        /// times until the value matches. The default 3 means at most three writes and about 1.2 s
        /// of waiting. A max_retry of 0 or less returns false without writing.
        /// </summary>
        public  static bool Robot_set_gsm_enable_flag(bool gsm_enable, int max_retry = 3)
        {
            uint gsm_flag_to_set = gsm_enable ? (uint)1 : 0;

            short gsm_enable_param_id = (short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            for (int i = 0; i < max_retry; i++)
            {
                Robot_api.Robot_set_eeprom_param(gsm_enable_param_id, gsm_flag_to_set);
                System.Threading.Thread.Sleep(400);
                if (Get_robot_eeprom_parameter_value_by_index(gsm_enable_param_id) == gsm_flag_to_set)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Without a known ROM CRC it publishes a failure at once. Otherwise it tries up to three
        /// requests and compares the stored CRC with the first parameter of the last
        /// "rom_memory_test" response. The event is true only when they match, and a robot that
        /// never answers gets the "No Connection to Robot" text.
        /// </summary>
        public static void Robot_check_rom_crc()
        {
            if (Robot_info.Rom_crc == null)
            {
                Publish(new Events.RomCrcTestEvent(false, "Unknown Rom CRC"));
                return;
            }

            bool response = false;
            for (int trials = 0;trials<3;trials++)
            {
                if (Robot_api.Robot_get_rom_crc(true, ROBOT_CONNECTOR_KEEP_ALIVE_DEFAULT_TIME))
                {
                    response = true;
                    break;
                }
            }
            if (response == false)
                Publish(new Events.RomCrcTestEvent(false, "No Connection to Robot"));
            else
            {
                if (Robot_info.Rom_crc == Robot_api.Response_info[Get_api_message_id("rom_memory_test")].api_parameters[0].parameter)
                    Publish(new Events.RomCrcTestEvent(true, ""));
                else
                    Publish(new Events.RomCrcTestEvent(false, ""));
            }
        }

        /// <summary>
        /// A null parameters list is treated as empty. For "Eeprom_param_set" each value is
        /// expanded by Convert_long_value_to_byte_array into several bytes. For every other message
        /// each value is cut to its low byte, so 0x1234 is sent as 0x34. The raw bytes returned by
        /// Robot_api are passed through.
        /// </summary>
        public static byte[] Robot_api_message(string api_message_name, List<uint> parameters = null, int parameter_id = 0, byte bitmap = 0, bool wait_for_ack = false, int max_waiting_time= SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            List<byte> prepared_message_parameters = new List<byte>();
            int api_message_id = Get_index_of_enum_value("ApiMessageId", api_message_name);
            foreach (uint message_parameter in parameters ?? new List<uint>())
            {
                if (api_message_name == "Eeprom_param_set")
                {
                    prepared_message_parameters.AddRange(GlobalFunctions.Convert_long_value_to_byte_array(message_parameter).ToList());
                }
                else
                {
                    prepared_message_parameters.Add((byte)message_parameter);
                }
            }
           return Robot_api.Robot_send_api_message(api_message_id, prepared_message_parameters, parameter_id, bitmap, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Sends dummy messages until one is answered, pausing 10 ms between tries; a
        /// max_waiting_time of -1 means no limit. The time limit is checked only between dummy
        /// calls, so the wait can overrun it by one dummy timeout. RobotResponseEvent is published
        /// whether the robot answered or time ran out.
        /// </summary>
        public static async void Wait_for_robot_response(bool publish_response=true, int max_waiting_time=-1)
        {
            Stopwatch waiting_stopwatch = new Stopwatch();
            waiting_stopwatch.Restart();
            while (!Robot_dummy(Manager.SHORT_TIME_FOR_ROBOT_RESPONSE) && (max_waiting_time== -1 || waiting_stopwatch.ElapsedMilliseconds < max_waiting_time))
            {
                await Task.Delay(10);
            }
            waiting_stopwatch.Stop();
            if(publish_response)
                Publish(new Events.RobotResponseEvent());
        }

        /// <summary>
        /// Returns the shared table itself when it is loaded, and an empty list otherwise, so
        /// callers never get null.
        /// </summary>
        public static List<GlobalVariables.SoftwareVerions> Get_software_version_table()
        {
            if (GlobalVariables.Software_version_table != null)
                return GlobalVariables.Software_version_table;
            else
                return new List<GlobalVariables.SoftwareVerions>();
        }

        #endregion

        #region GET_LOG_INFO



        /// <summary>
        /// Erases the log on the robot and re-reads the eeprom parameters before publishing both
        /// log tables, so listeners get the tables after the erase.
        /// </summary>
        public static void Erase_operation_log_data()
        {
            Robot_api.Erase_operation_log();
            Get_robot_eeprom_parameters(false,0,-1,-1, TIME_FOR_ROBOT_RESPONSE);
            Publish(new Events.OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }

        /// <summary>
        /// Same order as the operation-log erase, applied to the battery run-time log; both tables
        /// are published again.
        /// </summary>
        public static void Erase_battery_run_time_log_data()
        {
            Robot_api.Erase_battery_run_time_log();
            Get_robot_eeprom_parameters(false, 0, -1, -1, TIME_FOR_ROBOT_RESPONSE);
            Publish(new Events.OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }
        public static void Get_lawn_options_data()
        {
            Publish(new Events.LawnOptionsResponseEvent(Robot_api.Get_lawn_options_table(), Robot_api.Get_lawn_options_info(), Robot_api.Get_lawn_options_alternative_info()));
        }

        /// <summary>
        /// Publishes the current tables without asking the robot for anything new.
        /// </summary>
        public static void Get_operation_log_data()
        {
            Publish(new Events.OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }
        /// <summary>
        /// The two overloads send either the main or the alternative lawn options and return
        /// Robot_api's result.
        /// </summary>
        public static bool Send_lawn_options_data (GlobalVariables.LawnOptionsInfo lawn_options_info)
        {
            return Robot_api.Send_lawn_options_info(lawn_options_info);
        }
        public static bool Send_lawn_options_data (GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            return Robot_api.Send_lawn_options_info(lawn_options_alt_info);
        }
        
        #endregion

        #region Save User Setting
        /// <summary>
        /// Copies each user setting's current value from the eeprom parameter with the same id
        /// (Param_index matched to Parameter_id). Any exception during the copy returns false, and
        /// settings processed before it keep their new values.
        /// </summary>
        public static bool Save_user_setting()
        {
            try
            {
                for (int setting_number = 0; setting_number < GlobalVariables.User_settings_dictionary.Count(); setting_number++)
                {
                    GlobalVariables.User_settings_dictionary[setting_number].Param_value =
                        GlobalVariables.Eeprom_param_values.Find(eeprom => eeprom.Parameter_id == GlobalVariables.User_settings_dictionary[setting_number].Param_index).Parameter_value;
                }
                return true;
            }
            catch(Exception ex)
            {
                Catch_exception(ex, "Save_user_setting", 1732);
                return false;
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Needs a loaded software version table and a connected robot. It picks the entry whose
        /// robot type value and mainboard version list match Robot_info, then publishes the
        /// configuration. Any exception in the lookup returns false, leaving Robot_configuration
        /// unchanged and publishing nothing.
        /// </summary>
        private static bool Find_robot_configuration()
        {
            if (GlobalVariables.Software_version_table != null && Robot_info.Is_connected)
            {
                try
                {
                    Robot_info.Robot_configuration = GlobalVariables.Software_version_table.Find(software_version => software_version.Robot_type == Robot_info.Robot_type.GetHashCode() &&
                                                                    software_version.Mainboard_versions.Contains(Robot_info.Mainboard_version)).Configuration;


                    Publish(new Events.RobotConfigurationEvent(Robot_info.Robot_type, Robot_info.Robot_configuration));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;
        }

        #endregion
    }
}

/*
 * Loads SQL result tables into the Manager's static lists (debug info, robot user messages, mail
 * configurations) and manages UI translations. Translations are restored from a JSON string kept
 * in application settings, rebuilt from the Translations table for a chosen language and saved
 * back, and extended with keys that are queued for a background thread and later inserted or
 * updated in the database. Languages_dictionary and Database_api are shared by these methods.
 * Several methods switch Database_api's initial catalog before querying, and it stays switched for
 * later callers. Excel export and import go through ExcelAPI, and imported or queried language
 * tables are published as LanguageTableEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using Server.API;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static Server.GlobalVariables;
using System.Data;
using Server.Events;


namespace Server
{
    public static partial class Manager
    {
      
        /// <summary>
        /// Insert the SQL debug info table to debug info robot list
        /// </summary>
        /// <param name="data_table"> SQL Debug info table</param>
        public static void Insert_debug_info_table_to_list(DataTable data_table)
        {
            // The list is replaced before the try, so if a row fails it holds only the rows read
            // before the error, not the earlier table.
            Debug_info_Table = new List<DebugInfoType>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {

                    var debug_line = new DebugInfoType();
                    // A null cell leaves the field at its default. Each cast unboxes the cell, so
                    // a cell stored as another type throws, and the whole load ends in the catch
                    // below.
                    if (row["product family id"] != DBNull.Value) debug_line.Robot_type = (RobotType)row["product family id"];
                    if (row["Debug Type"] != DBNull.Value) debug_line.Debug_id = (int)row["Debug Type"];
                    if (row["Debug Name"] != DBNull.Value) debug_line.Debug_name = row["Debug Name"].ToString();
                    if (row["Row Prefix"] != DBNull.Value) debug_line.Row_prefix = row["Row Prefix"].ToString();
                    if (row["Debug Row Number"] != DBNull.Value) debug_line.Debug_row_number = (int)row["Debug Row Number"];
                    if (row["Debug Row Param Count"] != DBNull.Value) debug_line.Debug_row_param_count = (int)row["Debug Row Param Count"];
                    if (row["Debug String"] != DBNull.Value) debug_line.Debug_string = row["Debug String"].ToString();
                    if (row["Debug Group Name"] != DBNull.Value) debug_line.Debug_gruop_name = row["Debug Group Name"].ToString();

                    // Parameters are read from "Param 1" upward and stop at the first null cell,
                    // so a gap ends the list: with Param 1 and Param 3 set and Param 2 null, only
                    // Param 1 is kept.
                    for (var count = 1; count <= DEBUG_MAX_PARAM; count++)
                    {
                        if (row["Param " + count] != DBNull.Value)
                        {
                            // Is_duplicated marks a name that already appeared earlier in the same
                            // row, and the first occurrence stays false: names A, B, A give false,
                            // false, true.
                            bool is_duplicated = debug_line.Debug_data.Find(name => name.Name == row["Param " + count].ToString()) == null ? false : true;
                            debug_line.Debug_data.Add(new DebugInfoType.DebugParametersType() { Name = row["Param " + count].ToString(), Is_duplicated = is_duplicated });
                        }
                        else break;

                    }

                    Debug_info_Table.Add(debug_line);
                }

                // This second pass runs only after every row is loaded, because each count needs
                // the whole list. Debug_row_count is the number of rows sharing the same Debug_id,
                // whatever their Robot_type, so three rows with Debug_id 7 each get 3.
                for (var count = 0; count < Debug_info_Table.Count(); count++)
                {
                    Debug_info_Table[count].Debug_row_count = Debug_info_Table.FindAll(same_debug_type => same_debug_type.Debug_id == Debug_info_Table[count].Debug_id).Count();
                }


            }

            catch (Exception e)
            {
                // On any failure a notification is sent, Network_connection is set false and the
                // exception goes to Catch_exception with a location label and number.
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, "Insert_debug_info_table_to_list", 5873, "Insert debug info");

            }

            
        }

        /// <summary>
        /// Insert the SQL robot user messages table to robot user messages list
        /// </summary>
        /// <param name="data_table"> SQL robot user messages table</param>
        public static void Insert_robot_user_messages_table_to_list(DataTable data_table)
        {
            // As with the debug table, the list is replaced before the try, so a failure leaves
            // only the rows read so far.
            Robot_user_messages = new List<RobotUserMessageType>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {

                    var user_message_type = new RobotUserMessageType();
                    // The same rules as the debug table apply: null cells are skipped, and a cell
                    // of another stored type makes the cast throw into the catch.
                    if (row["Message Type"] != DBNull.Value) user_message_type.Message_type = (RobotMessageType)row["Message Type"];
                    if (row["Robot Type"] != DBNull.Value) user_message_type.Robot_type = (RobotType)row["Robot Type"];
                    if (row["Message Id"] != DBNull.Value) user_message_type.Message_id = (int)row["Message Id"];
                    if (row["Message"] != DBNull.Value) user_message_type.Message = row["Message"].ToString();
                    Robot_user_messages.Add(user_message_type);
                }


            }

            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, "Insert_robot_user_messages_table_to_list", 5906, "Insert Robot User Messages");

            }
        }

        /// <summary>
        /// Walks Sql_server_dns_list in order and builds Database_api for the first server where
        /// Check_sql_connection succeeds. It then returns one more than the last [Test Id] in [Test
        /// Types], or -1 when no server answered. Database_api is replaced and
        /// Remote_sql_server_connection set only when a server answers.
        /// </summary>
        public static int Get_last_test_id()
        {
            bool connected = false;
            foreach (var sql_param in Sql_server_dns_list)
            {
                if (Check_sql_connection(sql_param.Dns_path, sql_param.User_name, sql_param.Password, sql_param.Port))
                {
                    // Database_path joins the DNS path and port by plain string concatenation, so
                    // any separator between them must already be part of one of the two values.
                    Database_api = new SqlAPI()
                    {
                        Database_path = sql_param.Dns_path + sql_param.Port,
                        Database_username = sql_param.User_name,
                        Database_password = sql_param.Password,
                        Database_initial_catalog = Local_sql_server_path.Default_db,
                    };

                  
                    Remote_sql_server_connection = true;
                    connected = true;
                    // The break keeps the first reachable server, and later entries are not
                    // checked.
                    break;
                }
            }

            // Only a server that answered now is asked, in its Robotest catalog
            if (connected)
            {
                // This replaces the Default_db catalog set above, and it stays in place for later
                // users of Database_api until another method switches it.
                Database_api.Database_initial_catalog = "SW_ROBOTESTS";
                // If the last stored id is 41, this returns 42.
                return (Database_api.Get_last_column_value("[Test Types]", "[Test Id]") + 1);
            }
            else
                return -1;
        }

        /// <summary>
        /// Each column's presence is checked, so a table missing a column leaves that field at its
        /// default instead of throwing. There is no try here, so a failing cast reaches the caller.
        /// </summary>
        public static void Get_mail_configurations(DataTable data_table)
        {
            Mails_configuration = new List<MailConfigurationType>();
            MailConfigurationType current_mail_conf;
            foreach (DataRow row in data_table.Rows)
            {
                current_mail_conf = new MailConfigurationType();
                if (data_table.Columns.Contains("Application Type") && row["Application Type"] != DBNull.Value) current_mail_conf.Application_type = row["Application Type"].ToString();
                if (data_table.Columns.Contains("Feedback Type") && row["Feedback Type"] != DBNull.Value) current_mail_conf.Feedback_type = (MailFeedbackType)row["Feedback Type"];
                if (data_table.Columns.Contains("Source Mail") && row["Source Mail"] != DBNull.Value) current_mail_conf.Source_mail = row["Source Mail"].ToString();
                if (data_table.Columns.Contains("Password") && row["Password"] != DBNull.Value) current_mail_conf.Password = row["Password"].ToString();
                if (data_table.Columns.Contains("Port") && row["Port"] != DBNull.Value) current_mail_conf.Port = (int)row["Port"];
                if (data_table.Columns.Contains("Smtp") && row["Smtp"] != DBNull.Value) current_mail_conf.Smtp = row["Smtp"].ToString();
                // The split is on commas only, so spaces are kept: "a, b" gives "a" and " b".
                if (data_table.Columns.Contains("Mail Adresses") && row["Mail Adresses"] != DBNull.Value) current_mail_conf.Mail_adresses = new List<string>(row["Mail Adresses"].ToString().Split(','));
                if (data_table.Columns.Contains("Max Size") && row["Max Size"] != DBNull.Value) current_mail_conf.Max_size = (int)row["Max Size"];
                Mails_configuration.Add(current_mail_conf);

            }
        }

        /// <summary>
        /// Restores Languages_dictionary from the same settings string that Get_selected_language
        /// writes. When deserialization yields null, an empty dictionary is used instead.
        /// </summary>
        public static void Load_default_app_translations()
        {
            var settings = new Newtonsoft.Json.JsonSerializerSettings();
            {
                settings.Formatting = Newtonsoft.Json.Formatting.Indented;
                // The keys are TranslationRowType objects, not strings, so the string must be read
                // with the same contract resolver that Get_selected_language uses to write it.
                settings.ContractResolver = new DictionaryAsArrayResolver();
            }

            Languages_dictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<TranslationRowType, string>>(Server.Properties.Settings.Default.Traslation_jason, settings);
            if (Languages_dictionary == null)
                Languages_dictionary = new Dictionary<TranslationRowType, string>();

        }

        /// <summary>
        /// Queues the key and wakes the background thread in the Insert_new_traslations state, so
        /// the database write happens later, not in this call. The state is set before the event is
        /// signalled, so a thread woken by it reads the new state.
        /// </summary>
        public static void Add_language_key(TranslationRowType translation_row)
        {
            New_translation_keys.Add(translation_row);
            Background_thread_state = BackgroundThreadState.Insert_new_traslations;
            Robot_background_thread_pause_event.Set();
        }

        /// <summary>
        /// Reads the whole Translations table and rebuilds the dictionary only when both the
        /// English column and the selected language's column exist; otherwise the dictionary and
        /// setting are left unchanged. Exceptions are passed to Catch_exception.
        /// </summary>
        public static void Get_selected_language(LanguagesType selected_language)
        {
            try
            {
                DataTable tbl = Database_api.Send_query("SELECT * FROM[SW_ROBOTOOLS].[dbo].[Translations]");
             
                if (tbl.Columns.Contains(LanguagesType.English.ToString()) && tbl.Columns.Contains(selected_language.ToString()))
                {
                    Languages_dictionary = new Dictionary<TranslationRowType, string>();
             
                    foreach(DataRow row in tbl.Rows)
                    {

                        // A DBNull cell turns into an empty string through ToString, so a missing
                        // translation is stored as "".
                        var translation_value = row[selected_language.ToString()].ToString() != string.Empty ? row[selected_language.ToString()].ToString() : "";
                        var translation_key = row[LanguagesType.English.ToString()].ToString();
                        var translation_controller_name = row["Controller Name"].ToString();
                        // A null Max Width or Font Size becomes -1. These casts need the cells to
                        // be stored as double.
                        var translation_max_width = row["Max Width"] != DBNull.Value ? (double)row["Max Width"] : -1;
                        // Index has no null check, so a null Index cell throws here and ends the
                        // rebuild in the catch.
                        var translation_index = (int)row["Index"];
                        var translation_font_weight = row["Font Weight"].ToString();
                        var translation_font_family = row["Font Family"].ToString();
                        var translation_font_style = row["Font Style"].ToString();
                        var translation_font_stretch = row["Font Stretch"].ToString();
                        var translation_font_size = row["Font Size"] != DBNull.Value ? (double)row["Font Size"] : -1;
                       
                        var translation_row = new TranslationRowType(translation_key, translation_controller_name, translation_max_width, translation_font_weight, translation_font_family, translation_font_style, translation_font_stretch, translation_font_size, translation_index);
                       
                        // Keys that are equal by TranslationRowType's equality keep the value from
                        // the first row read, and later rows are dropped.
                        if (!Languages_dictionary.ContainsKey(translation_row))
                        {
                            Languages_dictionary.Add(translation_row, translation_value);
                        }
                    }

                    var settings = new Newtonsoft.Json.JsonSerializerSettings();
                    {
                        settings.Formatting = Newtonsoft.Json.Formatting.Indented;
                        settings.ContractResolver = new DictionaryAsArrayResolver();
                    };
                    // The setting is saved and then reloaded, so the local copy matches
                    // the table that was just read.
                    Server.Properties.Settings.Default.Traslation_jason = string.Empty;
                    // The rebuilt dictionary is serialized with the same resolver that
                    // Load_default_app_translations reads with.
                    Server.Properties.Settings.Default.Traslation_jason = Newtonsoft.Json.JsonConvert.SerializeObject(Languages_dictionary, settings); ;

                    Server.Properties.Settings.Default.Save();
                    Server.Properties.Settings.Default.Reload();
                    
                }
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Get_selected_language");
            }
        }



        /// <summary>
        /// Writes a new key to the Translations table in SW_ROBOTOOLS and adds it to the dictionary
        /// with an empty translation. It skips the key when one with the same source string
        /// (case-insensitive) and controller name exists, or when the source string already appears
        /// as a translated value.
        /// </summary>
        private static void Insert_new_translations(TranslationRowType new_translation_key)
        {
            if (Languages_dictionary.Keys.FirstOrDefault(key => key.Source_string.ToUpper() == new_translation_key.Source_string.ToUpper() && key.Controller_name == new_translation_key.Controller_name) == null)
            {
                if (!Languages_dictionary.ContainsValue(new_translation_key.Source_string))
                {
                    try
                    {
                        Database_api.Database_initial_catalog = "SW_ROBOTOOLS";

                        // Infinite or NaN widths are written as an empty string, so NaN gives ""
                        // and 120 gives "120".
                        var width_value = (!double.IsInfinity(new_translation_key.Max_witdh) && !double.IsNaN(new_translation_key.Max_witdh)) ? new_translation_key.Max_witdh.ToString() : "";
                        // The column and value arrays are paired by position, so their orders must
                        // stay aligned. The English column receives the source string.
                        Database_api.Add_row("Translations", new[] { LanguagesType.English.ToString(), "Max Width", "Controller Name", "Font Weight", "Font Family", "Font Style", "Font Stretch", "Font Size" }, new[] { new_translation_key.Source_string, width_value, new_translation_key.Controller_name,
                            new_translation_key.Font_weight, new_translation_key.Font_family, new_translation_key.Font_style, new_translation_key.Font_stretch, new_translation_key.Font_size.ToString() });
                        // The dictionary is updated only after Add_row returns, so if the insert
                        // throws the dictionary is unchanged.
                        Languages_dictionary.Add(new_translation_key, "");
                    }
                    catch (Exception)
                    {

                    }

                }
            }
        }

        /// <summary>
        /// Updates the row matched on English text and controller name. It runs only when a key
        /// with exactly the same source string (case-sensitive, unlike the insert check) is already
        /// in the dictionary.
        /// </summary>
        private static void Update_translation_database(TranslationRowType new_translation_key)
        {
            try
            {
                if (Languages_dictionary.Keys.FirstOrDefault(key => key.Source_string == new_translation_key.Source_string) != null)
                {
                    Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
                    var width_value = (!double.IsInfinity(new_translation_key.Max_witdh) && !double.IsNaN(new_translation_key.Max_witdh)) ? new_translation_key.Max_witdh.ToString() : "";
                    string[] columns_to_update = { LanguagesType.English.ToString(), "Max Width", "Controller Name", "Font Weight", "Font Family", "Font Style", "Font Stretch", "Font Size" };
                    string[] values_to_update = { new_translation_key.Source_string, width_value, new_translation_key.Controller_name, 
                        new_translation_key.Font_weight, new_translation_key.Font_family, new_translation_key.Font_style, new_translation_key.Font_stretch, new_translation_key.Font_size.ToString() };

                    List<string> where_columns = new List<string> { LanguagesType.English.ToString(), "Controller Name" };
                    List<string> where_key = new List<string> { new_translation_key.Source_string, new_translation_key.Controller_name };
                    // where_columns and where_key are paired by position, just as
                    // columns_to_update and values_to_update are.
                    Database_api.Update_row("Translations", columns_to_update, values_to_update, where_columns, where_key);
                    Languages_dictionary.Add(new_translation_key, "");
                }
            }
            catch (Exception)
           {

            }
        }

        /// <summary>
        /// Publishes the full Translations table, with every language column, as a
        /// LanguageTableEvent.
        /// </summary>
        public static void Get_language_table()
        {
            Publish(new LanguageTableEvent(Database_api.Send_query("SELECT * FROM [SW_ROBOTOOLS].[dbo].[Translations]")));
        }

        /// <summary>
        /// Writes data_table into a new workbook saved at file_path. Returns true on success, or
        /// false after passing the exception to Catch_exception.
        /// </summary>
        public static bool Export_to_excel(DataTable data_table, string sheet_name, string file_path)
        {
            try
            {

                ExcelAPI excel_api = new ExcelAPI();
                excel_api.Create_excel_application(sheet_name);
                excel_api.Add_table(data_table, 1, "sheet");
                excel_api.Save_excel(file_path, "debug file 1");
                excel_api.Release_excel();
            }

            catch (Exception e)
            {
                Catch_exception(e, "Export_to_excel", 6135, "");
                return false;
            }

            return true;

        }

        /// <summary>
        /// Reads the named sheet into a DataTable and publishes it as the same event type that
        /// Get_language_table uses, so subscribers handle both sources alike. On failure the
        /// exception is reported and nothing is published.
        /// </summary>
        public static void Import_from_excel(string file_path, string sheet_name)
        {
            try
            {
                DataTable data_table = new DataTable();
                ExcelAPI excel_api = new ExcelAPI();
                // The name passed here is separate from sheet_name, which alone selects the sheet
                // that is read below.
                excel_api.Create_excel_application("sheet1");
                data_table = excel_api.Get_sheet_data_to_data_table(file_path, sheet_name);
                excel_api.Release_excel();
                Publish(new LanguageTableEvent(data_table));
            }

            catch (Exception e)
            {
                Catch_exception(e, "Import_from_excel", 6156, "");
            }

        }
    }
}

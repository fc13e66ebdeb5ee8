/*
 * Prepares and maintains the local working folders of several desktop tools and supplies shared
 * helpers for them: log writing, file moving and deleting, zipping, ping and connection checks,
 * and FTP or HTTP downloads. Send_Feedback ties several of these together: it dumps the last robot
 * telemetry into a text file, zips the newest log files through Extract_files_to_zip until the
 * attachment fits the mail limit, and then mails everything through Send_mail. The enum helpers
 * find enums nested inside the protocol classes by reflection, using either the current Robot_api
 * object or a class name from Get_api_name_of_device. Most methods share static state such as
 * Application_local_folder_path, Log_file_messages and Robot_info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Management;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Data.Odbc;
using System.Configuration;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Net;
using System.IO;
using Server.Events;
using System.Data;
using Newtonsoft.Json;
using System.Timers;
using Server.API;
using System.IO.Compression;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Creates the fixed folder trees of the three tools, each root before its subfolders.
        /// Directory.CreateDirectory does nothing for a folder that already exists, so calling this
        /// on every start is harmless.
        /// </summary>
        public static void Validate_local_Folders()
        {
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Robot Settings\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Robot Settings\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Company Settings\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Company Settings\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Software Versions\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Software Versions\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Test Images\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Test Images\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Buttons Icon\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Buttons Icon\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Debug Files\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Debug Files\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Local DB\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Local DB\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Temp\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Temp\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Logs\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Logs\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\User Settings\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\User Settings\");

            if (!Directory.Exists(@"C:\RenbeLio\Robotests\Project\Files\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotests\Project\Files\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotests\Project\Files\Local DB\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotests\Project\Files\Local DB\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotests\Project\Files\Logs\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotests\Project\Files\Logs\");
            if (!Directory.Exists(@"C:\RenbeLio\Robotests\Project\Files\Temp\")) Directory.CreateDirectory(@"C:\RenbeLio\Robotests\Project\Files\Temp\");

            if (!Directory.Exists(@"C:\RenbeLio\RndTools\Project\Files\")) Directory.CreateDirectory(@"C:\RenbeLio\RndTools\Project\Files\");
            if (!Directory.Exists(@"C:\RenbeLio\RndTools\Project\Files\Temp\")) Directory.CreateDirectory(@"C:\RenbeLio\RndTools\Project\Files\Temp\");
            if (!Directory.Exists(@"C:\RenbeLio\RndTools\Project\Files\Logs\")) Directory.CreateDirectory(@"C:\RenbeLio\RndTools\Project\Files\Logs\");
        }
        /// <summary>
        /// Only ever clears Stm_files_exist and Local_db_tamplates_exist; it never sets them to
        /// true, so both flags must start out true before this runs.
        /// </summary>
        public static void Check_for_local_files()
        {
            //Check if the File burner exist
            if (!Directory.Exists(@"C:\RenbeLio\STM Software Programmer\"))
                Stm_files_exist = false;
            //Check the file burner correctly download
            else if (Directory.GetFiles(@"C:\RenbeLio\STM Software Programmer\", "*", SearchOption.AllDirectories).Sum(t => (new FileInfo(t).Length)) != STM_FILES_TOTAL_SIZE)
            {
                // The programmer folder counts as valid only when its files, summed recursively,
                // come to exactly this byte total. Any other total, for example from a
                // half-finished copy, removes the whole folder, read-only files included.
                Stm_files_exist = false; ForceDeleteDirectory(@"C:\RenbeLio\STM Software Programmer\");
            }

            //Local test robot database
            if (!Directory.Exists(Application_local_folder_path + @"Local DB\"))
                Local_db_tamplates_exist = false;
            else if (Directory.GetFiles(Application_local_folder_path + @"Local DB\", "*", SearchOption.AllDirectories).Sum(t => (new FileInfo(t).Length)) < 3)
                Local_db_tamplates_exist = false;
        }

        /// <summary>
        /// Empties a folder depth-first but keeps the folder itself. Each subfolder is emptied by
        /// the recursive call before subdir.Delete(), because a non-recursive Delete throws on a
        /// folder that is not empty.
        /// </summary>
        public static void Delete_all_files(string directory_path)
        {
            DirectoryInfo dir = new DirectoryInfo(directory_path);
            foreach (FileInfo file in dir.GetFiles())
            {
                // Unlike ForceDeleteDirectory, attributes are not reset here, so a read-only file
                // makes Delete throw and stops the whole walk.
                file.Delete();
            }
            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                Delete_all_files(subdir.FullName);
                subdir.Delete();
            }
        }


        /// <summary>
        /// Deletes a folder tree even when it holds read-only or hidden entries: it resets the
        /// attributes of the root and of every nested file and folder to Normal first, then removes
        /// everything with one recursive Delete.
        /// </summary>
        public static void ForceDeleteDirectory(string path)
        {
            var directory = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };

            foreach (var info in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
            {
                info.Attributes = FileAttributes.Normal;
            }

            directory.Delete(true);
        }

        public static void Extract_zip_file(string zip_path, string extract_path)
        {
            // The .NET Framework overload never overwrites, so it throws IOException if any file
            // it extracts already exists under extract_path.
            System.IO.Compression.ZipFile.ExtractToDirectory(zip_path, extract_path);
        }

        /// <summary>
        /// Returns true only when the echo reply status is Success; a timeout or an unreachable
        /// host simply gives false.
        /// </summary>
        public static bool Send_ping(string adress)
        {
            bool reply_status = false;

            Ping myPing = null;
            try
            {
                myPing = new Ping();
                PingReply reply = myPing.Send(adress);
                reply_status = (reply.Status == IPStatus.Success);
            }
            catch (PingException e)
            {
                // Only PingException is caught and logged; other exceptions, such as the
                // ArgumentNullException from a null address, still reach the caller.
                Catch_exception(e, "Send_ping");
            }
            finally
            {
                if (myPing != null)
                {
                    myPing.Dispose();
                }
            }
            return reply_status;
        }

        /// <summary>
        /// Copies with overwrite first and deletes the source only after the copy succeeded, so a
        /// failed copy leaves the source untouched.
        /// </summary>
        public static void Move_File(string source_file_path, string destination_file_path, bool delete_source_file)
        {
            File.Copy(source_file_path, destination_file_path, true);
            if (delete_source_file) File.Delete(source_file_path);
        }

        /// <summary>
        /// Queues the line in Log_file_messages and then flushes the queue into a per-run file
        /// named after Start_application_date_time. If the append throws, the entry and those after
        /// it stay queued and are written, in order, by a later call. All errors are swallowed, so logging never throws into
        /// its caller.
        /// </summary>
        public static void Add_line_to_log_file(string header, string data)
        {
            try
            {
                if (Application_local_folder_path == null) Application_local_folder_path = @"C:\RenbeLio\Robotools\Project\Files\";
                // Example of a line: "14.03.22.1234 - 07: Send_ping: timeout." followed by a
                // newline. Only the day of the month is kept, the rest of the date comes from the
                // file name.
                Log_file_messages.Add(DateTime.Now.ToString("HH.mm.ss.ffff - dd") + ": " + header + ": " + data + "." + Environment.NewLine);

                while (Log_file_messages.Count() > 0)
                {
                    // Inside the Logs folder, where Send_Feedback takes the logs from
                    File.AppendAllText(AccessOleDbAPI.File_path(Application_local_folder_path + "Logs", Start_application_date_time + ".txt"), Log_file_messages[0]);
                    Log_file_messages.RemoveAt(0);
                }
            }
            catch (Exception) { }
        }

        public static void Open_debug_file()
        {
        }

        /// <summary>
        /// Reports its result only through SendFeedbackResponseEvent and never throws. Every
        /// failure, including an unknown type string in Enum.Parse, is logged and published with
        /// the exception message.
        /// </summary>
        public static void Send_Feedback(string subject, string message, bool attach_logs, string type)
        {
            try
            {
                if (!Network_connection)
                {
                    Publish(new SendFeedbackResponseEvent(false, "Please Make Sure Your PC is Connected to the Internet."));
                    return;
                }

                // Picks the mail settings for this application and feedback type. type must be a
                // name in MailFeedbackType or Enum.Parse throws ArgumentException.
                Selected_mail_configuration = Mails_configuration.Find(mail_conf => mail_conf.Application_type == App_name && mail_conf.Feedback_type == (GlobalVariables.MailFeedbackType)Enum.Parse(typeof(GlobalVariables.MailFeedbackType), type));
                // The MailAPI is built from the selected settings, so each feedback type sends
                // through its own account.
                Send_feedback_mail_api = new MailAPI(Selected_mail_configuration.Source_mail, Selected_mail_configuration.Password, Selected_mail_configuration.Smtp, Selected_mail_configuration.Port);
                Send_feedback_mail_api.Release_mail();

                
                List<string> attached_files = new List<string>();

                if (attach_logs)
                {
                    // system_view.txt is opened in append mode, so it gets a timestamp line and
                    // then one "name: value" line per telemetry field. The cleanup after sending
                    // keeps it from growing over several feedbacks.
                    File.AppendAllText(Application_local_folder_path + @"Temp\system_view.txt", DateTime.Now.ToString() + Environment.NewLine);

                    // Passing true reads telemetry of the last connected robot too, so a feedback
                    // can still carry data after a disconnect.
                    foreach (var telemetry_name in Get_enum_as_list("TelemetryIndex", true))
                    {
                        string telemetry_value = Robot_api.Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[Get_index_of_enum_value("TelemetryIndex", telemetry_name)].parameter.ToString();
                        File.AppendAllText(Application_local_folder_path + @"Temp\system_view.txt", telemetry_name + ": " + telemetry_value + Environment.NewLine);
                    }

                    long system_view_file_length = new FileInfo(Application_local_folder_path + @"Temp\system_view.txt").Length;
                    // Logs always come from this fixed folder, while system_view.txt uses
                    // Application_local_folder_path.
                    DirectoryInfo logs_folder = new DirectoryInfo(@"C:\RenbeLio\Robotools\Project\Files\Logs\");

                    // Shrinks the attachment step by step: it zips the newest 10 log files, then
                    // 9, and so on, and keeps the first zip that fits. Example: with Max_size
                    // 5,000,000 and a 2,000-byte system view, a 4,900,000-byte zip of three files
                    // passes because 4,902,000 < 5,000,000.
                    for (int i = 10; i >= 1; i--)
                    {
                        List<string> newest_log_files = new List<string>();
                        newest_log_files.AddRange(logs_folder.GetFiles().OrderByDescending(fi => fi.LastWriteTime).Take(i).Select(n => n.FullName).ToList());
                        Extract_files_to_zip(newest_log_files);
                        long zip_file_length = new FileInfo(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp.zip").Length;

                        if (zip_file_length + system_view_file_length < Selected_mail_configuration.Max_size)
                        {
                            attached_files.AddRange(new string[] { @"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp.zip", Application_local_folder_path + @"Temp\system_view.txt" });
                            break;
                        }

                        // Even a single log file is too large, so nothing is attached and the two
                        // sizes are appended to the HTML body.
                        if (i == 1)
                        {
                            message += "</br>Erorr : The logs files bigger from valid size</br>Zip file size :" + zip_file_length.ToString() + "</br>System view file size :" + system_view_file_length.ToString();
                        }
                    }

                }

                List<string> mail_address = new List<string>();

                // In debug mode the configured recipients are replaced by one developer address.
                if (Get_debug_mode())
                {
                    mail_address.Add("feedback.developer@company.example");
                }
                else mail_address = Selected_mail_configuration.Mail_adresses;
                Send_mail(Send_feedback_mail_api, mail_address, subject, message, null, attached_files, "Ariel", "15");

                if (attach_logs)
                {
                    // Removes the staging folder, the zip and the telemetry dump so the next
                    // feedback starts from empty files.
                    Directory.Delete(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp", true);

                    File.Delete(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp.zip");
                    File.Delete(@"C:\RenbeLio\Robotools\Project\Files\Temp\system_view.txt");
                }

                Publish(new SendFeedbackResponseEvent(true, "Thank you for your feedback!"));
            }
            catch (Exception e)
            {
                Catch_exception(e, "Send_Feedback");
                Publish(new SendFeedbackResponseEvent(false, e.Message));
            }
        }

        public static bool Validate_Email_address(string email)
        {
            return MailAPI.Is_valid_email(email);
        }

        /// <summary>
        /// Thin wrapper over MailAPI.Send_Mail. Feedback mail overrides the font size with "15",
        /// while other callers get "30" by default.
        /// </summary>
        public static void Send_mail(MailAPI mail_api, List<string> mail_address, string subject, string message = "", List<string> cc_address = null, List<string> attached_files = null, string font = "Ariel", string font_size = "30")
        {
            mail_api.Send_Mail(mail_address, subject, message, cc_address, attached_files, font, font_size);
        }

        //Logs files
        public static void Extract_files_to_zip(List<string> files_to_attach)
        {
            try
            {
                // The staging folder is rebuilt on each call, so files left from a larger earlier
                // attempt in Send_Feedback's loop do not end up in a smaller zip.
                if (Directory.Exists(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp"))
                {
                    Directory.Delete(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp", true);
                }

                Directory.CreateDirectory(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp");
                foreach (string file_name in files_to_attach)
                {
                    File.Copy(file_name, Path.Combine(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp", Path.GetFileName(file_name)));
                }

                // ZipFile.CreateFromDirectory throws if the target zip exists, so the old one is
                // removed first.
                if (File.Exists(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp.zip"))
                {
                    File.Delete(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp.zip");
                }

                ZipFile.CreateFromDirectory(@"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp", @"C:\RenbeLio\Robotools\Project\Files\Temp\zip temp.zip");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deletes top-level files whose creation time is older than days_before days from now;
        /// subfolders are left alone. Example: with days_before 7, a file created eight days ago
        /// goes and one created six days ago stays; with 0, every file created before this moment
        /// goes.
        /// </summary>
        public static void Delete_old_log_file(string directory_path, int days_before)
        {
            try
            {
                DirectoryInfo dinfo = new DirectoryInfo(directory_path);
                List<string> files_to_del = new List<string>();
                files_to_del.AddRange(dinfo.GetFiles().Where(n => n.CreationTime < DateTime.Now.AddDays(-days_before)).Select(n => n.FullName).ToList());

                foreach (string item in files_to_del) File.Delete(item);
            }
            catch (Exception e)
            {
                Catch_exception(e, "Delete_old_log_file");
            }
        }



        /// <summary>
        /// Normalises every text cell from column 8 on, in place, and returns the same table. It
        /// lowercases the text, turns "_", "-" and "." into spaces, capitalises each word and joins
        /// the words with single spaces. Example: "MOTOR_left-Speed.v2" becomes "Motor Left Speed
        /// V2". DBNull cells and columns 0 to 7 keep their values.
        /// </summary>
        public static DataTable Order_datatable(ref DataTable data_table)
        {
            for (int i = 0; i < data_table.Rows.Count; i++)
            {
                for (int column = 8; column < data_table.Rows[i].ItemArray.Count(); column++)
                {
                    if (!data_table.Rows[i][column].Equals(DBNull.Value))
                    {
                        data_table.Rows[i][column] = data_table.Rows[i][column].ToString().ToLower();
                        data_table.Rows[i][column] = data_table.Rows[i][column].ToString().Replace("_", " ");
                        data_table.Rows[i][column] = data_table.Rows[i][column].ToString().Replace("-", " ");
                        data_table.Rows[i][column] = data_table.Rows[i][column].ToString().Replace(".", " ");
                        List<string> words = data_table.Rows[i][column].ToString().Split(' ').ToList();
                        // Runs of separators leave empty split parts; they are skipped so the
                        // result never has double spaces.
                        data_table.Rows[i][column] = "";
                        for (int word_index = 0; word_index < words.Count(); word_index++)
                        {
                            if (words[word_index] != "")
                            {
                                data_table.Rows[i][column] += Char.ToUpper(words[word_index][0]) + words[word_index].Substring(1) + " ";
                            }
                        }
                        // Removes the trailing space added after the last word; a cell with only
                        // separators stays as "".
                        if (data_table.Rows[i][column].ToString().Length > 0)
                            data_table.Rows[i][column] = data_table.Rows[i][column].ToString().Remove(data_table.Rows[i][column].ToString().Length - 1);
                    }
                }
            }
            return data_table;
        }
        //the function return list include every configuration as string
        public static List<string> Get_all_robot_configurations(GlobalVariables.RobotType robot_type)
        {
            // For an enum, GetHashCode returns its underlying value, so the match is on the
            // numeric robot type.
            return GlobalVariables.Software_version_table.FindAll(configurations => configurations.Robot_type == robot_type.GetHashCode()).Select(configuration => configuration.Configuration).ToList().ConvertAll(x => x.ToString());
        }
        /// <summary>
        /// Finds the enum nested in the runtime class of Robot_api ("+" is the nested-type syntax
        /// of Type.GetType) and returns the numeric value of the member whose name equals value. It
        /// returns -1 when no member matches or the enum cannot be found; the latter throws inside
        /// the try and is logged.
        /// </summary>
        public static int Get_index_of_enum_value(string type, string value)
        {
            try
            {
                Type enum_api_type = Type.GetType(Robot_api.GetType().ToString() + "+" + type);
                foreach (var enum_value in Enum.GetValues(enum_api_type))
                {
                    if (enum_value.ToString() == value)
                    {
                        return (int)enum_value;
                    }
                }
            }
            catch (Exception)
            {
                Catch_exception(new Exception("invalid enum index: " + type + "," + value), "Get_index_of_enum_value");
            }
            return -1;
        }
        /// <summary>
        /// Lists the member names of an enum nested in Robot_api's class. It returns an empty list
        /// when no robot is connected, unless get_last_connected_robot is true. There is no try
        /// here, so an unknown enum name throws from Enum.GetValues.
        /// </summary>
        public static List<string> Get_enum_as_list(string enum_type, bool get_last_connected_robot = false)
        {
            if (!Robot_info.Is_connected && !get_last_connected_robot) return new List<string>();

            Type enum_api_type = Type.GetType(Robot_api.GetType().ToString() + "+" + enum_type);
            List<string> items = new List<string>();
            foreach (var enum_value in Enum.GetValues(enum_api_type))
            {
                items.Add(enum_value.ToString());
            }
            return items;
        }

        /// <summary>
        /// Maps numeric value to name for an enum nested in the protocol class chosen by device and
        /// robot type. It returns an empty dictionary when there is no class name for that device
        /// or the enum is not found. Two names sharing one value would make Add throw on the
        /// duplicate key.
        /// </summary>
        public static Dictionary<int, string> Get_enum_as_dictionary(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type, string enum_name)
        {
            Dictionary<int, string> items = new Dictionary<int, string>();

            string api_name = Get_api_name_of_device(device_type, robot_type);
            if (api_name == string.Empty) return items;

            Type enum_api_type = Type.GetType(api_name + "+" + enum_name);
            if (enum_api_type == null) return items;

            foreach (var enum_value in Enum.GetValues(enum_api_type))
            {
                items.Add(enum_value.GetHashCode(), enum_value.ToString());
            }

            return items;
        }

        public static int Get_max_value_of_enum(string type)
        {
            Type enum_type = Type.GetType(Robot_api.GetType().ToString() + "+" + type);
            // Cast<int> needs an int-based enum, and Max throws InvalidOperationException on an
            // enum with no members.
            return Enum.GetValues(enum_type).Cast<int>().Max();
        }

        /// <summary>
        /// Gives the namespace-qualified class name used by Get_enum_as_dictionary for reflection.
        /// It returns an empty string for Gsm, for unmatched robot types and for any other device
        /// type.
        /// </summary>
        public static string Get_api_name_of_device(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type)
        {
            switch (device_type)
            {
                case GlobalVariables.DeviceType.Robot:
                    switch (robot_type)
                    {
                        case GlobalVariables.RobotType.RS_robot:
                            return "Server.RsAPI";
                        case GlobalVariables.RobotType.RC_robot:
                            return "Server.RcAPI";
                        case GlobalVariables.RobotType.RX_robot:
                            return "Server.RxAPI";
                        case GlobalVariables.RobotType.RK_robot:
                            return "Server.RkAPI";
                        default:
                            return "";
                    }
                case GlobalVariables.DeviceType.Mulitimeter:
                    return "Server.MultimeterAPI";
                case GlobalVariables.DeviceType.Ate:
                    return "Server.AteAPI";
                case GlobalVariables.DeviceType.Docking_station:
                    return "Server.DockingStationAPI";
                case GlobalVariables.DeviceType.Gsm:
                    break;
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Creates one instance of every concrete DeviceTypeAPI subclass in its assembly, each
        /// through a constructor that takes a ConnectionType and one further argument, here
        /// Serial_port and null. It stores each class's message list in the shared Api_messages
        /// under its device and robot type and returns that same collection.
        /// </summary>
        public static GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>> Get_api_messges()
        {
            var all_api_classes = from t in typeof(DeviceTypeAPI).Assembly.GetTypes()
                                  where t.IsSubclassOf(typeof(DeviceTypeAPI)) && !t.IsAbstract
                                  select (DeviceTypeAPI)Activator.CreateInstance(t, new object[] { GlobalVariables.ConnectionType.Serial_port, null });

            foreach (DeviceTypeAPI device in all_api_classes)
            {
                Api_messages.Add(device.Device_type, device.Robot_type, device.Build_api_messages());
            }
            return Api_messages;
        }

        /// <summary>
        /// Both HTTP helpers only forward to HttpAPI; the download passes fixed credentials.
        /// </summary>
        private static async Task File_download_http(string remote_server_http_path, string local_path)
        {
            await HttpAPI.File_download(remote_server_http_path, local_path, "<ftp-user>", "<ftp-password>");
        }

        private static async Task<int> File_size_http(string remote_server_http_path)
        {
            return await HttpAPI.File_size(remote_server_http_path);
        }

        /// <summary>
        /// Downloads the robot's update file into Software Versions only when no local copy exists;
        /// an existing file is reused, so only a whole download is kept. The shared software_version_local_full_path is
        /// set in both cases.
        /// </summary>
        private static void Download_software_version()
        {
            string file_name = Path.GetFileName(Robot_info.Software_update_version_path);
            software_version_local_full_path = Application_local_folder_path + @"Software Versions\" + file_name;

            int download_try = 0;
            int size_ftp_file = 0;
            int size_local_file = 0;

            //Version algorithm
            if (!File.Exists(software_version_local_full_path))
            {
                FtpAPI ftp_api = new FtpAPI("<software-ftp-user>", "<software-ftp-password>");
                size_ftp_file = ftp_api.File_size(Robot_info.Software_update_version_path);
                // A size of 0 means the server did not report the file. The error is published,
                // but the download loop below still runs.
                if (size_ftp_file == 0)
                    Publish(new UpdateProgressBarEvent(GlobalVariables.ProccesState.file_download, 0, "Can't Find the file in the server, Please check your FTP connection and the robot serial number"));
                else Publish(new UpdateProgressBarEvent(GlobalVariables.ProccesState.file_download, 0, "Download Burning File"));//Check if the Veresion file correctlry downloaded

                // Retries until the local size equals the FTP size, with at most three downloads
                // in all.
                do
                {
                    ftp_api.File_download(Robot_info.Software_update_version_path, software_version_local_full_path, true, size_ftp_file);

                    size_local_file = (int)new FileInfo(software_version_local_full_path).Length;
                    download_try++;
                }
                while ((size_local_file != size_ftp_file) && (download_try != 3));

                // A file that did not come whole, or that the server does not have, is not kept
                if (size_local_file != size_ftp_file || size_ftp_file == 0)
                    File.Delete(software_version_local_full_path);
            }
        }

        /// <summary>
        /// Opens and closes one database connection as a reachability test and returns false on any
        /// exception. port is appended to db_path with nothing in between, so the caller must
        /// supply any separator.
        /// </summary>
        private static bool Check_sql_connection(string db_path, string user_name, string pass, string port)
        {
            try
            {
                SqlAPI db_api = new SqlAPI()
                {
                    Database_path = db_path + port,
                    Database_username = user_name,
                    Database_password = pass,
                    Database_initial_catalog = "SW_ROBOTOOLS"
                };

                var connect = db_api.Connect(Check_ftp_connection_timeout.ToString());
                db_api.Disconnect();
                return connect;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same test for the local database file, with a fixed connect timeout argument of "3".
        /// </summary>
        private static bool Check_local_sql_connection(string db_path, string user_name, string pass)
        {
            try
            {
                AccessOleDbAPI db_api = new AccessOleDbAPI()
                {
                    Database_path = db_path,
                    Database_username = user_name,
                    Database_password = pass,
                    Database_initial_catalog = "SW_ROBOTOOLS"
                };

                var connect = db_api.Connect("3");
                db_api.Disconnect();
                return connect;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends an NLST name-listing request and treats any response as success. Login errors,
        /// timeouts and socket errors all come back as false. The timeout is the product of the two
        /// settings in milliseconds; for example 5 and 1000 give 5000 ms.
        /// </summary>
        private static bool Check_ftp_connection(string ftp_path, string user_name, string pass)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftp_path);
                request.Method = "NLST";
                request.Credentials = new NetworkCredential(user_name, pass);
                request.UsePassive = true;
                request.UseBinary = true;
                request.Timeout = Check_ftp_connection_timeout * LONG_TIME_FOR_ROBOT_RESPONSE;

                var response = (FtpWebResponse)request.GetResponse();
                if (response != null)
                {
                    response.Close();
                    return true;
                }
                return false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A HEAD request checks the path without downloading a body. GetResponse throws
        /// WebException for error status codes, which gives false, so true means a plain 200.
        /// </summary>
        private static bool Check_http_connection(string http_path, string user_name, string pass)
        {
            try
            {
                var request = WebRequest.Create(http_path) as HttpWebRequest;
                request.Credentials = new NetworkCredential(user_name, pass);
                // Get the response code.
                request.Method = "HEAD";
                // The status is read before the response is closed: a closed one throws.
                using (var response = request.GetResponse() as HttpWebResponse)
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads a file into destination_path under its own name, creating the folder if
        /// needed, and always overwrites. The loop ends once the local size matches the FTP size;
        /// download_try goes from 1 to 4 before "&lt;= 3" fails, so up to four downloads run.
        /// </summary>
        private static void Download_file_from_ftp(string ftp_file_path, string destination_path)
        {
            int download_try = 0;
            int size_ftp_file = 0;
            int size_local_file = 0;

            string destination_path_with_file_name = destination_path + @"\" + Path.GetFileName(ftp_file_path);

            if (!Directory.Exists(destination_path)) Directory.CreateDirectory(destination_path);

            FtpAPI ftp_api = new FtpAPI("<ftp-user>", "<ftp-password>");
            size_ftp_file = ftp_api.File_size(ftp_file_path);

            do
            {
                ftp_api.File_download(ftp_file_path, destination_path_with_file_name, true, size_ftp_file);

                size_local_file = (int)new FileInfo(destination_path + @"\" + Path.GetFileName(ftp_file_path)).Length;
                download_try++;
            }
            while ((size_local_file != size_ftp_file) && (download_try <= 3));
        }

        /// <summary>
        /// Serial speeds offered to the user, as strings for display.
        /// </summary>
        public static List<string> Get_Baud_rate_List()
        {
            return new List<string>()
            {
                "9600",
                "19200",
                "38400",
                "57600",
                "115200"
            };
        }
    }
}

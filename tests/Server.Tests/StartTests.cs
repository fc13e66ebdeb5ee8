/*
 * Tests Manager's start-up and helpers. Client_up sets up each edition's folders and files. Server
 * and dealer settings are checked through a fresh Properties.Settings or the config file, which is
 * what the next run reads. The program is also started as a new user, and the log clean-up, file
 * move and unzip, ping and Order_datatable helpers are tested.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The start (Client_up), server settings, dealer info and the public helpers.
    /// The Windows paths of the code are plain file names in the working directory here.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The Windows folder is used as it stands, so the folders and files below are names that
        /// contain backslashes.
        /// </summary>
        [Theory]
        [InlineData(GlobalVariables.ProjectType.Robotools, @"C:\RenbeLio\Robotools\Project\Files\")]
        [InlineData(GlobalVariables.ProjectType.Robotest, @"C:\RenbeLio\Robotests\Project\Files\")]
        [InlineData(GlobalVariables.ProjectType.Devtools, @"C:\RenbeLio\RndTools\Project\Files\")]
        public void Client_up_sets_up_the_edition_folders_log_and_debug_files(GlobalVariables.ProjectType edition, string folder)
        {
            // The arguments are the edition, a name and a version; the name and version come back
            // in the log line checked below.
            Manager.Client_up(edition, "Start test", "9.8.7");

            Assert.Equal(folder, Manager.Application_local_folder_path);
            Assert.True(Directory.Exists(folder + @"Logs\"));
            Assert.True(Directory.Exists(folder + @"Temp\"));
            Assert.True(File.Exists(folder + @"Temp\" + Manager.Debug_file_name + ".txt"));
            Assert.True(File.Exists(folder + @"Temp\unfiltered_" + Manager.Debug_file_name + ".txt"));
            // Some log file in the edition's log folder holds the start line.
            Assert.Contains(Directory.GetFiles(AccessOleDbAPI.File_path(folder + "Logs", "")),
                            log => File.ReadAllText(log).Contains("Start test: " + edition + " Version -: 9.8.7."));
        }

        [Fact]
        public void Server_settings_are_saved_for_the_next_run()
        {
            var settings = new GlobalVariables.ServerSettingsInfo
            {
                update_version_baud_rate = "57600",
                Last_used_com_ports = new List<string> { "/dev/ttyUSB9", "COM3" },
                distance_format_feet = true,
                time_format_twelve_hours = true,
                Dealer_logo_image_path = "",
            };
            Manager.Set_server_settings(settings);

            // The settings object is kept by reference, not copied.
            Assert.Same(settings, Manager.Get_server_settings());
            // A new settings object reads what the next run of the program will read.
            var next_run = new Properties.Settings();
            Assert.Equal("57600", next_run.update_version_baud_rate);
            // Cast is needed because the setting is a non-generic string collection.
            Assert.Equal(new[] { "/dev/ttyUSB9", "COM3" }, next_run.Last_used_com_ports.Cast<string>());
            Assert.True(next_run.distance_format_feet);
            Assert.True(next_run.time_format_twelve_hours);
        }

        [Fact]
        public void Dealer_logo_is_copied_into_company_settings_and_saved()
        {
            // Starting up first sets Application_local_folder_path, under which the logo is
            // copied.
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Start test", "1");
            string logo = Path.Combine(Path.GetTempPath(), "dealer-" + Guid.NewGuid() + ".png");
            File.WriteAllText(logo, "logo");

            Manager.Set_dealer_info(GlobalVariables.DealerDetails.logo_path, logo);

            Assert.True(File.Exists(Manager.Application_local_folder_path + @"Company Settings\" + Path.GetFileName(logo)));
            // The dealer info keeps the original logo path, not the copy's.
            Assert.Equal(logo, Manager.Get_dealer_info().Logo_image_path);
            Assert.Equal(logo, new Properties.Settings().Dealer_logo_image_path);
            // The server settings the next run starts with carry it
            MethodInfo server_settings_info = typeof(Manager).GetMethod("Get_server_settings_info", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(logo, ((GlobalVariables.ServerSettingsInfo)server_settings_info.Invoke(null, null)).Dealer_logo_image_path);
        }

        [Fact]
        public void A_first_start_saves_the_default_settings()
        {
            // The program started as a new user, with a home folder of its own
            string home = Directory.CreateTempSubdirectory("home").FullName;
            // With XDG_DATA_HOME removed, .NET puts local app data under HOME/.local/share, so the
            // folder must exist.
            Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
            // Output is redirected and read asynchronously so the program never waits on a full
            // pipe.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = home, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
            start.ArgumentList.Add("Robotools");
            // A port that does not exist.
            start.ArgumentList.Add("/dev/ttyUSB_none");
            start.Environment["HOME"] = home;
            start.Environment.Remove("XDG_DATA_HOME");
            Dictionary<string, string> saved = new Dictionary<string, string>();
            using (Process program = Process.Start(start))
            {
                program.BeginOutputReadLine();
                // Polls for up to 30 s. Until the config file exists, or while it is half written,
                // the load throws and the loop tries again. It stops once the last expected
                // setting is there.
                SpinWait.SpinUntil(() =>
                {
                    string file = Directory.GetFiles(home, "user.config", SearchOption.AllDirectories).FirstOrDefault();
                    try { saved = XDocument.Load(file).Descendants("setting").ToDictionary(setting => setting.Attribute("name").Value, setting => setting.Value.Trim()); }
                    catch (Exception) { }
                    return saved.ContainsKey("Dealer_logo_image_path");
                }, 30000);
                // The program does not end on its own here, so it and any child processes are
                // killed.
                program.Kill(true);
            }

            // With no robot device port listed yet, the first port remembered is COM1; the settings
            // after it are filled in too
            Assert.Equal("COM1", saved["Last_used_com_ports"]);
            Assert.Equal("", saved["Dealer_logo_image_path"]);
            Directory.Delete(home, true);
        }

        [Fact]
        public void Old_log_files_are_deleted_and_new_ones_kept()
        {
            string folder = Directory.CreateTempSubdirectory("logs").FullName;
            File.WriteAllText(Path.Combine(folder, "today.txt"), "log");

            // With 1, the file just written is kept; with 0, it is deleted.
            Manager.Delete_old_log_file(folder, 1);
            Assert.True(File.Exists(Path.Combine(folder, "today.txt")));

            Manager.Delete_old_log_file(folder, 0);
            Assert.False(File.Exists(Path.Combine(folder, "today.txt")));
        }

        [Fact]
        public void File_helpers_move_and_unzip_files()
        {
            string folder = Directory.CreateTempSubdirectory("files").FullName;
            string source = Path.Combine(folder, "source.txt");
            File.WriteAllText(source, "data");

            // false copies, leaving the source; true then moves it.
            Manager.Move_File(source, Path.Combine(folder, "kept.txt"), false);
            Manager.Move_File(source, Path.Combine(folder, "moved.txt"), true);
            Assert.Equal("data", File.ReadAllText(Path.Combine(folder, "kept.txt")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(folder, "moved.txt")));
            Assert.False(File.Exists(source));

            string zip = Path.Combine(folder, "logs.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                archive.CreateEntryFromFile(Path.Combine(folder, "kept.txt"), "kept.txt");
            // The target folder does not exist beforehand.
            Manager.Extract_zip_file(zip, Path.Combine(folder, "unzipped"));
            Assert.Equal("data", File.ReadAllText(Path.Combine(folder, "unzipped", "kept.txt")));
        }

        [Fact]
        public void Ping_answers_for_this_machine_only()
        {
            Assert.True(Manager.Send_ping("127.0.0.1"));
            // Names under .invalid never resolve, so the ping fails.
            Assert.False(Manager.Send_ping("no-such-host.invalid"));
        }

        [Fact]
        public void Order_datatable_capitalises_words_from_the_ninth_column_on()
        {
            DataTable table = new DataTable();
            for (int column = 0; column < 10; column++) table.Columns.Add("c" + column);
            // Only columns from index 8 on are changed; the first column shows that the ones
            // before stay as they are.
            table.Rows.Add("MOTOR_left", "", "", "", "", "", "", "", "MOTOR_left-Speed.v2", "__");

            Manager.Order_datatable(ref table);

            Assert.Equal("MOTOR_left", table.Rows[0][0]);
            // The text is split at "_", "-" and ".", each word is capitalised and the words are
            // joined with spaces; "__" has no words and so becomes "".
            Assert.Equal("Motor Left Speed V2", table.Rows[0][8]);
            Assert.Equal("", table.Rows[0][9]);
        }
    }
}

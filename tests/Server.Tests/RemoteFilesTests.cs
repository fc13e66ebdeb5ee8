using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Starts the file-server stand-ins (stubs/servers/fileservers.sh): the main line and the two
    /// backup lines, each on the loopback address stubs/robot/hosts gives it, serving one folder.
    /// </summary>
    public sealed class FileServers : IDisposable
    {
        /// <summary>
        /// The order is main line, then the two backup lines; tests stop the first n entries to
        /// make the next one the line that answers.
        /// </summary>
        public static readonly string[] Lines = { "127.0.0.1", "127.0.0.2", "127.0.0.3" };
        /// <summary>
        /// The field initializer runs before the constructor body, so Root exists when the
        /// subfolders are made.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("fileservers").FullName;

        public FileServers()
        {
            foreach (string folder in new[] { "Test Images", "Software Versions", "Buttons Icon" })
                Directory.CreateDirectory(Path.Combine(Root, "Files", folder));
            // The servers start only after their folders exist.
            foreach (string line in Lines) Run("start", line);
        }

        public string Remote(string path)
        {
            return Path.Combine(Root, "Files", path);
        }

        public void Run(string command, string line)
        {
            string folder = RobotStandIn.Repository_folder();
            // Passing the arguments as a list keeps a Root with spaces as one argument; the script
            // gets command, line and root in that order.
            using (Process script = Process.Start("bash", new[] { Path.Combine(folder, "stubs", "servers", "fileservers.sh"), command, line, Root }))
            {
                script.WaitForExit();
                // A non-zero exit throws, so a failed start fails the fixture, and a failed
                // restart fails the test that ran it.
                if (script.ExitCode != 0) throw new InvalidOperationException("fileservers.sh " + command + " " + line + " failed");
            }
        }

        public void Dispose()
        {
            foreach (string line in Lines) Run("stop", line);
            // The servers are stopped before their folder is deleted.
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Remote files: the file-server lines and the download of what the server has newer.
    /// </summary>
    public class RemoteFilesTests : IClassFixture<FileServers>
    {
        /// <summary>
        /// The client's local download folder, written with Windows separators, so tests append
        /// backslashes to it.
        /// </summary>
        private const string Local = @"C:\RenbeLio\Robotools\Project\Files\";
        private readonly FileServers servers;

        public RemoteFilesTests(FileServers servers)
        {
            this.servers = servers;
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Remote files test", "1");
            // Each check waits longer for a line that does not answer, up to 6 s: start at 1 s
            Manager.Check_ftp_connection_timeout = 0;
        }

        /// <summary>
        /// Check_network_connection finds the file lines, then the check that follows online (which
        /// needs a SQL line too) runs, and the background thread downloads.
        /// </summary>
        private static void Check_files_online()
        {
            Manager.Check_network_connection();
            // Forced true around the call because the check that follows online also needs a SQL
            // line, then set back to false.
            Manager.Network_connection = true;
            // The check is private and static, so it is invoked by reflection on a null target.
            typeof(Manager).GetMethod("Check_for_new_files_to_download", BindingFlags.NonPublic | BindingFlags.Static)
                           .Invoke(null, new object[] { GlobalVariables.ProjectType.Robotools });
            Manager.Network_connection = false;
            // Waits up to 10 s for the queue to empty; a timeout is not a failure here, the
            // caller's assertions decide.
            Stopwatch waited = Stopwatch.StartNew();
            while (Manager.Remote_server_files_to_download.Count > 0 && waited.ElapsedMilliseconds < 10000) Thread.Sleep(20);
        }

        /// <summary>
        /// With 1 line down, the first backup's paths are expected; with all 3 down, both paths are
        /// empty strings.
        /// </summary>
        [Theory]
        [InlineData(0, "http://Robotoolsfsmain.synodor.example/rt/Files/", "ftp://robotoolsfsmain.synodor.example:2120/Files/")]
        [InlineData(1, "http://Robotoolsfsback1.synodor.example/rt/Files/", "ftp://robotoolsfsback1.synodor.example:2120/Files/")]
        [InlineData(3, "", "")]
        public void The_first_file_server_line_that_answers_is_used(int lines_down, string http_path, string ftp_path)
        {
            try
            {
                for (int line = 0; line < lines_down; line++) servers.Run("stop", FileServers.Lines[line]);

                Manager.Check_network_connection();

                Assert.Equal(http_path, Manager.Http_server_folder_path);
                Assert.Equal(ftp_path, Manager.Ftp_server_folder_path);
            }
            finally
            {
                // Restarts whatever this test stopped so the shared fixture is whole for the next
                // test.
                for (int line = 0; line < lines_down; line++) servers.Run("start", FileServers.Lines[line]);
            }
        }

        /// <summary>
        /// With "older", the local copy has the same length as the remote text but is a day older,
        /// so it is replaced. With "unchanged", it is a day newer and the same length, so it is
        /// kept. "resized" has a different length and is replaced even though it is newer. A path
        /// that climbs out of the folder must not produce a local file.
        /// </summary>
        [Theory]
        [InlineData("", "missing.txt", "none", true)]
        [InlineData("", "older.txt", "older", true)]
        [InlineData("", "resized.txt", "resized", true)]
        [InlineData("", "unchanged.txt", "unchanged", false)]
        [InlineData("", @"..\..\outside.txt", "none", false)]
        [InlineData("Test Images", "missing.png", "none", true)]
        [InlineData("Test Images", "resized.png", "resized", true)]
        [InlineData("Test Images", "unchanged.png", "unchanged", false)]
        public void Files_the_server_has_newer_are_downloaded(string folder, string name, string local_copy, bool downloaded)
        {
            string remote_text = "remote copy of " + name;
            File.WriteAllText(servers.Remote(Path.Combine(folder, name)), remote_text);
            string local = Local + (folder == "" ? "" : folder + @"\") + name;
            // ToUpper keeps the length of the ASCII remote text, so only the write time separates
            // "older" from "unchanged"; "local" differs in length.
            string local_text = local_copy == "none" ? null : local_copy == "resized" ? "local" : remote_text.ToUpper();
            // Clears any copy a previous case left; deleting a missing file does not throw.
            File.Delete(local);
            if (local_text != null)
            {
                File.WriteAllText(local, local_text);
                File.SetLastWriteTime(local, DateTime.Now.AddDays(local_copy == "older" ? -1 : 1));
            }

            Check_files_online();

            // Compares text rather than time; null stands for no local file.
            Assert.Equal(downloaded ? remote_text : local_text, File.Exists(local) ? File.ReadAllText(local) : null);
        }

        /// <summary>
        /// The second size is one byte short of the first.
        /// </summary>
        [Theory]
        [InlineData(7352572, true)]
        [InlineData(7352571, false)]
        public void A_download_pass_finds_whether_the_STM_programmer_is_whole(long size, bool whole)
        {
            string folder = @"C:\RenbeLio\STM Software Programmer\";
            Directory.CreateDirectory(folder);
            // SetLength gives the file its size without writing any content.
            using (FileStream programmer = File.Create(Path.Combine(folder, "programmer.bin"))) programmer.SetLength(size);
            File.WriteAllText(servers.Remote("stm check.txt"), "new");
            // A new remote file with no local copy, so the pass has something to download.
            File.Delete(Local + "stm check.txt");
            // Starts the flag at the opposite of the expected result so the wait below can see it
            // change.
            Manager.Stm_files_exist = !whole;

            Check_files_online();

            Stopwatch waited = Stopwatch.StartNew();
            while (Manager.Stm_files_exist != whole && waited.ElapsedMilliseconds < 10000) Thread.Sleep(20);
            bool found_whole = Manager.Stm_files_exist;
            // Restores the flag and removes the folder before asserting, so a failure leaves no
            // state behind.
            Manager.Stm_files_exist = true;
            Directory.Delete(folder, true);
            Assert.Equal(whole, found_whole);
        }
    }
}

using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Debug capture to Excel (rows queued as RobotAPI queues each debug packet), saving and
    /// releasing it, and the export and import of a table. The end-to-end check through the robot
    /// stand-in's debug stream belongs with that stream (RobotDebugTests).
    /// </summary>
    public class ExcelTests : SavedFilesTest
    {
        public ExcelTests()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Excel test", "1");
            Manager.Enable_debug_excel_file(true);
            Manager.Init_debug_excel_param();
        }

        private static GlobalVariables.DebugInfoType Debug_row(string name, int row_number, params string[] parameters)
        {
            var row = new GlobalVariables.DebugInfoType { Debug_name = name, Debug_row_number = row_number };
            row.Debug_data.AddRange(parameters.Select(parameter => new GlobalVariables.DebugInfoType.DebugParametersType { Name = parameter }));
            return row;
        }

        // As RobotAPI does for each debug packet: the same row object gets the packet's values.
        private static void Send(GlobalVariables.DebugInfoType row, string time_stamp, params string[] values)
        {
            row.Time_stamp = time_stamp;
            for (int index = 0; index < values.Length; index++)
                row.Debug_data[index].Value = values[index];
            Manager.Add_debug_row_to_text_file(row.Debug_name + " " + string.Join(" ", values), string.Join(" ", values));
            Manager.Add_new_debug_line_to_excel_file(row);
        }

        // The background thread may still be busy with a chain of states another test started;
        // the request is repeated until it is served. A row leaves the queue once it is written.
        internal static void Wait_for_first_row_in_workbook()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while ((Manager.Excel_file_empty || Manager.Debug_selection_data_to_save.Count > 0) && stopwatch.ElapsedMilliseconds < 30000)
            {
                Manager.Add_new_debug_line_to_excel_file(null);
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Debug_capture_saves_a_sheet_per_debug_row_and_the_user_selection()
        {
            var motors = Debug_row("Motors", 1, "Left", "Right");
            motors.Debug_data[0].Show_param = true;
            var gps = Debug_row("Gps", 2, "Lat");
            for (int packet = 0; packet < 100; packet++)
            {
                Send(motors, "t" + packet, "L" + packet, "R" + packet);
                Send(gps, "g" + packet, "N" + packet);
                if (packet == 0) Wait_for_first_row_in_workbook();
            }
            using var log = new EventLog();

            // Save_debug_file waits until the background thread has written every queued row.
            Assert.True(Task.Run(() => Manager.Save_debug_file(prefix, "session", false)).Wait(30000));

            string message = log.All<UpdateProgressBarEvent>().Single(e => e.Proccess_state == GlobalVariables.ProccesState.finish).Message;
            Assert.Equal("Text File Saved" + Environment.NewLine + "Excel File Saved", message);
            Assert.Equal(200, File.ReadAllLines(prefix + "\\session.txt").Length);
            using var workbook = new XLWorkbook(prefix + "\\session.xlsx");
            Assert.Equal(new[] { "User Selection", "Motors_1", "Gps_2" }, workbook.Worksheets.Select(sheet => sheet.Name));
            var packets = Enumerable.Range(0, 100);
            Assert.Equal(new[] { new[] { "Time Stamp", "Left", "Right" } }.Concat(packets.Select(p => new[] { "t" + p, "L" + p, "R" + p })), Rows(workbook.Worksheet("Motors_1")));
            Assert.Equal(new[] { new[] { "Time Stamp", "Lat" } }.Concat(packets.Select(p => new[] { "g" + p, "N" + p })), Rows(workbook.Worksheet("Gps_2")));
            Assert.Equal(new[] { new[] { "Time Stamp", "Left" } }.Concat(packets.Select(p => new[] { "t" + p, "L" + p })), Rows(workbook.Worksheet("User Selection")));

            // The saved workbook is released: a second save has no workbook to save
            Manager.Save_debug_file(prefix, "again", false);
            Assert.False(File.Exists(prefix + "\\again.xlsx"));
        }

        [Fact]
        public void Released_debug_workbook_is_not_saved()
        {
            Manager.Add_new_debug_line_to_excel_file(Debug_row("Motors", 1, "Left"));
            Wait_for_first_row_in_workbook();
            using var log = new EventLog();

            Manager.Release_excel_file();
            Manager.Save_debug_file(prefix, "released", false);

            Assert.True(Manager.Excel_file_empty);
            Assert.DoesNotContain("Excel File Saved", log.All<UpdateProgressBarEvent>().Single().Message);
            Assert.False(File.Exists(prefix + "\\released.xlsx"));
        }

        [Fact]
        public void Exported_table_imports_back_equal()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Key");
            table.Columns.Add("English");
            table.Columns.Add("French");
            table.Rows.Add("Start", "Start mowing", "Démarrer");
            table.Rows.Add("007", "12.50", "");
            string path = prefix + ".xlsx";
            using var log = new EventLog();

            Assert.True(Manager.Export_to_excel(table, "Translations", path));
            Manager.Import_from_excel(path, "Translations");

            DataTable imported = log.Wait<LanguageTableEvent>().Language_table;
            Assert.Equal(new[] { "Key", "English", "French" }, imported.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
            Assert.Equal(table.Rows.Cast<DataRow>().Select(row => row.ItemArray), imported.Rows.Cast<DataRow>().Select(row => row.ItemArray));
        }
    }
}

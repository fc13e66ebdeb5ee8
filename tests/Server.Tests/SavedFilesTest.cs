using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Server.Tests
{
    /// <summary>
    /// A test class that saves files (the debug capture's text file and workbook) under a name prefix
    /// of its own: when done it sets the Excel output back and deletes them.
    /// </summary>
    public abstract class SavedFilesTest : IDisposable
    {
        private readonly bool excel_was_enabled = Manager.Enable_excel_file;
        protected readonly string prefix = "saved-test-" + Guid.NewGuid().ToString("N");

        public virtual void Dispose()
        {
            Manager.Enable_debug_excel_file(excel_was_enabled);
            foreach (string file in Directory.GetFiles(".", prefix + "*"))
                File.Delete(file);
        }

        /// <summary>
        /// The cells of a sheet, row by row.
        /// </summary>
        protected static string[][] Rows(IXLWorksheet sheet)
        {
            return sheet.RangeUsed().Rows().Select(row => row.Cells().Select(cell => cell.GetString()).ToArray()).ToArray();
        }
    }
}

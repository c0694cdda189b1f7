/*
 * Collects rows of text under fixed column headers and renders them as a plain-text table with
 * pipe separators and padded columns. AddRow checks each row against the header count, and
 * Generate measures the widest cell per column across the headers and all rows. Show writes the
 * result to a temporary text file and passes its path to Process.Start.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Utilities;

namespace TreeLanguage.Utils.Debug
{
    public class LogTable
    {
        private readonly ICountable<string> _Columns;
        private readonly List<ICountable<string>> _Rows = new List<ICountable<string>>();

        public LogTable(params string[] columns) => _Columns = columns.AsCountable();

        private static IEnumerable<String> PadAll(IEnumerable<String> row, int[] maxLengths)
        {
            // Each cell is padded to its column width and gets one space on each side, so it ends
            // up two characters wider than the widest text, which the dash rules match with ml +
            // 2.
            return row.Select((text, index) => " " + text.PadRight(maxLengths[index]) + " ");
        }

        public static void ShowOnNotepad(string text, string title = "Untitled")
        {
            // The file name is the title plus .txt in the temp folder, so showing two tables with
            // the same title overwrites the earlier file.
            var path = Path.GetTempPath() + title + ".txt";
            using (var file = new StreamWriter(path))
            {
                file.Write(text);
            }
            // The writer has already been disposed at this point, so the text is on disk before
            // the file is opened.
            Process.Start(path);
        }

        public void AddRow(params object[] row)
        {
            // Null cells become empty strings, and a row whose cell count differs from the header
            // count throws.
            var cells = row.Select(cell => (cell ?? "").ToString()).AsCountable();
            if (cells.Count != _Columns.Count) throw new Exception("Wrong number of cells.");
            _Rows.Add(cells);
        }

        public void Show() => ShowOnNotepad(Generate(), "Untitled");

        public string Generate()
        {
            var maxLengths = new int[_Columns.Count];
            // The header row is added as one extra row, so a header wider than its data sets the
            // width. With the header Name and one row holding Bob, the width is 4 and each cell
            // becomes 6 characters.
            foreach (var row in _Rows.Concat(_Columns.Unit()))
                for (var column = 0; column < _Columns.Count; column++)
                    maxLengths[column] = Math.Max(maxLengths[column], row[column].Length);

            var builder = new StringBuilder();
            builder.AppendLine(String.Join("|", PadAll(_Columns, maxLengths)));
            builder.AppendLine(String.Join("|", from ml in maxLengths
                                                select new String('-', ml + 2)));
            // With no rows, the output is only the header and the two dash rules.
            foreach (var row in _Rows)
            {
                var text = String.Join("|", PadAll(row, maxLengths));
                builder.AppendLine(text);
            }

            builder.AppendLine(String.Join("|", from ml in maxLengths
                                                select new String('-', ml + 2)));

            return builder.ToString();
        }
    }
}

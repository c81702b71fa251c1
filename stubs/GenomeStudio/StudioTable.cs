// Stand-in for the GenomeStudio host: one of its tables, read from a tab-separated text file of
// the project folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Illumina.GenomeStudio.Reports
{
    /// <summary>
    /// A header "A.B" is sub-column B of super-column A; any other header is an independent column.
    /// An empty cell is null, a whole number an int, any other number a float, the rest a string.
    /// </summary>
    public class StudioTable : ISNPTable
    {
        readonly string name;
        readonly List<string> independent = new List<string>();
        readonly List<int> independentCells = new List<int>();
        readonly List<string> supers = new List<string>();
        readonly List<string> subs = new List<string>();
        readonly int[,] subCells;
        readonly List<object[]> rows;

        public StudioTable(string path)
        {
            name = Path.GetFileNameWithoutExtension(path);
            string[] lines = File.ReadAllLines(path).Where(line => line.Length > 0).ToArray();
            string[] header = lines[0].Split('\t');
            for (int c = 0; c < header.Length; c++)
            {
                string column = header[c];
                int dot = column.LastIndexOf('.');
                if (dot < 0)
                {
                    independent.Add(column);
                    independentCells.Add(c);
                    continue;
                }
                if (!supers.Contains(column.Substring(0, dot))) supers.Add(column.Substring(0, dot));
                if (!subs.Contains(column.Substring(dot + 1))) subs.Add(column.Substring(dot + 1));
            }
            subCells = new int[supers.Count, subs.Count];
            for (int i = 0; i < supers.Count; i++)
                for (int j = 0; j < subs.Count; j++)
                    subCells[i, j] = Array.IndexOf(header, supers[i] + "." + subs[j]);
            rows = lines.Skip(1).Select(line => line.Split('\t').Select(Cell).ToArray()).ToList();
        }

        static object Cell(string text)
        {
            if (text.Length == 0) return null;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole)) return whole;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)) return number;
            return text;
        }

        public int RowCount => rows.Count;
        public string[] IndependentColumnNames() => independent.ToArray();
        public string[] SuperColumnNames() => supers.ToArray();
        public int IndependentColumnIndex(string column) => Find(independent, column);
        public int SuperColumnIndex(string super) => Find(supers, super);
        public int SubColumnIndex(string sub) => Find(subs, sub);
        public object IndependentColumnValue(int row, int column) => At(row, independentCells[column]);
        public object SubColumnValue(int row, int super, int sub) => At(row, subCells[super, sub]);
        public object GetSNPData(int snp, string column) => IndependentColumnValue(snp, IndependentColumnIndex(column));

        object At(int row, int cell) => cell >= 0 && cell < rows[row].Length ? rows[row][cell] : null;

        int Find(List<string> names, string wanted)
        {
            int index = names.IndexOf(wanted);
            if (index < 0) throw new ArgumentException(name + " has no column " + wanted);
            return index;
        }
    }
}

// Stand-in for the GenomeStudio host: the open project that the host hands to a report plug-in,
// read from a folder of tab-separated tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Illumina.GenomeStudio.Reports
{
    /// <summary>
    /// The project folder holds "Sample Table.txt" (a row per sample, with a "Sample ID" column),
    /// "SNP Table.txt" and "Full Data Table.txt" (a row per SNP, with Name, Chr and Position; the
    /// Full Data Table has a super-column per sample, in sample order), and may hold "Excluded.txt",
    /// the Sample IDs and SNP names that the user excluded, one a line.
    /// </summary>
    public class ProjectReport : IReportInformation
    {
        readonly Dictionary<string, StudioTable> tables = new Dictionary<string, StudioTable>();
        readonly HashSet<string> excluded = new HashSet<string>();
        readonly StudioTable samples, snps, data;
        readonly TextWriter progress;

        public ProjectReport(string folder, string filename, TextWriter progress)
        {
            foreach (string table in new[] { "Sample Table", "SNP Table", "Full Data Table" })
                tables[table] = new StudioTable(Path.Combine(folder, table + ".txt"));
            samples = tables["Sample Table"];
            snps = tables["SNP Table"];
            data = tables["Full Data Table"];
            string excludedPath = Path.Combine(folder, "Excluded.txt");
            if (File.Exists(excludedPath))
                excluded.UnionWith(Array.ConvertAll(File.ReadAllLines(excludedPath), line => line.Trim()));
            Filename = filename;
            this.progress = progress;
        }

        public string Filename { get; }
        public int NumberOfSamples => samples.RowCount;
        public int NumberOfSNPs => snps.RowCount;
        public bool SampleIncluded(int sample) => !excluded.Contains(Text(samples.GetSNPData(sample, "Sample ID")));
        public bool SNPIncluded(int snp) => !excluded.Contains(GetSNPData(snp).Name);
        public IDictionary<string, StudioTable> GetTableInformation() => tables;
        public ISNPTable GetSNPTableInformation() => snps;
        public void UpdateProgressMessage(string message) => progress.WriteLine(message);
        public void UpdateProgressPercent(int percent) => progress.WriteLine(percent + "%");

        public LocusReportData GetSNPData(int snp) => new LocusReportData
        {
            Name = Text(snps.GetSNPData(snp, "Name")),
            Chromosome = Text(snps.GetSNPData(snp, "Chr")),
            ChromosomePosition = Convert.ToInt32(snps.GetSNPData(snp, "Position"), CultureInfo.InvariantCulture)
        };

        /// <summary>Theta and R as the Full Data Table holds them; the raw pair from X Raw and Y Raw.</summary>
        public GCReportElement GetElementForSNPAndSample(int snp, int sample)
        {
            float x = Number(snp, sample, "X Raw"), y = Number(snp, sample, "Y Raw");
            return new GCReportElement
            {
                Theta = Number(snp, sample, "Theta"),
                R = Number(snp, sample, "R"),
                Theta_Raw = (float)(2 / Math.PI * Math.Atan2(y, x)),
                R_Raw = x + y
            };
        }

        float Number(int snp, int sample, string sub)
        {
            object value = data.SubColumnValue(snp, sample, data.SubColumnIndex(sub));
            return value == null ? float.NaN : Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

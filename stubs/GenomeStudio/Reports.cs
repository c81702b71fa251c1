// Stand-in for the GenomeStudio host: the report plug-in types that the host hands to a plug-in,
// with only the members that the plug-in calls.
using System.Collections.Generic;

namespace Illumina.GenomeStudio.Reports
{
    /// <summary>The base of a report plug-in, which the host loads and shows in its property grid.</summary>
    public abstract class ReportPlugin
    {
        public abstract void GenerateReport(IReportInformation reportData);
        public abstract string Version { get; }
        public abstract string Company { get; }
        public abstract string Url { get; }
        public abstract object ReportProperties { get; set; }
        public abstract string Description { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string CreateDate { get; }
        public abstract bool Interactive { get; set; }
    }

    /// <summary>The open project, as the host hands it to a report plug-in.</summary>
    public interface IReportInformation
    {
        string Filename { get; }
        int NumberOfSamples { get; }
        int NumberOfSNPs { get; }
        bool SampleIncluded(int sample);
        bool SNPIncluded(int snp);
        LocusReportData GetSNPData(int snp);
        GCReportElement GetElementForSNPAndSample(int snp, int sample);
        IDictionary<string, StudioTable> GetTableInformation();
        ISNPTable GetSNPTableInformation();
        void UpdateProgressMessage(string message);
        void UpdateProgressPercent(int percent);
    }

    /// <summary>A SNP's place on the genome.</summary>
    public class LocusReportData
    {
        public string Name;
        public string Chromosome;
        public int ChromosomePosition;
    }

    /// <summary>The normalized and raw intensities of one SNP in one sample.</summary>
    public class GCReportElement
    {
        public float Theta;
        public float R;
        public float Theta_Raw;
        public float R_Raw;
    }

    /// <summary>The SNP Table's columns.</summary>
    public interface ISNPTable
    {
        string[] IndependentColumnNames();
        string[] SuperColumnNames();
        int IndependentColumnIndex(string column);
        object GetSNPData(int snp, string column);
    }

    /// <summary>Reads the host's tables by their names.</summary>
    public class INameStudioTable
    {
        readonly IDictionary<string, StudioTable> tables;

        public INameStudioTable(IDictionary<string, StudioTable> tables) { this.tables = tables; }

        public int NumberOfRows(string table) => tables[table].RowCount;
        public int NumberOfIndependentColumns(string table) => tables[table].IndependentColumnNames().Length;
        public string[] IndependentColumnNames(string table) => tables[table].IndependentColumnNames();
        public int IndependentColumnIndex(string table, string column) => tables[table].IndependentColumnIndex(column);
        public object IndependentColumnValue(string table, int row, int column) => tables[table].IndependentColumnValue(row, column);
        public string[] SuperColumnNames(string table) => tables[table].SuperColumnNames();
        public int SuperColumnIndex(string table, string super) => tables[table].SuperColumnIndex(super);
        public int SubColIndex(string table, string sub) => tables[table].SubColumnIndex(sub);
        public object SubColumnValue(string table, int row, int super, int sub) => tables[table].SubColumnValue(row, super, sub);
    }
}

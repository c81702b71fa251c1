using System;
using System.Globalization;
using Illumina.GenomeStudio.Reports;

namespace Talrano.Genotype
{
    /// <summary>
    /// The Sample Table: a row per sample, in report order.
    /// </summary>
    class SampleTable
    {
        internal const string SampleIDColumnName = "Sample ID";
        readonly INameStudioTable nst;
        readonly string table;

        internal SampleTable(INameStudioTable nst, string table)
        {
            this.nst = nst;
            this.table = table;
        }

        internal int Length { get { return nst.NumberOfRows(table); } }

        internal string[] ColumnNames { get { return nst.IndependentColumnNames(table); } }

        internal object Value(string column, int sample)
        {
            return nst.IndependentColumnValue(table, sample, nst.IndependentColumnIndex(table, column));
        }

        internal string SampleID(int sample)
        {
            return Convert.ToString(Value(SampleIDColumnName, sample), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The samples and the rows (SNPs) of one data path, and which of them are still enabled; an
    /// export writes only the enabled ones.
    /// </summary>
    abstract class MappedDataTable
    {
        internal readonly SampleTable Samples;
        internal readonly int len_sample;
        internal readonly int len_row;
        readonly string[] rowNames;
        readonly bool[] sampleDisabled;
        readonly bool[] rowDisabled;

        protected MappedDataTable(SampleTable samples, string[] rowNames)
        {
            this.Samples = samples;
            this.rowNames = rowNames;
            len_sample = samples.Length;
            len_row = rowNames.Length;
            sampleDisabled = new bool[len_sample];
            rowDisabled = new bool[len_row];
        }

        internal void DisableSample(int sample)
        {
            sampleDisabled[sample] = true;
        }

        internal void DisableRow(int row)
        {
            rowDisabled[row] = true;
        }

        internal bool SampleEnabled(int sample)
        {
            return !sampleDisabled[sample];
        }

        internal bool RowEnabled(int row)
        {
            return !rowDisabled[row];
        }

        internal string SampleID(int sample)
        {
            return Samples.SampleID(sample);
        }

        internal string RowName(int row)
        {
            return rowNames[row];
        }
    }

    /// <summary>
    /// A data table of the host, such as the Full Data Table: its rows are named by one of its
    /// columns and its super-columns are the samples.
    /// </summary>
    class BSTableDataSource : MappedDataTable
    {
        internal BSTableDataSource(INameStudioTable nst, SampleTable samples, string table, string rowNameColumn)
            : base(samples, RowNames(nst, table, rowNameColumn))
        {
        }

        static string[] RowNames(INameStudioTable nst, string table, string rowNameColumn)
        {
            int column = nst.IndependentColumnIndex(table, rowNameColumn);
            string[] names = new string[nst.NumberOfRows(table)];
            for (int k = 0; k < names.Length; k++)
            {
                names[k] = Convert.ToString(nst.IndependentColumnValue(table, k, column), CultureInfo.InvariantCulture);
            }
            return names;
        }

        internal string[] GetSampleColumnNames()
        {
            return Samples.ColumnNames;
        }

        internal string SampleIDColumnName { get { return SampleTable.SampleIDColumnName; } }
    }

    /// <summary>
    /// The report's SNPs by the same samples, for the files read element by element from the
    /// report.
    /// </summary>
    class DelegateMappedDataTable : MappedDataTable
    {
        internal DelegateMappedDataTable(IReportInformation report, string sampleTable)
            : base(new SampleTable(new INameStudioTable(report.GetTableInformation()), sampleTable), SNPNames(report))
        {
        }

        static string[] SNPNames(IReportInformation report)
        {
            string[] names = new string[report.NumberOfSNPs];
            for (int k = 0; k < names.Length; k++)
            {
                names[k] = report.GetSNPData(k).Name;
            }
            return names;
        }
    }
}

/*
 * Describes one output data file and writes such files from a genotype report. A File holds a name
 * suffix, the report columns it draws on, a value kind and whether values are log2-normalized; the
 * constructor derives the floating, data and normalization flags from the SSType it is given.
 * AccessMethod routines take a Request and a set of File objects. For each File they open one
 * writer at filepath_affix.txt and register it, then write one line per included sample: the
 * sample reference, then every requested column of every included SNP, with "?" for missing or
 * non-finite values. EnumHelpers maps an SSType to its datatype string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Illumina.GenomeStudio.Reports;

namespace Talrano.Genotype
{
    class File : IFileRequest, IFmtSource
    {
        /// <summary>
        /// Suffix used both in the output path ("_" + affix + ".txt") and in the registered
        /// description (affix + " Data").
        /// </summary>
        readonly internal string affix;
        /// <summary>
        /// Column names mean report field names under FieldDelegate and Full Data Table sub-column
        /// names under FullData; the constructor never leaves this null.
        /// </summary>
        readonly internal string[] columns;
        readonly internal string datatype;
        /// <summary>
        /// Lowercased SSType name, or empty when the type is None.
        /// </summary>
        readonly internal string sstype_;
        readonly internal bool normalize;
        /// <summary>
        /// True for every data type except Genotype; gates the NaN/infinity check and the log2 step
        /// in the writers.
        /// </summary>
        internal readonly bool floating;
        internal readonly bool isdata;
        /// <summary>
        /// FloorAboveZero only when normalize is requested on an AlleleSpecific file, and Notes
        /// describes the trimming only for that technique.
        /// </summary>
        readonly internal NormalizationTechnique tech;
        internal readonly static string STName = "Sample Table";
        internal readonly static string FDTName = "Full Data Table";
        internal readonly static string SNPTName = "SNP Table";

        // lower bound applied to values before they are log2 transformed
        readonly static float minCap = Constants.minCap;

        internal File(string affix, SSType sstype, params string[] columns)
            : this(affix, sstype, false, columns)
        {

        }

        /// <summary>
        /// Example: SSType.None gives isdata and floating both false; Genotype gives isdata true
        /// and floating false; Log2Ratio gives both true.
        /// </summary>
        internal File(string affix, SSType sstype, bool normalize, params string[] columns)
        {
            this.affix = affix;
            this.isdata = sstype != SSType.None;
            this.floating = sstype != SSType.Genotype && isdata;
            this.normalize = normalize;
            this.tech = normalize && sstype == SSType.AlleleSpecific ?
                NormalizationTechnique.FloorAboveZero : NormalizationTechnique.None;

            // Asking for normalization on Genotype or None throws here, so such a File can never
            // be built.
            if (!floating)
            {
                if (normalize)
                    throw new NotImplementedException("Normalization is only supported on floating point types");
            }


            // For example, AlleleSpecific becomes "allelespecific".
            sstype_ = isdata ? sstype.ToString().ToLower() : string.Empty;
            datatype = EnumHelpers.GetDatatype(sstype);
            // A null column list becomes an empty array, so Length is 0 and the writers emit only
            // the sample reference for this file.
            this.columns = columns ?? new string[0];
        }

        internal int Length { get { return columns.Length; } }
        internal string this[int index] { get { return columns[index]; } }

        internal bool IsDataFile { get { return isdata; } }

        #region IFileRequest Members

        public string FileAffix
        {
            get { return affix; }
        }

        public string[] GetColumns()
        {
            return columns;
        }

        public bool Normalize
        {
            get { return normalize; }
        }

        public NormalizationTechnique NormTech
        {
            get { return tech; }
        }

        public string sstype
        {
            get { return sstype_; }
        }

        public string DataType
        {
            get { return datatype; }
        }

        public int NumberOfDataColumns
        {
            get { return Length; }
        }

        /// <summary>
        /// Returns a one-element array when values were floored and log2-transformed, otherwise
        /// null; the "0.#########" format prints up to nine decimals without trailing zeros.
        /// </summary>
        public String[] Notes
        {
            get
            {
                if (tech == NormalizationTechnique.FloorAboveZero)
                {
                    return new string[]{"data below zero has been trimmed to " + Constants.minCap.ToString("0.#########") + " and log2 transformed"};
                }
                else return null;
            }
        }

        #endregion

        internal static class AccessMethod {

			#region Field per method
            /// <summary>
            /// Values come from GCReportElement by reflection, one public field per column name,
            /// looked up once before any rows are written.
            /// </summary>
            internal static void FieldDelegate(Request request, File[] requestedFiles)
            {
                StreamWriter[] writers = null;
                try
                {
                    FileRegistry fileList = request.FileRegistry;
                    IReportInformation report = request.ReportInfo;
                    string filepath = request.Filepath;
                    StatusGT status = request.Status;

                    writers = new StreamWriter[requestedFiles.Length];

                    // Keyed by column name, so a name used by several files resolves to one shared
                    // FieldInfo.
                    Dictionary<string, FieldInfo> usedfields = new Dictionary<string, FieldInfo>();

                    Type eletype = typeof(GCReportElement);
                    for (int i = 0; i < requestedFiles.Length; i++)
                    {
                        for (int j = 0; j < requestedFiles[i].Length; j++)
                        {
                            usedfields[requestedFiles[i][j]] = eletype.GetField(requestedFiles[i][j]);
                        }

                        // Example: filepath "C:\out\run" with affix "Theta" gives
                        // "C:\out\run_Theta.txt".
                        string path = filepath + "_" + requestedFiles[i].affix + ".txt";
                        writers[i] = new StreamWriter(path);
                        // Each file is registered as soon as its writer opens, before any rows are
                        // written.
                        fileList.Register(FileType.Data, path, requestedFiles[i].affix + " Data", requestedFiles[i].Normalize);
                    }

                    // Output rows are samples and fields are SNPs; a file with two columns and
                    // three included SNPs gets the reference plus six tab-separated fields per
                    // line.
                    for (int j = 0; j < request.len_sample; j++)
                    {
                        if (!request.used_sample[j])
                        {
                            continue;
                        }

                        // Progress within the group is the fraction of samples passed, from 0 up
                        // to just under 1.
                        status.PercentGroup((double)j / (double)request.len_sample);

                        for (int i = 0; i < writers.Length; i++)
                        {
                            writers[i].Write(request.ref_sample[j]);
                        }
						
                        for(int k = 0; k < request.len_snp; k++)
                        {
                            if (!request.used_snp[k])
                            {
                                continue;
                            }

                            // The SNP index k is passed first and the sample index j second.
                            GCReportElement gcele = report.GetElementForSNPAndSample(k, j);

                            for (int i = 0; i < requestedFiles.Length; i++)
                            {
                                for (int m = 0; m < requestedFiles[i].Length; m++)
                                {
                                    // Boxed field value; a null reference field yields null, which
                                    // is written as "?".
                                    object val = usedfields[requestedFiles[i][m]].GetValue(gcele);
                                    bool isNA = val == null;
                                    // check for NaN and infinity, applicable only to floating point values
                                    if (! isNA && requestedFiles[i].floating)
                                    {
                                        // The exact-type test means only float and double are
                                        // checked for NaN or infinity; other types are written as
                                        // they are.
                                        if (val.GetType() == typeof(float))
                                        {
                                            float valf = (float)val;
                                            isNA = float.IsNaN(valf) || float.IsInfinity(valf);
                                        }
                                        else if (val.GetType() == typeof(double))
                                        {
                                            double vald = (double)val;
                                            isNA = double.IsNaN(vald) || double.IsInfinity(vald);
                                        }
                                    }
                                    writers[i].Write('\t');
                                    // Tab first, then the value, so every line starts with the
                                    // sample reference and has no trailing tab.
                                    writers[i].Write(isNA ? "?" : val);
                                }
                            }
                        }

                        // Each sample line is ended in every file, including a file with no
                        // columns.
                        for(int i = 0; i < writers.Length; i++)
                        {
                            writers[i].WriteLine();
                        }
                    }
                }
                finally
                {
                    // Runs even when a write fails partway, and disposes every writer opened so
                    // far; slots never filled are still null and are skipped.
                    if (writers != null)
                    {
                        foreach (StreamWriter writer in writers)
                        {
                            if (writer != null)
                                writer.Dispose();
                        }
                    }
                }
            }
			#endregion

            #region FullData per table

            /// <summary>
            /// Values come from the Full Data Table through INameStudioTable. Each file's
            /// sub-column positions are resolved by name once, then each value is fetched by SNP
            /// row, the sample's super-column and the sub-column position.
            /// </summary>
            internal static void FullData(Request request, File[] requestedFiles)
            {
                StreamWriter[] writers = null;
                try
                {

                    FileRegistry fileList = request.FileRegistry;
                    IReportInformation report = request.ReportInfo;
                    string filepath = request.Filepath;
                    StatusGT status = request.Status;

                    INameStudioTable ns = new INameStudioTable(report.GetTableInformation());

                    // One position array per requested file, added in the same order, so entry i
                    // pairs with writers[i] and requestedFiles[i].
                    List<int[]> sub_subcolpos = new List<int[]>();

                    writers = new StreamWriter[requestedFiles.Length];

                    for (int i = 0; i < requestedFiles.Length; i++)
                    {
                        int[] positions = new int[requestedFiles[i].Length];
                        for (int j = 0; j < positions.Length; j++)
                        {
                            positions[j] = ns.SubColIndex(File.FDTName, requestedFiles[i][j]);
                        }
                        sub_subcolpos.Add(positions);

                        string path = filepath + "_" + requestedFiles[i].affix + ".txt";
                        writers[i] = new StreamWriter(path);
                        fileList.Register(FileType.Data, path, requestedFiles[i].affix + " Data", requestedFiles[i].Normalize);
                    }

                    int[][] used_sub_subcolpos = sub_subcolpos.ToArray();
                    int cols_distinct = ns.NumberOfIndependentColumns(FDTName);

                    // Super-column names of the Full Data Table; entry j is used below to find
                    // sample j's super-column index.
                    string[] supercolnames = ns.SuperColumnNames(FDTName);

                    for (int j = 0; j < request.len_sample; j++)
                    {
                        if (!request.used_sample[j])
                        {
                            continue;
                        }

                        status.PercentGroup((double)j / (double)request.len_sample);

                        for (int i = 0; i < writers.Length; i++)
                        {
                            writers[i].Write(request.ref_sample[j]);
                        }

                        int supercolindex = ns.SuperColumnIndex(FDTName, supercolnames[j]);
                        // Holds the float form of the current value for the log2 step below.
                        float valf = 0;
                        for (int k = 0; k < request.len_snp; k++)
                        {
                            if (!request.used_snp[k])
                            {
                                continue;
                            }

                            for (int i = 0; i < used_sub_subcolpos.Length; i++)
                            {
                                for (int m = 0; m < used_sub_subcolpos[i].Length; m++)
                                {
                                    // The separator is written before the branch so that both the
                                    // normalized path, which ends in continue, and the plain write
                                    // get it.
                                    writers[i].Write('\t');

                                    object val = ns.SubColumnValue(FDTName, k, supercolindex, used_sub_subcolpos[i][m]);
                                    bool isNA = val == null;
                                    // check for NaN and infinity, applicable only to floating point values
                                    if (!isNA && requestedFiles[i].floating)
                                    {
                                        if (val.GetType() == typeof(float))
                                        {
                                            valf = (float)val;
                                            isNA = float.IsNaN(valf) || float.IsInfinity(valf);
                                        }
                                        else if (val.GetType() == typeof(double))
                                        {
                                            double vald = (double)val;
                                            isNA = double.IsNaN(vald) || double.IsInfinity(vald);
                                            // A finite double is narrowed to float so the floor
                                            // and log2 below always work on a float.
                                            if (!isNA)
                                                valf = (float)vald;
                                        }

                                        // log2 values if the data is floating
                                        if (!isNA && requestedFiles[i].normalize)
                                        {
                                            // Values under minCap are raised to it before the log,
                                            // keeping the input to Math.Log positive; a value of 8
                                            // that is at or above the floor is written as 3.
                                            if (valf < minCap)
                                                valf = minCap;
                                            valf = (float)Math.Log(valf, 2.0);

                                            writers[i].Write(valf);
                                            // Skips the plain write, because the transformed value
                                            // has already been written.
                                            continue;
                                        }
                                    }
                                    // Reached by non-normalized values, by non-floating files and
                                    // by values flagged NA, which all go out as "?" or the raw
                                    // object.
                                    writers[i].Write(isNA ? "?" : val);
                                }
                            }
                        }

                        for (int i = 0; i < writers.Length; i++)
                        {
                            writers[i].WriteLine();
                        }
                    }
                }
                finally
                {
                    if (writers != null)
                    {
                        foreach (StreamWriter writer in writers)
                        {
                            if (writer != null)
                                writer.Dispose();
                        }
                    }
                }
            }
			#endregion

            #region ChromosomeVariation
            /// <summary>
            /// Writes filepath.chrvar: a header, then one name/chromosome line for each SNP whose
            /// chromosome is exactly "X" or "Y". The File array argument is not read.
            /// </summary>
            internal static void ChromosomeVariation(Request request, File[] notUsed)
            {
                FileRegistry fileList = request.FileRegistry;
                IReportInformation report = request.ReportInfo;
                string filepath = request.Filepath + ".chrvar";
                using (StreamWriter chr_var = new StreamWriter(filepath))
                {
                    chr_var.WriteLine("#SNP\tRegion");
                    for (int m = 0; m < request.len_snp; m++)
                    {
                        LocusReportData ldat = report.GetSNPData(m);
                        // The comparison is ordinal and case-sensitive, so "x" or "chrX" would not
                        // match.
                        if (ldat.Chromosome == "X" || ldat.Chromosome == "Y")
                        {
                            chr_var.Write(ldat.Name);
                            chr_var.Write('\t');
                            chr_var.WriteLine(ldat.Chromosome);
                        }
                    }
                }
                // Registered after the using block has closed the file.
                fileList.Register(FileType.ChromosomeVariation, filepath, "Chromosome Variation", false);
            }
			#endregion
        }

    }

    /// <summary>
    /// Maps each data SSType to the datatype string stored on a File.
    /// </summary>
    static class EnumHelpers
    {
        static Dictionary<SSType, string> datatypes;

        /// <summary>
        /// Filled once before first use; SSType.None is given no entry.
        /// </summary>
        static EnumHelpers()
        {
            datatypes = new Dictionary<SSType, string>();
            datatypes.Add(SSType.AlleleRatio, "float");
            datatypes.Add(SSType.AlleleSpecific, "float");
            datatypes.Add(SSType.Log2Ratio, "float");
            datatypes.Add(SSType.TotalIntensity, "float");
            datatypes.Add(SSType.Genotype, "snp");
        }

        /// <summary>
        /// Unmapped types such as None return an empty string instead of throwing.
        /// </summary>
        internal static string GetDatatype(SSType sstype)
        {
            // no exception thrown if not found
            if (!datatypes.ContainsKey(sstype)) return string.Empty;
            return datatypes[sstype];
        }
    }
}

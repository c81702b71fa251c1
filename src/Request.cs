 /*
  * Runs one export over a report. GenerateReport may be called only once per object. It builds two
  * table views (a Full Data Table source for FullData groups and a delegate-mapped table for
  * Delegate groups) and disables excluded samples and SNPs in both. It then picks the sample
  * columns, creates the file registry and status, writes fmt headers, the annotation and each
  * group's data files, and finally the project and manifest files that list everything registered.
  * Status, FileRegistry and Filepath are only set inside GenerateReport, so the File.AccessMethod
  * routines and Data, which read them through this object, must run after that point.
  */
 using System;
using System.Collections.Generic;
using System.IO;
using Illumina.GenomeStudio.Reports;
using System.Windows.Forms;

namespace Talrano.Genotype
{
    class Request : IRequest
    {
        /// <summary>
        /// Processes the input and does all the work
        /// </summary>
        /// <param name="filepath">The base file name + extension</param>
        /// <param name="annotationType">Type of annotation</param>
        /// <param name="sampleType">Type of sample information</param>
        /// <param name="runPGS">Whether to load PGS after creation</param>
        /// <param name="ExportType">Type of export</param>
        /// <param name="groups">The data groups</param>
        internal void GenerateReport(string filepath, string annotationType, string sampleType, bool runPGS, string ExportType, FileGroup[] groups)
        {
            // A second call throws; the flag is set before any work, so a run that fails partway
            // still cannot be repeated.
            if (once)
            {
                throw new Exception("This object is not reusable");
            }
            else
            {
                once = true;
            }
            INameStudioTable nsstable = new INameStudioTable(report.GetTableInformation());
            BSTableDataSource bstable = new BSTableDataSource(nsstable, new SampleTable(nsstable, File.STName),
            File.FDTName, "Name");
            DelegateMappedDataTable gctable = new DelegateMappedDataTable(report, File.STName);

            this.groups = groups;

            // The report's inclusion flags are applied to both views, so FullData and Delegate
            // groups skip the same samples and SNPs.
            for (int f = 0; f < bstable.len_sample; f++)
            {
                if (!report.SampleIncluded(f))
                {
                    bstable.DisableSample(f);
                    gctable.DisableSample(f);
                }
            }

            for (int f = 0; f < bstable.len_row; f++)
            {
                if (!report.SNPIncluded(f))
                {
                    bstable.DisableRow(f);
                    gctable.DisableRow(f);
                }
            }

            // get names to include in project file
            List<string> sampleCols = new List<string>();

            // "Full" takes every sample column; "None", "Minimal" and any unknown value take only
            // the sample ID and "Sample Group".
            switch (sampleType)
            {
                case "Full":
                    sampleCols.AddRange(bstable.GetSampleColumnNames());
                    break;
                case "None":
                case "Minimal":
                default:
                    sampleCols.AddRange(new string[]{
                        bstable.SampleIDColumnName,
                        "Sample Group"
                    });
                    break;
            }

            // The ID and Gender are removed here and re-added first as dedicated columns, giving
            // the order ID, Gender, then the rest, with no duplicates.
            sampleCols.Remove(bstable.SampleIDColumnName);
            sampleCols.Remove("Gender");

            List<Column> reducedSCols = new List<Column>();

            reducedSCols.Add(new SampleIDColumn(bstable));
            reducedSCols.Add(new MustExistColumn(bstable, "Gender", "?"));

            foreach( string s in sampleCols)
                reducedSCols.Add(new Column(bstable, s));

            requestedSampleColumns = reducedSCols.ToArray();


            fileList = new FileRegistry();
            filepath_ = filepath;
            // Progress weights depend on the groups and on whether a full annotation will be
            // written.
            status = new StatusGT(report, groups, annotationType == "Full");

            status.UpdateText("Creating fmt headers");
            // GetFmts reads this.groups, so the assignment above must come before this call.
            Data.Fmt(bstable, bstable, this, GetFmts());

            status.UpdateText("Creating annotations");
            // "None" writes no annotation, "Full" writes every independent column, and any other
            // value writes the minimal one.
            switch (annotationType)
            {
                case "None":
                    break;
                case "Full":
                    Annotation_Full(report, filepath);
                    break;
                case "Minimal":
                default:
                    Annotation_Minimal(report, filepath);
                    break;
            }

            status.UpdateText("Exporting Data");

            // StartingNextGroup is called for every group, so progress advances even for an access
            // type that matches none of the branches.
            foreach (FileGroup group in groups)
            {
                status.StartingNextGroup();

                if (group.AccessType == AccessType.FullData)
                {
                    Data.DataFile(bstable, this, group);
                }
                else if (group.AccessType == AccessType.Delegate)
                {
                    Data.DataFile(gctable, this, group);
                }
                else if (group.AccessType == AccessType.ChromosomeVariation)
                {
                    // The group's own routine is called directly, without a table view.
                    group.GenerateDataFiles(this, group.Files);
                }
            }

            // Runs after all files are registered so the manifest and project list every output.
            ProjectAndManifest(filepath, ExportType);

            status.UpdatePercent(100);

            if (runPGS)
            {
                status.UpdateText("Loading the project in Talrano");
                RunTalranoHelper.RunTalrano(filepath, pversion);
            }

            status.UpdateText("Done");
        }

        /// <summary>
        /// Creates minimal annotation (name, chr, pos)
        /// </summary>
        void Annotation_Minimal(IReportInformation report, string filepath)
        {
            // Writes filepath_ChipName.annotation.txt with a Name/Chr/Position header and one line
            // for each of the len_snp SNPs, then registers it.
            string annot_path = filepath + "_" + ChipName + ".annotation.txt";
            using (StreamWriter writer = new StreamWriter(annot_path))
            {
                writer.WriteLine("Name\tChr\tPosition");
                for (int j = 0; j < len_snp; j++)
                {
                    LocusReportData ldat = report.GetSNPData(j);
                    writer.Write(ldat.Name);
                    writer.Write('\t');
                    writer.Write(ldat.Chromosome);
                    writer.Write('\t');
                    writer.WriteLine(ldat.ChromosomePosition);
                }
            }

            fileList.Register(FileType.Annotation, annot_path, "Annotation Information (Minimal)", false);
        }

        /// <summary>
        /// Creates complete annotation (all of the columns), independent columns only
        /// </summary>
        void Annotation_Full(IReportInformation report, string filepath)
        {
            // write annotation file
            string annot_path = filepath + "_" + ChipName + ".annotation.txt";
            // Writes every independent SNP Table column except super-column names, with Name moved
            // to the front, to filepath_ChipName.annotation.txt.
            INameStudioTable nst = new INameStudioTable(report.GetTableInformation());
            ISNPTable snpt = report.GetSNPTableInformation();
            List<string> independentColumns = new List<string>();
            independentColumns.AddRange(snpt.IndependentColumnNames());
            // Removing and then inserting at 0 puts Name first even if it was not listed.
            independentColumns.Remove("Name");
            independentColumns.Insert(0, "Name");
            string[] supercolnames = snpt.SuperColumnNames();
            int j;
            for (j = 0; j < supercolnames.Length; j++)
            {
                independentColumns.Remove(supercolnames[j]);
            }

            string[] indeps = independentColumns.ToArray();
            int ilen = indeps.Length;
            int[] index = new int[ilen];
            // Column indexes are resolved once so the per-SNP loop reads by index.
            for (j = 0; j < ilen; j++)
            {
                index[j] = snpt.IndependentColumnIndex(indeps[j]);
            }

            using (StreamWriter writer = new StreamWriter(annot_path))
            {
                writer.Write(indeps[0]);
                for (j = 1; j < ilen; j++)
                {
                    writer.Write('\t');
                    writer.Write(indeps[j]);
                }
                writer.WriteLine();

                for (j = 0; j < len_snp; j++)
                {
                    status.PercentAnnotation((double)j / (double)len_snp);
                    // The first field comes by name through GetSNPData, the rest by index from the
                    // SNP Table, so index[0] is never read.
                    writer.Write(snpt.GetSNPData(j, indeps[0]));
                    for (int i = 1; i < ilen; i++)
                    {
                        writer.Write('\t');
                        object value = nst.IndependentColumnValue(File.SNPTName, j, index[i]);
                        // Null, NaN and infinite values are written as "?".
                        if (value == null)
                        {
                            writer.Write('?');
                        }
                        else if (value.GetType() == typeof(float))
                        {
                            float valuef = (float)value;
                            writer.Write(float.IsNaN(valuef) || float.IsInfinity(valuef) ? "?" : valuef.ToString());
                        }
                        else if (value.GetType() == typeof(double))
                        {
                            double valued = (double)value;
                            writer.Write(double.IsNaN(valued) || double.IsInfinity(valued) ? "?" : valued.ToString());
                        }
                        else
                        {
                            writer.Write(value);
                        }
                    }
                    writer.WriteLine();
                }
            }
            fileList.Register(FileType.Annotation, annot_path, "Annotation Information (Full)", false);
        }

        /// <summary>
        /// Creates the tracking files so that PGS can load everything at once
        /// </summary>
        /// <param name="filepath">The base file name</param>
        /// <param name="ExportType">Type of export</param>
        void ProjectAndManifest(string filepath, string ExportType)
        {
            // Writes a readable manifest at filepath.txt and a project file at filepath.ppj that
            // the launcher opens to load every file at once.
            string project_path = filepath + ".ppj";
            using (StreamWriter manifest = new StreamWriter(filepath + ".txt"))
            using (StreamWriter project = new StreamWriter(project_path))
            {
                manifest.WriteLine("These files were generated by Talrano's plug-in for GenomeStudio Genotype Module");
                manifest.Write(System.DateTime.Now.ToLongDateString());
                manifest.Write(' ');
                manifest.WriteLine(System.DateTime.Now.ToShortTimeString());
                manifest.WriteLine();
                manifest.WriteLine("To load all files automatically, run this project file:");
                manifest.WriteLine(project_path);
                manifest.WriteLine();

                // Base name after the last slash or backslash; "C:\out\run" gives "run", and a
                // path with no separator is kept whole because -1 + 1 is 0.
                string file = filepath.Substring(filepath.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                FileReference fr;
                // Annotation and chromosome-variation lines are written only when the registry
                // yields one such file.
                if( fileList.GetSingleFile(FileType.Annotation, out fr) )
                {
                    project.Write("#annot\t");
                    project.Write(ChipName);
                    project.Write('\t');
                    // Backslashes become forward slashes in every path written to the project
                    // file.
                    project.WriteLine(fr.Filepath.Replace('\\','/'));
                }

                if( fileList.GetSingleFile(FileType.ChromosomeVariation, out fr) )
                {
                    project.Write("#chrvar\t");
                    project.Write(file);
                    project.Write('\t');
                    project.WriteLine(fr.Filepath.Replace('\\','/'));
                }

                // Only the two listed export types add a workflow line; the others add none.
                switch (ExportType)
                {
                    case "Illumina Copy Number Analysis":
                        project.WriteLine("#workflow\tIlluminaICN");
                        break;
                    case "Talrano Copy Number Analysis":
                        project.WriteLine("#workflow\tIlluminaPCN");
                        break;
                }

                List<FileReference> read = fileList.GetAllFiles();

                // Pads the description column to the longest path plus 3; with a longest path of
                // 20, a 15-character path gets 8 spaces.
                int spacing = -1;
                foreach (FileReference ref1 in read)
                {
                    spacing = Math.Max(ref1.Filepath.Length, spacing);
                }
                spacing += 3;

                int i = 1;
                foreach (FileReference ref1 in read)
                {
                    manifest.Write(ref1.Filepath);
                    for (int j = ref1.Filepath.Length; j < spacing; j++) manifest.Write(' ');
                    manifest.WriteLine(ref1.Description);

                    // Only fmt files get numbered entries in the project, counting from 1; every
                    // registered file appears in the manifest.
                    if (ref1.Type == FileType.Fmt)
                    {
                        project.Write(i++);
                        project.Write(" {");
                        project.Write(ref1.Filepath.Replace('\\','/'));
                        project.WriteLine('}');
                    }
                }
            }
        }

        #region private fields
        /// <summary>
        /// Inclusion flags indexed by SNP and by sample, read by the File.AccessMethod writers to
        /// skip rows and columns.
        /// </summary>
        internal readonly bool[] used_snp;
        internal readonly bool[] used_sample;
        /// <summary>
        /// Per-sample reference string written at the start of each data line.
        /// </summary>
        internal readonly string[] ref_sample;
        internal readonly int len_sample;
        internal readonly int len_snp;
        internal readonly int used_snp_count;
        internal readonly int used_sample_count;

        int longestSampleName;
        bool once;

        Column[] requestedSampleColumns;

        RunTalranoHelper.TalranoVersion.GT pversion;
        string chipname;
        StatusGT status;
        FileRegistry fileList;
        IReportInformation report;
        string filepath_;
        FileGroup[] groups;
        #endregion

        #region internal concerns
        internal StatusGT Status { get { return status; } }
        internal FileRegistry FileRegistry { get { return fileList; } }
        internal IReportInformation ReportInfo { get { return report; } }
        internal string Filepath { get { return filepath_; } }

        /// <summary>
        /// The flag and name arrays are sized from the report's sample and SNP counts and start
        /// with default values.
        /// </summary>
        internal Request(IReportInformation report, string chipname_)
        {
            this.once = false;
            this.report = report;
            this.len_sample = report.NumberOfSamples;
            this.len_snp = report.NumberOfSNPs;
            this.used_sample = new bool[len_sample];
            this.ref_sample = new string[len_sample];
            this.used_snp = new bool[len_snp];
            this.chipname = chipname_;
            this.pversion = new RunTalranoHelper.TalranoVersion.GT();
        }
        #endregion

        #region Implements the IRequest interface
        public Column[] GetSampleColumns()
        {
            return requestedSampleColumns;
        }

        public string filepath { get { return filepath_; } }

        public FileRegistry FileReg { get { return this.FileRegistry; } }

        /// <summary>
        /// Progress reported through the interface is treated as the fraction done within the
        /// current group.
        /// </summary>
        public void UpdateProgress(double percent)
        {
            status.PercentGroup(percent);
        }

        public string ChipName { get { return this.chipname; } }

        /// <summary>
        /// Returns every data file (SSType other than None), in group order, for fmt header
        /// creation.
        /// </summary>
        public IFmtSource[] GetFmts()
        {
            List<IFmtSource> ifmts = new List<IFmtSource>();
            foreach (FileGroup group in groups)
            {
                foreach (File file in group.Files)
                {
                    if (file.IsDataFile)
                    {
                        ifmts.Add(file);
                    }
                }
            }

            return ifmts.ToArray();
        }

        #endregion

    }

}

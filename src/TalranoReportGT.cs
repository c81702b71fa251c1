/*
 * Report plugin entry point. Its public properties, with property-grid attributes, hold the user's
 * choices. A static table maps each export type name to a predefined set of FileGroup objects,
 * each pairing an access routine with File definitions. GenerateReport checks the annotation name,
 * builds a new Request and runs it with the chosen options.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using Illumina.GenomeStudio.Reports;



namespace Talrano.Genotype
{
    [DefaultProperty("AnnotationName")]
    public class TalranoReportGT : ReportPlugin
    {
        #region ExportOptionsConverter
        /// <summary>
        /// Limits the Type property to the names in ExportOptions; returning true for exclusivity
        /// makes the grid offer only those names.
        /// </summary>
        public class ExportOptionsConverter : StringConverter
        {
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(ExportOptions.Keys);
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }
        }
        #endregion

        #region ExportOptions
        static Dictionary<string, FileGroup[]> ExportOptions;
        string requestedExportType;
        string requestedAnnotationType;
        string requestedSampleType;
        /// <summary>
        /// Five export types are defined. FullData groups name Full Data Table sub-columns such as
        /// "Log R Ratio", while FieldDelegate groups name GCReportElement fields such as
        /// "Theta_Raw".
        /// </summary>
        static TalranoReportGT()
        {
            ExportOptions = new Dictionary<string, FileGroup[]>();
 
            ExportOptions.Add("Illumina Copy Number Analysis", ParamWrap(
                new FileGroup(File.AccessMethod.FullData, new File("Genotype", SSType.Genotype, "GType"),
                 new File("LogRRatio", SSType.Log2Ratio, "Log R Ratio"), new File("BAlleleFrequency", SSType.AlleleRatio, "B Allele Freq"))
            ));
            // An explicit array is accepted by the params parameter as-is.
            ExportOptions.Add("X & Y", ParamWrap(new FileGroup[]{
                new FileGroup(File.AccessMethod.FullData, new File("XY", SSType.AlleleSpecific, "X", "Y"))
            }));
            ExportOptions.Add("Theta & R", ParamWrap(
                new FileGroup(File.AccessMethod.FieldDelegate, new File("Theta", SSType.AlleleRatio, "Theta"),
                new File("R", SSType.TotalIntensity, "R"))
            )); 
            ExportOptions.Add("X Raw & Y Raw", ParamWrap(
                new FileGroup(File.AccessMethod.FullData, new File("XRawYRaw", SSType.AlleleSpecific, "X Raw", "Y Raw"))
            ));
            ExportOptions.Add("Theta Raw & R Raw", ParamWrap(
                new FileGroup(File.AccessMethod.FieldDelegate,new File("ThetaRaw", SSType.AlleleRatio, "Theta_Raw"),
                new File("RRaw", SSType.TotalIntensity, "R_Raw"))
            ));
        }

        /// <summary>
        /// Returns its params array so that groups can be listed inline at each call.
        /// </summary>
        private static FileGroup[] ParamWrap(params FileGroup[] rgs)
        {
            return rgs;
        }
        #endregion

        public override void GenerateReport(IReportInformation reportData)
        {
            string filepath = Helpers.CleanFilepath(reportData.Filename);
            // The dictionary indexer throws if Type holds a name that is not a key.
            FileGroup[] group = ExportOptions[requestedExportType];
            opt_assayname = opt_assayname.Trim();
            // The name is used in the annotation file path, so an empty name, the placeholder text
            // and any invalid file-name character are rejected.
            if (opt_assayname.Length == 0 || opt_assayname.CompareTo("<enter annotation name>") == 0 ||
                opt_assayname.LastIndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            {
                throw new Exception("Configuration Error" + Environment.NewLine + Environment.NewLine +
                    "AnnotationName is a required field.  The name of your annotation(i.e. HumanRef8v2, HumanWG-6v2) or "+
                    "something unique is recommended.  " + Environment.NewLine + Environment.NewLine +
                    "Annotation name cannot contain any characters which are invalid in a file name: " + Environment.NewLine +
                    "\t\\ / : * ? \" < > |" + Environment.NewLine);
            }
            // A fresh Request is needed on each run because a Request refuses a second
            // GenerateReport call.
            Request request = new Request(reportData, opt_assayname);
            request.GenerateReport(filepath, requestedAnnotationType, requestedSampleType, opt_runpgs, requestedExportType, group);
        }

        string opt_assayname;

        public TalranoReportGT()
        {
            // The default export type is whichever key the dictionary enumerates first.
            IEnumerator<KeyValuePair<string, FileGroup[]>> e = ExportOptions.GetEnumerator();
            e.MoveNext();
            requestedExportType = e.Current.Key;
            requestedAnnotationType = "Full";
            requestedSampleType = "Full";
            opt_assayname = "<enter annotation name>";
            opt_runpgs = false;
        }

        #region User Visible Options
        [TypeConverter(typeof(ExportOptionsConverter))]
        [Description("Type")]
        [Category("Export Options")]
        public String Type
        {
            get
            {
                return requestedExportType;
            }
            set
            {
                requestedExportType = value;
            }
        }

        [Description("Sample Information"), Category("Export Options"), TypeConverter(typeof(FullMinNoneOptions))]
        public String SampleInformation
        {
            get
            {
                return requestedSampleType;
            }
            set
            {
                requestedSampleType = value;
            }
        }

        [Description("Annotation")] [Category("Export Options")] [TypeConverter(typeof(FullMinNoneOptions))]
        public String Annotation
        {
            get
            {
                return requestedAnnotationType;
            }
            set
            {
                requestedAnnotationType = value;
            }
        }

        [Description("Annotation Name")] [Category("Export Options")]
        public String AnnotationName {
            get
            {
                return opt_assayname;
            }
            set
            {
                opt_assayname = value;
            }
        }
        bool opt_runpgs;

        [Category("Export Options"), Description("Launch Talrano")]
        public bool LaunchTalrano
        {
            get
            {
                return opt_runpgs;
            }
            set
            {
                opt_runpgs = value;
            }
        }
        #endregion
        #region Plugin Information
        [Category("Plugin Information")]
        public override String Version
        {
            get
            {
                Assembly assembly = Assembly.GetAssembly(this.GetType());
                AssemblyName asname = assembly.GetName();
                Version vers = asname.Version;
                string partialVersion = vers.Major + "." + vers.Minor;
                if (vers.Build > 0)
                {
                    partialVersion = partialVersion + "." + vers.Build;
                    if (vers.Revision > 0)
                        partialVersion = partialVersion + "." + vers.Revision;
                }
                return partialVersion;
            }
        }

        [Category("Plugin Information")]
        public override String Company
        {
            get { return "Talrano, Inc."; }
        }

        [Description("URL"), Category("Plugin Information")]
        public override String Url
        {
            get { return "http://www.vendor.example/"; }
        }

        [Browsable(false)]
        [Category("Plugin Information")]
        [Description("Report Properties")]
        public override object ReportProperties
        {
            // Returns the plugin itself so the host edits these properties directly; assignments
            // are ignored.
            get { return this; }
            set { }
        }

        public override string ToString()
        {
            return this.Name;
        }

        [Category("Plugin Information"), Browsable(false)]
        public override String Description
        {
            get { return "Talrano Report Plugin for Illumina Genotype Data"; }
        }

        [Category("Plugin Information"), Browsable(false)]
        public override String Name
        {
            get { return "Talrano Report Plugin"; }
        }

        [Category("Plugin Information"), Browsable(false)]
        public override String Author
        {
            get { return "Talrano"; }
        }

        [Description("Creation Date"), Category("Plugin Information"), Browsable(false)]
        public override string CreateDate
        {
            get { return "Jan 25 2008"; }
        }

        /// <summary>
        /// Always non-interactive; the setter ignores assignments.
        /// </summary>
        [Description("Interactive"), Browsable(false), Category("Plugin Information")]
        public override bool Interactive
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        #endregion
    }
}

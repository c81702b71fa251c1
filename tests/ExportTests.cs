/*
 * Drives TalranoReportGT the way a host would and checks the files it leaves behind. Export
 * creates the plug-in with AnnotationName "Demo", applies a test's settings, and calls
 * GenerateReport with a ProjectReport that reads a project folder and writes "run.txt" into a
 * fresh temporary folder. Project copies the example folder and rewrites one table so that a test
 * can feed in altered input. Fmt and Value read the outputs back by splitting lines on tabs. The
 * launch test changes the process-wide TALRANO variable and clears it afterwards in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Illumina.GenomeStudio.Reports;
using Talrano.Genotype;
using Xunit;

public class ExportTests
{
    /// <summary>
    /// The example project folder is resolved from the test's base directory. Tests never edit it
    /// in place; Project works on a copy.
    /// </summary>
    static readonly string Example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example");

    static string NewFolder()
    {
        // The "N" format gives 32 hex digits with no dashes, so each call makes a distinct folder.
        // Nothing here deletes these folders.
        string dir = Path.Combine(Path.GetTempPath(), "talrano-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Runs the plug-in as the host does, on a project folder, into a new folder.</summary>
    static string Export(Action<TalranoReportGT> set, string project = null, StringWriter progress = null, string dir = null)
    {
        // Tests pass their own folder when they need to inspect it after Export throws, because a
        // throwing Export never returns the folder.
        dir = dir ?? NewFolder();
        // AnnotationName is set before the test's settings are applied, so a test can still
        // override it, as the bad-name test does.
        TalranoReportGT plugin = new TalranoReportGT { AnnotationName = "Demo" };
        set(plugin);
        // The output base name "run" decides every name read below: run.ppj, run_<affix>.fmt,
        // run_<affix>.txt and run_Demo.annotation.txt.
        plugin.GenerateReport(new ProjectReport(project ?? Example, Path.Combine(dir, "run.txt"), progress ?? new StringWriter()));
        return dir;
    }

    /// <summary>A copy of example/ with one table's cells changed.</summary>
    static string Project(string table, Func<string[], string[]> change)
    {
        string dir = NewFolder();
        // Only top-level files are copied. Only the "<table>.txt" file is then rewritten, header
        // line included.
        foreach (string file in Directory.GetFiles(Example))
            System.IO.File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        string path = Path.Combine(dir, table + ".txt");
        System.IO.File.WriteAllLines(path, change(System.IO.File.ReadAllLines(path)));
        return dir;
    }

    static string[] Lines(string dir, string name) => System.IO.File.ReadAllLines(Path.Combine(dir, name));

    /// <summary>
    /// Returns the cells of the first header line that starts with the key followed by a tab, or
    /// null if there is none. For example, "#rows\t3" gives ["#rows", "3"].
    /// </summary>
    static string[] Fmt(string dir, string affix, string key) =>
        Lines(dir, "run_" + affix + ".fmt").Where(l => l.StartsWith(key + "\t")).Select(l => l.Split('\t')).FirstOrDefault();

    /// <summary>A data file's value for a sample, found by its fmt header's label.</summary>
    static string Value(string dir, string affix, string sample, string label)
    {
        // Cell 0 of the #labels line is the key itself, and cell 0 of a data row is the sample ID,
        // so a label's index matches its data column directly. Single throws unless exactly one
        // row belongs to the sample.
        int column = Array.IndexOf(Fmt(dir, affix, "#labels"), label);
        return Lines(dir, "run_" + affix + ".txt").Select(l => l.Split('\t')).Single(r => r[0] == sample)[column];
    }

    /// <summary>
    /// Each case gives the export type, the affix of its data file, a label and NA12891's expected
    /// value, checked to 3 decimal places. For R Raw the expected value is X Raw plus Y Raw: 4139 +
    /// 3771 = 7910.
    /// </summary>
    [Theory]
    [InlineData("Illumina Copy Number Analysis", "LogRRatio", "rs4970383", 0.0504)]
    [InlineData("X & Y", "XY", "rs4970383.Y", 0.792)]
    [InlineData("Theta & R", "Theta", "rs4970383", 0.4982)]
    [InlineData("X Raw & Y Raw", "XRawYRaw", "rs4970383.X Raw", 4139)]
    [InlineData("Theta Raw & R Raw", "RRaw", "rs4970383", 4139 + 3771)]
    public void EachTypeWritesDataFmtAnnotationManifestAndProject(string type, string affix, string label, double expected)
    {
        string dir = Export(p => p.Type = type);

        Assert.Equal(expected, double.Parse(Value(dir, affix, "NA12891", label), CultureInfo.InvariantCulture), 3);
        string[] project = Lines(dir, "run.ppj");
        // The annotation entry must be the project's first line.
        Assert.Equal("#annot\tDemo\t" + Path.Combine(dir, "run_Demo.annotation.txt"), project[0]);
        Assert.Equal(type == "Illumina Copy Number Analysis", project.Contains("#workflow\tIlluminaICN"));
        string[] fmts = project.Where(l => l.Contains(" {")).ToArray();
        Assert.Contains(fmts, l => l.EndsWith(" {" + Path.Combine(dir, "run_" + affix + ".fmt") + "}"));
        // Fmt entries must be numbered 1 to n in order; the text before "{" on the i-th entry is
        // "i ".
        Assert.Equal(Enumerable.Range(1, fmts.Length).Select(i => i + " "), fmts.Select(l => l.Substring(0, l.IndexOf('{'))));
        string manifest = System.IO.File.ReadAllText(Path.Combine(dir, "run.txt"));
        // Every output file other than the manifest itself and the project must be named in
        // run.txt.
        foreach (string file in Directory.GetFiles(dir).Where(f => !f.EndsWith("run.txt") && !f.EndsWith(".ppj")))
            Assert.Contains(file, manifest);

        // every fmt header labels as many values as each row of its data file holds, and counts its rows
        foreach (string fmt in fmts)
        {
            // Strips the braces and extension, then drops the 4-character "run_" prefix to recover
            // the affix.
            string name = Path.GetFileNameWithoutExtension(fmt.Substring(fmt.IndexOf('{') + 1).TrimEnd('}')).Substring(4);
            string[][] rows = Lines(dir, "run_" + name + ".txt").Select(l => l.Split('\t')).ToArray();
            Assert.Equal(int.Parse(Fmt(dir, name, "#rows")[1]), rows.Length);
            // #columns counts the labels without the leading key cell. Each data row holds as many
            // cells as the #labels line, since both lead with a non-data cell.
            Assert.Equal(int.Parse(Fmt(dir, name, "#columns")[1]), Fmt(dir, name, "#labels").Length - 1);
            Assert.All(rows, r => Assert.Equal(Fmt(dir, name, "#labels").Length, r.Length));
        }
    }

    [Theory]
    [InlineData("Full", "Name\tChr\tPosition\tSNP\tGenTrain Score")]
    [InlineData("Minimal", "Name\tChr\tPosition")]
    [InlineData("None", null)]
    public void AnnotationWritesItsColumnsForEverySNP(string annotation, string header)
    {
        string dir = Export(p => { p.Type = "X & Y"; p.Annotation = annotation; });

        string path = Path.Combine(dir, "run_Demo.annotation.txt");
        // "None" must write neither the annotation file nor an #annot line.
        Assert.Equal(header != null, System.IO.File.Exists(path));
        Assert.Equal(header != null, Lines(dir, "run.ppj").Any(l => l.StartsWith("#annot")));
        if (header == null)
            return;
        string[] lines = System.IO.File.ReadAllLines(path);
        Assert.Equal(header, lines[0]);
        // Both files have one header line, so their line counts match only if every SNP gets
        // exactly one line.
        Assert.Equal(Lines(Example, "SNP Table.txt").Length, lines.Length);
        Assert.StartsWith("rs4970383\t2\t838555", lines[3]);
    }

    [Theory]
    [InlineData("Full", false, "Sample ID\tGender\tSample Group\tCall Rate", "NA12891\tMale\tCEU\t0.9975")]
    [InlineData("Minimal", true, "Sample ID\tGender\tSample Group", "NA12891\t?\tCEU")]
    public void SampleInformationLeadsWithSampleIDAndGender(string information, bool noGender, string columns, string sample)
    {
        // the Sample Table without its Gender column, the third
        string project = !noGender ? Example : Project("Sample Table", lines => lines.Select(l =>
            string.Join("\t", l.Split('\t').Where((cell, i) => i != 2))).ToArray());
        string dir = Export(p => { p.Type = "X & Y"; p.SampleInformation = information; }, project);

        // When the Gender column is absent, "Minimal" still lists Gender, and the sample line
        // shows "?" for it.
        Assert.Equal("#samplecolumns\t" + columns, string.Join("\t", Fmt(dir, "XY", "#samplecolumns")));
        Assert.Contains("#sample\t" + sample, Lines(dir, "run_XY.fmt"));
    }

    [Theory]
    [InlineData("X & Y")]
    [InlineData("Theta & R")]
    public void ExcludedSamplesAndSNPsAreInNoDataFileOrFmtHeader(string type)
    {
        string dir = Export(p => p.Type = type);

        string[] files = Directory.GetFiles(dir, "run_*").Where(f => !f.Contains("annotation")).ToArray();
        Assert.NotEmpty(files);
        foreach (string file in files)
        {
            // Splitting on dots as well turns labels such as "NA12892.X" into separate words. This
            // lets an excluded sample or SNP be found inside labels, not only as whole cells.
            string[] words = System.IO.File.ReadAllText(file).Split('\t', '\n', '.');
            Assert.DoesNotContain("NA12892", words);
            Assert.DoesNotContain("rs5", words);
            Assert.Contains("NA12891", words);
        }
    }

    [Fact]
    public void LaunchStartsTalranoOnTheProjectOrNamesTheProjectFile()
    {
        string talrano = Path.Combine(Path.GetTempPath(), "talrano-" + Guid.NewGuid().ToString("N") + ".sh");
        // The script writes its first argument into "<script path>.args", using $0 as the script's
        // own path.
        System.IO.File.WriteAllText(talrano, "#!/bin/sh\nprintf '%s' \"$1\" > \"$0.args\"\n");
        Process.Start("chmod", "+x " + talrano).WaitForExit();
        try
        {
            Environment.SetEnvironmentVariable("TALRANO", talrano);
            string dir = Export(p => p.LaunchTalrano = true);
            // The launch is not awaited, so the loop polls for up to about ten seconds. The extra
            // sleep gives the script time to finish writing.
            for (int i = 0; i < 100 && !System.IO.File.Exists(talrano + ".args"); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            Assert.Equal(Path.Combine(dir, "run.ppj"), System.IO.File.ReadAllText(talrano + ".args"));

            Environment.SetEnvironmentVariable("TALRANO", null);
            dir = NewFolder();
            Exception e = Assert.Throws<Exception>(() => Export(p => p.LaunchTalrano = true, dir: dir));
            Assert.Contains(Path.Combine(dir, "run.ppj"), e.Message);
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "run_Genotype.txt")));
        }
        finally
        {
            // Clearing the variable keeps later tests from launching the script.
            Environment.SetEnvironmentVariable("TALRANO", null);
        }
    }

    [Theory]
    [InlineData("")]
    [InlineData("<enter annotation name>")]
    [InlineData("HumanRef/8")]
    public void BadAnnotationNameIsRefusedBeforeAnyFileIsWritten(string name)
    {
        string dir = NewFolder();
        Exception e = Assert.Throws<Exception>(() => Export(p => p.AnnotationName = name, dir: dir));
        Assert.Contains("AnnotationName is a required field", e.Message);
        // The name must be refused before GenerateReport writes anything, so the folder stays
        // empty.
        Assert.Empty(Directory.GetFiles(dir));
    }

    [Fact]
    public void ConvertersOfferExactlyTheirChoices()
    {
        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(new TalranoReportGT());
        var offered = new Dictionary<string, string[]>
        {
            { "Type", new[] { "Illumina Copy Number Analysis", "Theta & R", "Theta Raw & R Raw", "X & Y", "X Raw & Y Raw" } },
            { "SampleInformation", new[] { "Full", "Minimal", "None" } },
            { "Annotation", new[] { "Full", "Minimal", "None" } },
        };
        foreach (var choices in offered)
        {
            TypeConverter converter = properties[choices.Key].Converter;
            Assert.True(converter.GetStandardValuesSupported() && converter.GetStandardValuesExclusive());
            // Sorting ordinally makes the check independent of the order in which the converter
            // lists its values.
            Assert.Equal(choices.Value, converter.GetStandardValues().Cast<string>().OrderBy(v => v, StringComparer.Ordinal));
        }
    }

    [Fact]
    public void ProgressComesInOrderAndEndsAt100WithoutGoingBack()
    {
        StringWriter progress = new StringWriter();
        Export(p => p.Type = "Illumina Copy Number Analysis", progress: progress);

        // Lines ending in "%" are progress values; the rest are stage names, which must appear in
        // exactly this order.
        string[] lines = progress.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "Creating fmt headers", "Creating annotations", "Exporting Data", "Done" }, lines.Where(l => !l.EndsWith("%")));
        int[] percents = lines.Where(l => l.EndsWith("%")).Select(l => int.Parse(l.TrimEnd('%'))).ToArray();
        Assert.True(percents.Length > 4);
        Assert.Equal(100, percents.Last());
        // Comparing with a sorted copy shows the percentages never decrease.
        Assert.Equal(percents.OrderBy(p => p), percents);
    }

    [Theory]
    [InlineData("X & Y", "XY", "rs3094315.X", "XY", "rs3094315.Y")]
    [InlineData("Theta & R", "Theta", "rs3094315", "R", "rs3094315")]
    [InlineData("Theta Raw & R Raw", "ThetaRaw", "rs3094315", "RRaw", "rs3094315")]
    public void MissingNaNAndInfiniteValuesAreWrittenAsQuestionMarks(string type, string affix1, string label1, string affix2, string label2)
    {
        string project = Project("Full Data Table", lines =>
        {
            // Only the first data row is altered. NA12878 gets NaN, empty and Infinity cells, and
            // the header line locates each column.
            string[] header = lines[0].Split('\t'), row = lines[1].Split('\t');
            row[Array.IndexOf(header, "NA12878.X")] = "NaN";
            row[Array.IndexOf(header, "NA12878.Y")] = "";
            row[Array.IndexOf(header, "NA12878.Theta")] = "Infinity";
            row[Array.IndexOf(header, "NA12878.R")] = "";
            row[Array.IndexOf(header, "NA12878.X Raw")] = "";
            lines[1] = string.Join("\t", row);
            return lines;
        });
        string dir = Export(p => p.Type = type, project);

        Assert.Equal("?", Value(dir, affix1, "NA12878", label1));
        Assert.Equal("?", Value(dir, affix2, "NA12878", label2));
        // The other sample's value in the same file must stay a real number, so "?" is written
        // only for the bad cells.
        Assert.NotEqual("?", Value(dir, affix1, "NA12891", label1));
    }
}

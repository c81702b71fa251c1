using System.IO;

namespace Talrano.Genotype
{
    /// <summary>
    /// Writes the fmt headers that describe the data files, and the data files of a group.
    /// </summary>
    static class Data
    {
        /// <summary>
        /// Writes each data file's fmt header, "&lt;filepath&gt;_&lt;affix&gt;.fmt", in "#key&lt;TAB&gt;value"
        /// lines: the data file, its types, the sample columns and a line per enabled sample in
        /// the order of the data file's rows, and the label of each value column in the data
        /// file's order.
        /// </summary>
        internal static void Fmt(MappedDataTable samples, MappedDataTable rows, IRequest request, IFmtSource[] fmts)
        {
            // The sample columns and a line per enabled sample are the same in every header.
            Column[] columns = request.GetSampleColumns();
            int sampleCount = 0;
            int rowCount = 0;
            StringWriter sampleLines = new StringWriter();
            sampleLines.Write("#samplecolumns");
            foreach (Column column in columns) sampleLines.Write("\t" + column.Name);
            sampleLines.WriteLine();
            for (int i = 0; i < samples.len_sample; i++)
            {
                if (!samples.SampleEnabled(i)) continue;
                sampleCount++;
                sampleLines.Write("#sample");
                foreach (Column column in columns) sampleLines.Write("\t" + (column.Value(i) ?? "?"));
                sampleLines.WriteLine();
            }
            for (int k = 0; k < rows.len_row; k++)
            {
                if (rows.RowEnabled(k)) rowCount++;
            }

            foreach (IFmtSource fmt in fmts)
            {
                string path = request.filepath + "_" + fmt.FileAffix + ".fmt";
                using (StreamWriter writer = new StreamWriter(path))
                {
                    writer.WriteLine("#datafile\t" + request.filepath + "_" + fmt.FileAffix + ".txt");
                    writer.WriteLine("#datatype\t" + fmt.DataType);
                    writer.WriteLine("#sstype\t" + fmt.sstype);
                    writer.WriteLine("#normtech\t" + fmt.NormTech);
                    if (fmt.Notes != null)
                    {
                        foreach (string note in fmt.Notes) writer.WriteLine("#note\t" + note);
                    }
                    writer.WriteLine("#rows\t" + sampleCount);
                    writer.WriteLine("#columns\t" + rowCount * fmt.NumberOfDataColumns);
                    writer.Write(sampleLines.ToString());

                    // A file of one column labels a value by its SNP; of several, by SNP and column.
                    string[] valueColumns = fmt.GetColumns();
                    writer.Write("#labels");
                    for (int k = 0; k < rows.len_row; k++)
                    {
                        if (!rows.RowEnabled(k)) continue;
                        foreach (string valueColumn in valueColumns)
                        {
                            writer.Write("\t" + rows.RowName(k));
                            if (valueColumns.Length > 1) writer.Write("." + valueColumn);
                        }
                    }
                    writer.WriteLine();
                }
                request.FileReg.Register(FileType.Fmt, path, fmt.FileAffix + " Format", fmt.Normalize);
            }
        }

        /// <summary>
        /// Writes a group's data files over the samples and SNPs that the table has enabled.
        /// </summary>
        internal static void DataFile(MappedDataTable table, Request request, FileGroup group)
        {
            for (int i = 0; i < table.len_sample; i++)
            {
                request.used_sample[i] = table.SampleEnabled(i);
                request.ref_sample[i] = table.SampleID(i);
            }
            for (int k = 0; k < table.len_row; k++)
            {
                request.used_snp[k] = table.RowEnabled(k);
            }
            group.GenerateDataFiles(request, group.Files);
        }
    }
}

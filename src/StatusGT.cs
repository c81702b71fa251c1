using Illumina.GenomeStudio.Reports;

namespace Talrano.Genotype
{
    /// <summary>
    /// Splits the progress bar among annotation and the file groups by their estimated work.
    /// </summary>
    class StatusGT : StatusBase
    {
        IReportInformation report;

        internal StatusGT(IReportInformation report, FileGroup[] groups, bool fullAnnotation)
            : base()
        {
            this.report = report;
            double[] weights = new double[groups.Length];
            double totalweight = 0;

            // compute total_weight, and weight_of_each_group
            for (int i = 0; i < groups.Length; i++)
            {
                int weight = 0;
                // 1 for constants + length for col names
                for (int j = 0; j < groups[i].Length; j++)
                {
                    // Example: a file with two columns adds 1 + 2 = 3 to its group's weight.
                    weight = weight + 1 + groups[i][j].Length;
                }
                weights[i] = groups[i].Weight * weight;
                totalweight += weights[i];
            }

            // add the weight of the annotation data
            double annotweight = fullAnnotation ? 1.75 : 0;
            totalweight += annotweight;
            // docking to ensure that last stage has end, otherwise it never fully completes and shows
            totalweight *= 1.01;
            // weighting each set
            for (int i = 0; i < groups.Length; i++)
            {
                weights[i] = weights[i] / totalweight;
            }
            // scaling the annotationdata weight
            annotweight = annotweight / totalweight;

            SetAnnotWeight(annotweight);
            SetGroupWeights(weights);
        }

        internal override void UpdateText(string txt)
        {
            report.UpdateProgressMessage(txt);
        }

        internal override void UpdatePercent(int percent)
        {
            report.UpdateProgressPercent(percent);
        }
    }
}

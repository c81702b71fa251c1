namespace Talrano.Genotype
{
    /// <summary>
    /// Reports a whole run's progress, 0 to 100: the annotation first, then each file group, each
    /// taking its weight's share of the bar.
    /// </summary>
    abstract class StatusBase
    {
        double annotWeight;
        double[] groupWeights;
        int group = -1;
        // the shares of the groups already finished
        double finished;

        internal void SetAnnotWeight(double weight)
        {
            annotWeight = weight;
        }

        internal void SetGroupWeights(double[] weights)
        {
            groupWeights = weights;
        }

        internal void PercentAnnotation(double fraction)
        {
            UpdatePercent((int)(100 * annotWeight * fraction));
        }

        internal void StartingNextGroup()
        {
            if (group >= 0)
                finished += groupWeights[group];
            group++;
        }

        internal void PercentGroup(double fraction)
        {
            UpdatePercent((int)(100 * (annotWeight + finished + groupWeights[group] * fraction)));
        }

        internal abstract void UpdateText(string txt);

        internal abstract void UpdatePercent(int percent);
    }
}

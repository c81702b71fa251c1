namespace Talrano.Genotype
{
    /// <summary>
    /// The kind of measurement a data file holds; None marks a file with no measured data.
    /// </summary>
    enum SSType
    {
        None,
        Genotype,
        AlleleSpecific,
        AlleleRatio,
        Log2Ratio,
        TotalIntensity
    }

    /// <summary>
    /// How a data file's values were transformed before they were written.
    /// </summary>
    enum NormalizationTechnique
    {
        None,
        FloorAboveZero
    }

    static class Constants
    {
        // the floor that FullData clamps to before log2 and that File.Notes reports
        internal const float minCap = .00000001f;
    }
}

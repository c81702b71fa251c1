namespace Talrano.Genotype
{
    /// <summary>
    /// A data file as the writers ask for it: its affix, columns and value type.
    /// </summary>
    interface IFileRequest
    {
        string FileAffix { get; }
        string[] GetColumns();
        bool Normalize { get; }
        NormalizationTechnique NormTech { get; }
        string sstype { get; }
        string DataType { get; }
        int NumberOfDataColumns { get; }
        string[] Notes { get; }
    }

    /// <summary>
    /// A data file that gets an fmt header.
    /// </summary>
    interface IFmtSource : IFileRequest
    {
    }

    /// <summary>
    /// What the writers of an export may ask of it.
    /// </summary>
    interface IRequest
    {
        Column[] GetSampleColumns();
        string filepath { get; }
        FileRegistry FileReg { get; }
        void UpdateProgress(double percent);
        string ChipName { get; }
        IFmtSource[] GetFmts();
    }
}

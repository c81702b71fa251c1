using System;

namespace Talrano.Genotype
{
    /// <summary>
    /// The path a group's values are read by: the Full Data Table, the report's elements, or the
    /// SNPs' chromosomes.
    /// </summary>
    enum AccessType
    {
        FullData,
        Delegate,
        ChromosomeVariation
    }

    /// <summary>
    /// Files written together, in one pass, by one of File.AccessMethod's methods.
    /// </summary>
    class FileGroup
    {
        readonly Action<Request, File[]> method;
        readonly File[] files;
        readonly AccessType access;

        internal FileGroup(Action<Request, File[]> method, params File[] files)
        {
            this.method = method;
            this.files = files;
            if (method == new Action<Request, File[]>(File.AccessMethod.FullData))
                access = AccessType.FullData;
            else if (method == new Action<Request, File[]>(File.AccessMethod.FieldDelegate))
                access = AccessType.Delegate;
            else
                access = AccessType.ChromosomeVariation;
        }

        internal File[] Files { get { return files; } }
        internal int Length { get { return files.Length; } }
        internal File this[int index] { get { return files[index]; } }
        internal AccessType AccessType { get { return access; } }

        /// <summary>
        /// The relative cost of one value on this group's path: a Full Data Table cell is the
        /// unit; a report element, built for each SNP and sample and read by reflection, costs
        /// twice that.
        /// </summary>
        internal double Weight
        {
            get { return access == AccessType.Delegate ? 2 : 1; }
        }

        internal void GenerateDataFiles(Request request, File[] files)
        {
            method(request, files);
        }
    }
}

using System;

namespace Talrano.Genotype
{
    /// <summary>
    /// A Sample Table column that the fmt headers give for each sample.
    /// </summary>
    class Column
    {
        readonly MappedDataTable source;
        internal readonly string Name;

        internal Column(MappedDataTable source, string name)
        {
            this.source = source;
            this.Name = name;
        }

        internal virtual object Value(int sample)
        {
            return source.Samples.Value(Name, sample);
        }
    }

    class SampleIDColumn : Column
    {
        internal SampleIDColumn(BSTableDataSource source)
            : base(source, source.SampleIDColumnName)
        {
        }
    }

    /// <summary>
    /// A column given for every sample: the default where the Sample Table has no such column.
    /// </summary>
    class MustExistColumn : Column
    {
        readonly object defaultValue;
        readonly bool exists;

        internal MustExistColumn(MappedDataTable source, string name, object defaultValue)
            : base(source, name)
        {
            this.defaultValue = defaultValue;
            this.exists = Array.IndexOf(source.Samples.ColumnNames, name) > -1;
        }

        internal override object Value(int sample)
        {
            return exists ? base.Value(sample) : defaultValue;
        }
    }
}

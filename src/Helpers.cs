using System.ComponentModel;
using System.IO;

namespace Talrano.Genotype
{
    static class Helpers
    {
        /// <summary>
        /// The host's file name without its extension, folder kept: the base of every output name.
        /// </summary>
        internal static string CleanFilepath(string filename)
        {
            return Path.ChangeExtension(filename, null);
        }
    }

    /// <summary>
    /// Limits SampleInformation and Annotation in the property grid to Full, Minimal and None;
    /// exclusive values mean free text cannot be typed in.
    /// </summary>
    public class FullMinNoneOptions : StringConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new string[] { "Full", "Minimal", "None" });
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
}

using System;
using System.Diagnostics;
using System.IO;

namespace Talrano.Genotype
{
    /// <summary>
    /// Starts Talrano on an export's project.
    /// </summary>
    static class RunTalranoHelper
    {
        internal static class TalranoVersion
        {
            /// <summary>
            /// The Talrano that the genotype export is made for; the setting names the environment
            /// variable that holds its path.
            /// </summary>
            internal class GT
            {
                internal string Setting { get { return "TALRANO"; } }
            }
        }

        /// <summary>
        /// Starts Talrano on filepath + ".ppj" and returns without waiting for it.
        /// </summary>
        internal static void RunTalrano(string filepath, TalranoVersion.GT version)
        {
            string project = Path.GetFullPath(filepath + ".ppj");
            string program = Environment.GetEnvironmentVariable(version.Setting);
            if (string.IsNullOrEmpty(program) || !System.IO.File.Exists(program))
            {
                throw new Exception("Talrano could not be found: set " + version.Setting + " to its path." +
                    Environment.NewLine + "The export is done; open its project file in Talrano by hand:" +
                    Environment.NewLine + project);
            }
            ProcessStartInfo start = new ProcessStartInfo(program, "\"" + project + "\"");
            start.UseShellExecute = false;
            Process.Start(start);
        }
    }
}

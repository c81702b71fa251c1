// Stand-in for the Talrano analysis program: it reads a project (.ppj), opens each file that the
// project names (the #annot and #chrvar files and the numbered fmt headers) and prints a line per
// file with its count of lines, or an error for a file that is missing.
using System;
using System.IO;
using System.Text.RegularExpressions;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Talrano.exe <project.ppj>");
            return 2;
        }
        Console.WriteLine("Talrano stand-in: loading " + args[0]);
        int missing = 0;
        foreach (string line in File.ReadAllLines(args[0]))
        {
            Match named = Regex.Match(line, @"^(#annot|#chrvar)\t.*\t(.+)$|^\d+ \{(.+)\}$");
            if (!named.Success)
                continue;
            string path = named.Groups[2].Success ? named.Groups[2].Value : named.Groups[3].Value;
            if (File.Exists(path))
            {
                Console.WriteLine("  " + path + ": " + File.ReadAllLines(path).Length + " lines");
            }
            else
            {
                Console.Error.WriteLine("  " + path + ": missing");
                missing++;
            }
        }
        return missing == 0 ? 0 : 1;
    }
}

// Stand-in for the GenomeStudio host program: loads a report plug-in, offers its properties as the
// host's property grid does, and runs it on a project folder.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Illumina.GenomeStudio.Reports;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: GenomeStudio.exe <plug-in dll> <project folder> <output file> [Property=Value ...]");
            return 2;
        }
        Type type = Assembly.LoadFrom(args[0]).GetTypes().First(t => typeof(ReportPlugin).IsAssignableFrom(t) && !t.IsAbstract);
        ReportPlugin plugin = (ReportPlugin)Activator.CreateInstance(type);
        object grid = plugin.ReportProperties;
        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(grid, new Attribute[] { BrowsableAttribute.Yes });
        Console.WriteLine(plugin.Name);
        foreach (PropertyDescriptor property in properties)
        {
            TypeConverter converter = property.Converter;
            string line = "  " + property.Category + " / " + property.Name + " = " + converter.ConvertToInvariantString(property.GetValue(grid));
            if (converter.GetStandardValuesSupported())
                line += (converter.GetStandardValuesExclusive() ? "  one of: " : "  for example: ") +
                    string.Join(" | ", converter.GetStandardValues().Cast<object>().Select(converter.ConvertToInvariantString));
            Console.WriteLine(line);
        }
        try
        {
            foreach (string setting in args.Skip(3))
            {
                int eq = setting.IndexOf('=');
                PropertyDescriptor property = eq < 0 ? null : properties.Find(setting.Substring(0, eq), false);
                if (property == null || property.IsReadOnly)
                    throw new ArgumentException("No property to set: " + setting);
                TypeConverter converter = property.Converter;
                object value = converter.ConvertFromInvariantString(setting.Substring(eq + 1));
                if (converter.GetStandardValuesSupported() && converter.GetStandardValuesExclusive() &&
                    !converter.GetStandardValues().Cast<object>().Contains(value))
                    throw new ArgumentException("Not a value of " + property.Name + ": " + setting.Substring(eq + 1));
                property.SetValue(grid, value);
            }
            plugin.GenerateReport(new ProjectReport(args[1], args[2], Console.Out));
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}

/*
 * Command-line entry point of the migrator. It parses the arguments, then checks for the migrate
 * command, an existing source database file and a data folder, and prints the parameters. It
 * returns 0 on success, or 1 after writing the reason to standard error.
 */
using System;
using System.IO;
using System.Linq;
using ManicTime.Client.Win.Migrator.CommandLineParsing;

namespace ManicTime.Client.Win.Migrator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var result = CommandLineParser.Parse(args, CommandLineParameters.All);
            // A null result means the parser refused the arguments; the usage line lists each
            // parameter, adding <value> after those that take one.
            if (result == null)
            {
                Console.Error.WriteLine("usage: migrate " + string.Join(" ", CommandLineParameters.All.Select(p => p.HasValue ? p.Name + " <value>" : p.Name)));
                return 1;
            }

            if (!string.Equals(result.Command, "migrate", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("unknown command: " + result.Command);
                return 1;
            }

            // The source file must be both present among the parameters and an existing file on
            // disk.
            if (!result.Parameters.TryGetValue(CommandLineParameters.SourceDatabaseFile.Name, out var sourceFile) || !File.Exists(sourceFile))
            {
                Console.Error.WriteLine(CommandLineParameters.SourceDatabaseFile.Name + " must name an existing file");
                return 1;
            }

            if (!result.Parameters.ContainsKey(CommandLineParameters.DataDir.Name))
            {
                Console.Error.WriteLine(CommandLineParameters.DataDir.Name + " is required");
                return 1;
            }

            // The command and each parsed parameter are echoed, one per line.
            Console.WriteLine("migrate");
            foreach (var parameter in result.Parameters)
                Console.WriteLine($"  {parameter.Key} {parameter.Value}");
            return 0;
        }
    }
}

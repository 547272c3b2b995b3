/*
 * Splits an argument array into a leading command word and a dictionary of recognised switches,
 * matching names case-insensitively and skipping any argument that matches no switch.
 */
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParser
    {
        public static CommandLineParserResult Parse(string[] args, params CommandLineParameter[] commandLineParameters)
        {
            // With no arguments there is no command, so null is returned instead of a result.
            if (args.Length < 1)
            {
                return null;
            }

            var command = args[0];
            var result = new Dictionary<string, string>();

            for (var i = 1; i < args.Length; i++)
            {
                var parameter = commandLineParameters.FirstOrDefault(p =>
                    p.Name.Equals(args[i], System.StringComparison.OrdinalIgnoreCase));

                if (parameter != null)
                {
                    string value = null;
                    if (parameter.HasValue)
                    {
                        // The next argument is taken as the value even if it looks like a switch,
                        // so "-data-dir -profiler" stores "-profiler" as the data directory.
                        i++;
                        if (args.Length > i)
                        {
                            value = args[i];
                        }
                    }
                    else
                    {
                        // A flag switch is stored with an empty string, so its presence shows up
                        // as a key in the dictionary.
                        value = string.Empty;
                    }

                    // A value switch at the very end has no value and is dropped.
                    if (value == null)
                    {
                        continue;
                    }

                    // When a switch repeats, the first occurrence wins.
                    if (result.ContainsKey(parameter.Name))
                    {
                        continue;
                    }

                    result.Add(parameter.Name, value);
                }
            }

            return new CommandLineParserResult(command, result);
        }
    }
}

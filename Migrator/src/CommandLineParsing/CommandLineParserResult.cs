/*
 * Holds the parser's output: the first argument as the command and the matched switch values keyed
 * by the switch's declared name.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParserResult
    {
        public string Command { get; }
        public IReadOnlyDictionary<string, string> Parameters { get; }

        public CommandLineParserResult(string command, IReadOnlyDictionary<string, string> parameters)
        {
            Command = command;
            Parameters = parameters;
        }
    }
}

/*
 * Checks the migrator's command line. Main returns 0 only for "migrate" with an existing source
 * file and a data dir, and 1 for a missing part, a missing file, another command or no arguments.
 * The parser's rules are checked on one crafted argument list.
 */
using System.IO;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using Xunit;

public class MigratorTests
{
    [Fact]
    public void MigrateStartsOnlyWithAnExistingSourceAndADataDir()
    {
        // GetTempFileName creates an empty file, so the source exists.
        var source = Path.GetTempFileName();
        Assert.Equal(0, Program.Main(new[] { "migrate", "-source-database-file", source, "-data-dir", "d", "-profiler", "-password", "x" }));
        Assert.Equal(1, Program.Main(new[] { "migrate", "-data-dir", "d" }));
        Assert.Equal(1, Program.Main(new[] { "migrate", "-source-database-file", source + ".missing", "-data-dir", "d" }));
        Assert.Equal(1, Program.Main(new[] { "export", "-source-database-file", source, "-data-dir", "d" }));
        Assert.Equal(1, Program.Main(new string[0]));
    }

    [Fact]
    public void ParserRules()
    {
        var result = CommandLineParser.Parse(
            new[] { "migrate", "-DATA-DIR", "first", "stray", "-profiler", "-data-dir", "second", "-password" },
            CommandLineParameters.All);

        Assert.Equal("migrate", result.Command);
        // Names are matched regardless of case and stored lowercase. The first value of a repeated
        // name is kept, and the stray word is dropped.
        Assert.Equal("first", result.Parameters["-data-dir"]);
        // A name followed by another name gets an empty value, while a name at the very end gets
        // no entry at all.
        Assert.Equal("", result.Parameters["-profiler"]);
        Assert.False(result.Parameters.ContainsKey("-password"));
        Assert.Equal(2, result.Parameters.Count);
    }
}

/*
 * Tests the Bluebeam Revu document retriever. A binary session log is written for one process id
 * under a temporary local-app-data folder, then the retriever is asked with window titles and
 * process ids. A title resolves only when its file name, matched regardless of case and without an
 * unsaved-marker asterisk, is in the log of that same process and the title is a Revu one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

public class BluebeamRevuTests
{
    private static IDocumentRetreiver Register()
    {
        var registry = new ServiceRegistry();
        new Plugins.BluebeamRevu.PluginRegistrator(registry);
        // Single also asserts that the plugin registers exactly one retriever.
        return registry.Resolve<IDocumentRetreiver>().Single();
    }

    /// <summary>Writes a session log in the layout EntryReader reads, where the retriever looks for it.</summary>
    public static void WriteSessionLog(string localAppData, int processId, params (string Name, string Folder)[] entries)
    {
        // The backslash is written literally. Where the separator is "/", it stays inside a single
        // folder name, and the log is found only if the retriever builds the same string.
        var folder = Path.Combine(localAppData, $"Bluebeam Software\\Revu.{processId}");
        Directory.CreateDirectory(folder);
        // BinaryWriter with UTF-8 writes each string as a 7-bit encoded length followed by its
        // UTF-8 bytes.
        using var writer = new BinaryWriter(File.Create(Path.Combine(folder, "SESSION_LOG_FILE")), Encoding.UTF8);
        // The header is a uint and a long with the values shown, then the entry count as a uint.
        writer.Write(1u);
        writer.Write(0L);
        writer.Write((uint)entries.Length);
        foreach (var (name, path) in entries)
        {
            // Each entry is a long, a byte, the name, the folder, the UTC ticks, an int and two
            // strings, in that order.
            writer.Write(0L);
            writer.Write((byte)0);
            writer.Write(name);
            writer.Write(path);
            writer.Write(DateTime.UtcNow.Ticks);
            writer.Write(1);
            writer.Write("author");
            writer.Write(" description ");
        }
    }

    [Fact]
    public void TitleIsLookedUpInTheSessionLogOfItsProcess()
    {
        var localAppData = Directory.CreateTempSubdirectory().FullName;
        // On Unix, .NET resolves the local application data folder from XDG_DATA_HOME, so this
        // redirects the retriever to the temporary folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
        WriteSessionLog(localAppData, 41, ("plan.pdf", "/projects/a"), ("detail.pdf", "/projects/b"));
        var retriever = Register();
        DocumentInfo Ask(string title, int processId) => retriever.GetDocument(new ApplicationInfo { WindowTitle = title, ProcessId = processId });

        Assert.Equal(Path.Combine("/projects/a", "plan.pdf"), Ask("plan.pdf - Bluebeam Revu x64", 41).Path);
        // The file name can come after " - " as well as before it. The log's spelling "detail.pdf"
        // wins over the title's "Detail.pdf*".
        var unsaved = Ask("Bluebeam Revu x64 - Detail.pdf*", 41);
        Assert.Equal(("detail.pdf", Path.Combine("/projects/b", "detail.pdf"), "Bluebeam PDF"), (unsaved.Activity, unsaved.Path, unsaved.Type));
        Assert.Null(Ask("other.pdf - Bluebeam Revu x64", 41));
        // Process 42 has no log, so the same title gives nothing.
        Assert.Null(Ask("plan.pdf - Bluebeam Revu x64", 42));
        Assert.Null(Ask("plan.pdf - Acrobat", 41));
    }
}

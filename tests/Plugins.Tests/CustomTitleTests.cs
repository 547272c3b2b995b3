/*
 * Tests the custom-title plugin. The retriever reads process=pattern rules from its settings file,
 * and the first rule for the process (matched regardless of case) whose pattern matches the window
 * title gives the title: the first capture group if there is one, else the whole match. It reloads
 * the file when the file's write time changes. With jump-list lookup enabled, it also names the
 * newest recent file whose file name equals that title.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using OpenMcdf;
using Plugins.CustomTitle;
using Xunit;

public class CustomTitleTests
{
    /// <summary>
    /// xUnit creates the class per test, so each test gets its own temporary folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    private string Title(IDocumentRetreiver retriever, string process, string title)
        => retriever.GetDocument(new ApplicationInfo { ProcessName = process, WindowTitle = title, ProcessId = 7 })?.Title;

    [Fact]
    public void RegistrationRegistersTheRetrieverThenStopsAtTheHiddenStringTable()
    {
        var registry = new ServiceRegistry();

        // Registration throws partway, but the retriever is already in the registry by then, and
        // its settings file has not been created.
        Assert.ThrowsAny<Exception>(() => new PluginRegistrator(new GlobalAppSettings(_folder), registry, new PluginContext(_folder, _folder)));
        var retriever = (CustomTitleRetreiver)registry.Resolve<IDocumentRetreiver>().Single();
        Assert.False(File.Exists(retriever.SettingsFilePath));
        Assert.Null(Title(retriever, "notepad", "plan.txt - Notepad"));
    }

    [Fact]
    public void FirstMatchingRuleOfTheSettingsFileGivesTheTitle()
    {
        var retriever = new CustomTitleRetreiver(new StorageService(_folder), new StorageService(_folder), new JumpListRecentFileRetriever());
        // The comment line and the blank line are skipped, and "NOTEPAD" still applies to
        // "notepad". Of the two putty rules, the first that matches wins.
        File.WriteAllText(retriever.SettingsFilePath, "# rules\n\nNOTEPAD=^(.+) - Notepad$\nputty=session \\w+\nputty=.*\n");

        Assert.Equal("plan.txt", Title(retriever, "notepad", "plan.txt - Notepad"));
        // This pattern has no group, so the whole match "session db01" is the title.
        Assert.Equal("session db01", Title(retriever, "PuTTY", "root: session db01"));
        // When the process's rule does not match, the result is null.
        Assert.Null(Title(retriever, "notepad", "Untitled"));
        Assert.Null(Title(retriever, "calc", "plan.txt - Notepad"));

        File.WriteAllText(retriever.SettingsFilePath, "calc=Calc\\w*");
        // Moving the write time ahead makes it differ from the one seen before, so the retriever
        // reloads, and the old notepad rule is gone.
        File.SetLastWriteTimeUtc(retriever.SettingsFilePath, DateTime.UtcNow.AddMinutes(1));
        Assert.Equal("Calculator", Title(retriever, "calc", "Calculator"));
        Assert.Null(Title(retriever, "notepad", "plan.txt - Notepad"));
    }

    [Fact]
    public void EnabledJumpListLookupGivesTheNewestMatchingRecentFileUntilItIsThreeSecondsOld()
    {
        const string id = "5d696d521de238c3.automaticDestinations-ms";
        // On Unix, .NET resolves the application data folder from XDG_CONFIG_HOME. The backslashed
        // path then stays a single folder name under it.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
        var folder = Directory.CreateDirectory($@"{_folder}\Microsoft\Windows\Recent\AutomaticDestinations").FullName;
        // The jump list is an OpenMcdf compound file named after the id, holding a "DestList"
        // stream.
        using (var root = RootStorage.Create(Path.Combine(folder, id)))
        using (var writer = new BinaryWriter(root.CreateStream("DestList")))
        {
            var entries = new[] { ("/old/" + id, 1), ("/new/" + id, 3), ("/other/plan.txt", 5) };
            // The header is an int with the value shown, the entry count, and 24 zero bytes.
            writer.Write(4);
            writer.Write(entries.Length);
            writer.Write(new byte[24]);
            foreach (var (path, days) in entries)
            {
                // Each entry is 100 zero bytes, the FILETIME of its day in January 2026, 20 zero
                // bytes, the path length in UTF-16 characters, the UTF-16 path and an int 0.
                writer.Write(new byte[100]);
                writer.Write(new DateTime(2026, 1, days).ToFileTimeUtc());
                writer.Write(new byte[20]);
                writer.Write((ushort)path.Length);
                writer.Write(Encoding.Unicode.GetBytes(path));
                writer.Write(0);
            }
        }

        var jumpList = new JumpListRecentFileRetriever();
        jumpList.SetIsEnabled(true);
        var retriever = new CustomTitleRetreiver(new StorageService(_folder), new StorageService(_folder), jumpList);
        File.WriteAllText(retriever.SettingsFilePath, "app=.*");

        // The rule "app=.*" makes the whole title, the id, the title. Two entries have that file
        // name, and the newer one (3 January) beats the one from 1 January.
        var document = retriever.GetDocument(new ApplicationInfo { ProcessName = "app", WindowTitle = id, ProcessId = 1 });
        Assert.Equal((id, "/new/" + id), (document.FileName, document.FilePath));
        Assert.Null(jumpList.GetRecentFile(2, "plan.txt").id);
        // After the three seconds named in the test, the same file name gives no id.
        Thread.Sleep(3500);
        Assert.Null(jumpList.GetRecentFile(3, id).id);
    }
}

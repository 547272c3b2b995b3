/*
 * Registers each plugin into its own registry and gives it application infos. All three ignore a
 * Notepad process, and for its own process each shows its own outcome without COM: null, a
 * document with no file name, or an exception.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

/// <summary>Acrobat, AutoCAD and Visio are read through COM, which this machine lacks: these are their own rules and catches.</summary>
public class ComRetrieverTests
{
    private static IDocumentRetreiver Register(Action<IServiceRegistry> registrator)
    {
        var registry = new ServiceRegistry();
        registrator(registry);
        // Single also asserts that each registrator adds exactly one retriever.
        return registry.Resolve<IDocumentRetreiver>().Single();
    }

    [Fact]
    public void EachAnswersOnlyForItsOwnApplicationAndEndsInItsCatchHere()
    {
        var acrobat = Register(r => new Plugins.Acrobat.PluginRegistrator(r));
        var autoCad = Register(r => new Plugins.AutoCAD.PluginRegistrator(r));
        var visio = Register(r => new Plugins.Visio.PluginRegistrator(r));
        var notepad = new ApplicationInfo { ProcessExeName = "notepad.exe", ProcessName = "notepad", WindowTitle = "a.txt" };

        Assert.All(new[] { acrobat, autoCad, visio }, retriever => Assert.Null(retriever.GetDocument(notepad)));
        // Acrobat still answers null even with a file name given.
        Assert.Null(acrobat.GetDocument(new ApplicationInfo { ProcessName = "ACROBAT", FileName = "a" }));
        // AutoCAD is recognized from a full exe path and still returns a document, just without a
        // file name.
        var drawing = autoCad.GetDocument(new ApplicationInfo { ProcessExeName = @"C:\Program Files\AutoCAD\ACAD.EXE" });
        Assert.NotNull(drawing);
        Assert.Null(drawing.FileName);
        // Visio lets the DllNotFoundException out instead of answering null.
        Assert.Throws<DllNotFoundException>(() => visio.GetDocument(new ApplicationInfo { ProcessName = "visio" }));
    }
}

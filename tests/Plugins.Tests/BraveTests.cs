/*
 * Tests the Brave plugin. Each window is an element tree registered under its own handle, with the
 * address bar at the bottom of a fixed chain of containers. The document retriever reads the URL
 * only for Brave and only from an edit control, and the status provider answers only for Brave.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using UIAComWrapper;
using Xunit;

public class BraveTests
{
    private readonly ServiceRegistry _registry = new ServiceRegistry();

    /// <summary>
    /// xUnit creates the class once per test, so each test gets a fresh registry with the plugin
    /// registered.
    /// </summary>
    public BraveTests() => new Plugins.Brave.PluginRegistrator(_registry);

    private static IntPtr Window(int handle, ControlType last, string address)
    {
        var bar = new AutomationElement(last, "Address and search bar") { Value = address };
        // Aggregate wraps from the inside out, bar inside Group inside five Panes, so the
        // registered root is the outermost Pane and the bar sits six levels below it.
        AutomationElement.Register(new IntPtr(handle), new[] { ControlType.Group, ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.Pane }
            .Aggregate(bar, (child, type) => new AutomationElement(type, "Page - Brave", child)));
        return new IntPtr(handle);
    }

    [Fact]
    public void UrlIsReadFromTheAddressBarOfABraveWindow()
    {
        var retriever = _registry.Resolve<IDocumentRetreiver>().Single();
        DocumentInfo Ask(string exe, IntPtr window) => retriever.GetDocument(new ApplicationInfo { ProcessExeName = exe, WindowHandle = window });

        // The exe name is matched regardless of case ("Brave.EXE" here, "brave.exe" later). The
        // domain is the URL's host.
        var document = Ask("Brave.EXE", Window(101, ControlType.Edit, "https://example.org/a?b=1"));
        Assert.Equal(("example.org", "https://example.org/a?b=1", "Brave"), (document.DomainName, document.Uri, document.Title));
        Assert.Null(Ask("chrome.exe", Window(102, ControlType.Edit, "https://example.org/")));
        // The same address in a Button element gives no document, so the bar has to be an edit
        // control.
        Assert.Null(Ask("brave.exe", Window(103, ControlType.Button, "https://example.org/")));
    }

    [Fact]
    public void StatusIsGivenForBraveOnly()
    {
        var provider = _registry.Resolve<IApplicationStatusProvider>().Single();

        // For a process other than Brave the provider returns null.
        Assert.Null(provider.GetApplicationStatus(new ActiveProcess { ProcessExeName = "chrome.exe" }, Window(104, ControlType.Edit, "")));
        // The window text comes from user32, which this machine lacks: the provider's own catch answers Idle.
        Assert.Equal(ApplicationStatus.Idle, provider.GetApplicationStatus(new ActiveProcess { ProcessExeName = "brave.exe" }, Window(105, ControlType.Edit, "")));
    }
}

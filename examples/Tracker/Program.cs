// A console host for the tracker plug-ins: it loads each plug-in's registrator as the host would,
// then asks every registered document retriever about the application given as arguments:
// exe name, process name, window title, process id, window handle, and the address that the
// stand-in browser window shows. The plug-ins' settings, data and temporary folders are settings/,
// data/ and temp/ under the current folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using UIAComWrapper;

var registry = new ServiceRegistry();
var services = new object[] { registry, new GlobalAppSettings(Path.GetFullPath("data")), new PluginContext(Path.GetFullPath("settings"), Path.GetFullPath("temp")) };
var registrators = Directory.GetFiles(AppContext.BaseDirectory, "Plugins.*.dll").OrderBy(f => f)
    .SelectMany(f => Assembly.LoadFrom(f).GetTypes()).Where(t => t.IsDefined(typeof(PluginAttribute)));
foreach (var type in registrators)
{
    try
    {
        var constructor = type.GetConstructors()[0];
        constructor.Invoke(constructor.GetParameters().Select(p => services.First(p.ParameterType.IsInstanceOfType)).ToArray());
    }
    catch (Exception e)
    {
        Console.WriteLine($"{type.Namespace}: registration failed: {(e.InnerException ?? e).Message}");
    }
}

var application = new ApplicationInfo
{
    ProcessExeName = args[0],
    ProcessName = args[1],
    WindowTitle = args[2],
    ProcessId = args.Length > 3 ? int.Parse(args[3]) : null,
    WindowHandle = args.Length > 4 ? new IntPtr(long.Parse(args[4])) : null,
};
if (args.Length > 5)
{
    // The browser window's automation tree: its address bar lies under four panes and a group.
    var addressBar = new AutomationElement(ControlType.Edit, "Address and search bar") { Value = args[5] };
    AutomationElement.Register(application.WindowHandle.Value, new[] { ControlType.Group, ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.Pane }
        .Aggregate(addressBar, (child, type) => new AutomationElement(type, args[2], child)));
}

foreach (var retriever in registry.Resolve<IDocumentRetreiver>())
    Console.WriteLine($"{retriever.GetType().Name}: {Ask(() => retriever.GetDocument(application) is { } document
        ? "document: " + string.Join(", ", typeof(DocumentInfo).GetProperties().Where(p => p.GetValue(document) != null).Select(p => $"{p.Name}={p.GetValue(document)}"))
        : "no document")}");

foreach (var provider in registry.Resolve<IApplicationStatusProvider>())
    Console.WriteLine($"{provider.GetType().Name}: {Ask(() => provider.GetApplicationStatus(new ActiveProcess { ProcessExeName = args[0] }, application.WindowHandle ?? IntPtr.Zero)?.ToString() ?? "no status")}");

static string Ask(Func<string> question)
{
    try
    {
        return question();
    }
    catch (Exception e)
    {
        return "failed: " + e.Message.Split('\n')[0];
    }
}

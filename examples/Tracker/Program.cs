// A console host for the tracker plug-ins: it loads each plug-in's registrator as the host would,
// then asks every registered document retriever about the application given as arguments:
// exe name, process name, window title, process id, window handle.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

var registry = new ServiceRegistry();
var services = new object[] { registry };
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
foreach (var retriever in registry.Resolve<IDocumentRetreiver>())
{
    string answer;
    try
    {
        var document = retriever.GetDocument(application);
        answer = document == null ? "no document" : "document: " + string.Join(", ", typeof(DocumentInfo).GetProperties()
            .Where(p => p.GetValue(document) != null).Select(p => $"{p.Name}={p.GetValue(document)}"));
    }
    catch (Exception e)
    {
        answer = "failed: " + e.Message;
    }

    Console.WriteLine($"{retriever.GetType().Name}: {answer}");
}

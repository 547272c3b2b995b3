// Stand-in for the host program's tracker types (the host is not part of this repository): only
// the members the plug-ins call, doing what the host would with the facts it is given.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Finkit.ManicTime.Shared.Plugins;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption { NotCache, CacheIndefinitely, CachePerDocument, RefreshOnNoTitle, ByWindowHandle, MinuteCache }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public int CallOrder { get; set; }
        public DocumentCacheOption DocumentCacheOption { get; set; }
    }

    /// <summary>The active application as the host sees it.</summary>
    public class ApplicationInfo
    {
        public string ProcessExeName { get; set; }
        public string ProcessName { get; set; }
        public string WindowTitle { get; set; }
        public string FileName { get; set; }
        public int? ProcessId { get; set; }
        public IntPtr? WindowHandle { get; set; }
        public string Title => WindowTitle;
        public string GetProcess() => ProcessName;
        public string GetName() => ProcessExeName;
        public string GetFileName() => FileName;
    }

    public class DocumentInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FolderName { get; set; }
        public string PathRoot { get; set; }
        public string Path { get; set; }
        public string Project { get; set; }
        public string Activity { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string Uri { get; set; }
        public string DomainName { get; set; }
    }

    /// <summary>A document remembered for the application it was found in.</summary>
    public class DocumentCache
    {
        private readonly ApplicationInfo _application;
        private readonly DocumentCacheOption _option;
        private readonly DateTime _created = DateTime.UtcNow;

        public DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption option)
        {
            _application = application;
            DocumentInfo = document;
            _option = option;
        }

        public DocumentInfo DocumentInfo { get; }

        public bool HasActiveApplication => _application != null;

        public bool IsForTheSameApplicationAndUntimedDocument(ApplicationInfo application)
            => application != null && application.ProcessId == _application.ProcessId && application.WindowHandle == _application.WindowHandle
               && (_option != DocumentCacheOption.MinuteCache || DateTime.UtcNow - _created < TimeSpan.FromMinutes(1));
    }

    public enum ApplicationStatus { NormalProcessing, Idle }

    public enum ApplicationStatusCacheOption { DontCache }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessExeName { get; set; }
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application)
            => CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected virtual DocumentInfo GetDocumentInfo(ApplicationInfo application) => GetDocumentInfo();

        protected virtual DocumentInfo GetDocumentInfo() => null;

        protected static void HandleException(Exception exception) => PluginLog.Error(exception.Message, exception);
    }

    public interface IAutomationDocumentRetreiver
    {
        bool TestRules(IntPtr windowHandle);
        DocumentInfo GetDocumentFromProcess(IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.Win
{
    public static class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    using System.Dynamic;

    public static class ComHelper
    {
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void CLSIDFromProgID(string progId, out Guid clsid);

        [DllImport("oleaut32.dll", PreserveSig = false)]
        private static extern void GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object instance);

        /// <summary>The running instance registered under the ProgID.</summary>
        public static object GetActiveObject(string progId)
        {
            CLSIDFromProgID(progId, out var clsid);
            GetActiveObject(ref clsid, IntPtr.Zero, out var instance);
            return instance;
        }

        /// <summary>A new instance of the class registered under the ProgID.</summary>
        public static object CreateObject(this string progId) => Activator.CreateInstance(Type.GetTypeFromProgID(progId, true));
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsDynamicWrapper(object target) => new LateBound(target);

        public static dynamic AsDynamic(object target) => new LateBound(target);

        /// <summary>Reads members of a late-bound object by name through reflection.</summary>
        private class LateBound : DynamicObject
        {
            private readonly object _target;

            public LateBound(object target) => _target = target;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = _target.GetType().InvokeMember(binder.Name, System.Reflection.BindingFlags.GetProperty, null, _target, null);
                return true;
            }
        }
    }
}

/*
 * Supplies the current Brave tab URL as a document. After an exe-name check it delegates to
 * BraveAutomation, and any exception is printed and gives a null result.
 */
using Plugins.Common; 
using System; 
using ManicTime.Client.Tracker;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Brave
{
    [DocumentRetreiver(CallOrder = 3, DocumentCacheOption = DocumentCacheOption.ByWindowHandle)]
    public class BraveUrlRetreiver : IDocumentRetreiver
    {
        private BraveAutomation automation = new BraveAutomation();

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (PerformExpensiveCheck(application.ProcessExeName, application.ProcessId, application.WindowTitle))
                try { return automation.GetDocumentFromProcess(application.WindowHandle.Value); }
                catch (Exception e) { Debug.Print(e); }

            return null;
        }

        /// <summary>
        /// Only the exe name decides; the process id and window title are ignored.
        /// </summary>
        private static bool PerformExpensiveCheck(string processExeName, int? processId, string windowTitle)
            => ProcessNameMatcher.IsBrave(processExeName);
    }
}

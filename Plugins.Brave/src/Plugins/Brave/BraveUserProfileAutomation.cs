/*
 * Locates the profile button of a Brave window through a UI Automation path of four panes and a
 * button. The button must be enabled, named exactly as the given user (case-sensitive), and have
 * an empty legacy accessible description and value.
 */
using Plugins.Common; 
using System;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking; 
using UIAComWrapper;

namespace Plugins.Brave
{
    public class BraveUserProfileAutomation
    {
        /// <summary>
        /// Returns true when such a button exists; the status provider uses this to choose between
        /// active and idle.
        /// </summary>
        public bool TestRules(IntPtr windowHandle, string user)
            => CreatePath(user).TestPath(windowHandle);

        public string GetUserProfile(IntPtr windowHandle, string user) 
            => CreatePath(user).GetElementValue(windowHandle);

        /// <summary>
        /// The path is rebuilt on each call because the button predicate captures the user string.
        /// </summary>
        private AutomationPath CreatePath(string user)
            => new AutomationPath(new[] {
                new AutomationNodeRule(ControlType.Pane),
                new AutomationNodeRule(ControlType.Pane),
                new AutomationNodeRule(ControlType.Pane),
                new AutomationNodeRule(ControlType.Pane),
                new AutomationNodeRule(ControlType.Button, n =>
                    n.Current.IsEnabled && string.Equals(n.Current.Name, user) &&
                    string.Equals(AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(n, LegacyIAccessiblePattern.Pattern).Current.Description, "") &&
                    AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(n, LegacyIAccessiblePattern.Pattern).Current.Value == "")},
                informative: true);
    }
}

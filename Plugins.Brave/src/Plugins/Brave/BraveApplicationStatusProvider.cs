/*
 * Reports whether the focused Brave window counts as active or idle. GetApplicationStatus returns
 * null for any other process, then compares the window's UI Automation name with its Win32 window
 * text. When the name begins with that text, the first bracketed token after it is taken as a
 * profile name and looked up as a profile button through BraveUserProfileAutomation. Otherwise the
 * name only has to end with "brave". Any exception raised during the check is printed and reported
 * as Idle.
 */
using Plugins.Common;

using System;
using System.Text.RegularExpressions;

using Finkit.ManicTime.Shared;

using ManicTime.Client.Tracker;
using ManicTime.Client.Tracker.Win;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

using UIAComWrapper;

namespace Plugins.Brave
{
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.DontCache)]
	public class BraveApplicationStatusProvider : IApplicationStatusProvider
	{
		/// <summary>
		/// Returns false for a missing element or an empty name, so such windows report Idle.
		/// </summary>
		private bool CheckProcessMainWindow(IntPtr hwnd)
        {
			var window = AutomationElement.FromHandle(hwnd);
			if (window == null || string.IsNullOrEmpty(window.Current.Name))
				return false;

			try { return CheckProcessMainData(hwnd, window.Current.Name); }
			catch (Exception e) { Debug.Print(e); }

			return false;
		}

        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
			if (!ProcessNameMatcher.IsBrave(process.ProcessExeName))
				return null;

            return CheckProcessMainWindow(windowHandle) ? ApplicationStatus.NormalProcessing : ApplicationStatus.Idle;
        }

		private readonly BraveUserProfileAutomation automation = new BraveUserProfileAutomation();

		bool CheckProcessMainData(IntPtr hwnd, string data)
        {
            var title = GetMainTitle(hwnd);
            if (data.StartsWith(title, StringComparison.OrdinalIgnoreCase))
            {
                // Example: name "X [Work] y" with window text "X" leaves "[Work] y"; group 0 is
                // "[Work]", which is trimmed to "Work". If no bracketed token is found, the window
                // reports Idle.
                var match = Regex.Match(data.Substring(title.Length).Trim(), @"\[(.*?)\]");
                if (match.Success)
                    return CheckProcessArg(hwnd,
                        match.Groups[0].Value.Trim().TrimStart('[').TrimEnd(']'));

                return false;
            }

            return data.EndsWith("brave", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true (active) when no matching profile button exists, or when one exists but its
        /// value reads as null; a button with a value gives Idle.
        /// </summary>
        bool CheckProcessArg(IntPtr hwnd, string arg)
		{
			if (!automation.TestRules(hwnd, arg))
			    return true;
			
			return automation.GetUserProfile(hwnd, arg) == null;
		}

        private static string GetMainTitle(IntPtr hwnd)
        {
            // The extra slot holds the terminating null character.
            var sb = new System.Text.StringBuilder(NativeMethods.GetWindowTextLength(hwnd) + 1);
            if (NativeMethods.GetWindowText(hwnd, sb, sb.Capacity) == 0)
                return null;
            return sb.ToString();
        }
    }
}

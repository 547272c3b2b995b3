/*
 * Gives the active window a document title from the user's custom-title rules, one a line in the
 * settings file: `process name=regular expression`. The first rule whose process name is the
 * application's and whose expression matches its window title gives the expression's first group,
 * or the whole match where it has none. While the jump-list lookup is enabled, that title is also
 * looked up among the recent files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
	public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
	{
		private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
		private readonly RecentFileCache _recentFileCache = new RecentFileCache();
		private (string ProcessName, Regex Expression)[] _rules = new (string, Regex)[0];
		private DateTime? _rulesWrittenAt;

		public CustomTitleRetreiver(StorageService settingsStorageService, StorageService temporaryStorageService, JumpListRecentFileRetriever jumpListRecentFileRetriever)
		{
			SettingsFilePath = Path.Combine(settingsStorageService.Folder, "CustomTitle.txt");
			_jumpListRecentFileRetriever = jumpListRecentFileRetriever;
		}

		public string SettingsFilePath { get; }

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			var title = GetCustomTitle(application);
			if (title == null)
				return null;

			var document = new DocumentInfo { Title = title };
			if (!_jumpListRecentFileRetriever.IsEnabled)
				return document;

			var cached = _recentFileCache.GetOrClearFromCache(application);
			if (cached != null || _recentFileCache.CheckJumpListFileRetryExceeded(false))
				return cached ?? document;

			var recentFile = _jumpListRecentFileRetriever.GetRecentFile(application.ProcessId ?? 0, title);
			if (recentFile.id == null)
			{
				_recentFileCache.CheckJumpListFileRetryExceeded();
				return document;
			}

			document.FileName = recentFile.title;
			document.FilePath = recentFile.id;
			_recentFileCache.Cache(application, document);
			return document;
		}

		private string GetCustomTitle(ApplicationInfo application)
		{
			var match = ReadRules()
				.Where(rule => string.Equals(rule.ProcessName, application.ProcessName, StringComparison.OrdinalIgnoreCase))
				.Select(rule => rule.Expression.Match(application.WindowTitle ?? ""))
				.FirstOrDefault(m => m.Success);

			return match == null ? null : match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
		}

		/// <summary>The rules, read again whenever the settings file has changed; none while it is missing.</summary>
		private (string ProcessName, Regex Expression)[] ReadRules()
		{
			var writtenAt = File.Exists(SettingsFilePath) ? File.GetLastWriteTimeUtc(SettingsFilePath) : (DateTime?)null;
			if (writtenAt != _rulesWrittenAt)
			{
				_rules = writtenAt == null ? new (string, Regex)[0] : File.ReadAllLines(SettingsFilePath)
					.Where(line => line.Trim().Length > 0 && !line.StartsWith("#") && line.Contains('='))
					.Select(line => (line.Substring(0, line.IndexOf('=')).Trim(), new Regex(line.Substring(line.IndexOf('=') + 1))))
					.ToArray();
				_rulesWrittenAt = writtenAt;
			}

			return _rules;
		}

		public void Dispose()
		{
			_rules = new (string, Regex)[0];
			_rulesWrittenAt = null;
		}
	}

	internal static class App
	{
		public static IntPtr ApplicationToHandle(ApplicationInfo application) => application.WindowHandle ?? IntPtr.Zero;
	}
}

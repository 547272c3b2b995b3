/*
 * Finds the recent document for an id by parsing Windows jump-list files from the
 * Recent\AutomaticDestinations folder under the user's application data. Parsed files are kept in
 * a dictionary keyed by file name, with the access time they were read at. Each lookup first
 * refreshes that dictionary, reparsing only files accessed since they were read, and then purges
 * entries older than three seconds. SetIsEnabled runs the first load once, under a lock, when the
 * lookup is switched on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
	public partial class JumpListRecentFileRetriever
	{
		private readonly TimeSpan _appTimeout = TimeSpan.FromSeconds(3);
		private readonly TimeSpan _browserTimeout = TimeSpan.FromMinutes(3);
		private readonly string[] _browserExecutableName = { "chrome.exe", "firefox.exe" };
		/// <summary>
		/// Keyed by the jump-list file name, which is Path.GetFileName of its path. The stored
		/// timestamp is the file's UTC last access time when it was parsed; it decides both when
		/// the file is reparsed and when it is purged.
		/// </summary>
		private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _automaticDestinationsFilesWithTimestamps = new Dictionary<string, AutomaticDestinationWithTimestamp>();

		private readonly Finkit.ManicTime.Shared.LruCache<int, string> _fileNameCache = new Finkit.ManicTime.Shared.LruCache<int, string>(20, TimeSpan.FromMinutes(1));

		private readonly object _lock = new object();
		private bool _isInitialized;


		public bool IsEnabled { get; private set; }

		public void SetIsEnabled(bool enabled)
		{
			ProcessChangingIsEnabled(enabled);

			if (!enabled)
				return;

			RefreshContentsAndPurge();
		}

		private (string id, string title, DateTimeOffset? timestamp) GetRecentFileBySearch(string id)
		{
			GetRecentFileUsingAllAppropriateFiles();
			return GetRecentFileUsingPreRetrievedData(id, _automaticDestinationsFilesWithTimestamps.Values.ToArray());
		}

		/// <summary>
		/// Refreshes the given file along with the dictionary and searches that file alone first.
		/// It falls back to a full search only when the result's id is null, meaning none of the
		/// file's entries matched.
		/// </summary>
		private (string id, string title, DateTimeOffset? timestamp) FindCurrentFile(AutomaticDestinationWithTimestamp currentAddedFile, string id)
		{
			GetRecentFileUsingAllAppropriateFiles(currentAddedFile);
			var thisFile = GetRecentFileUsingPreRetrievedData(id, currentAddedFile);
			if (thisFile.id != null)
				return thisFile;

			return GetRecentFileBySearch(id);
		}

		private AutomaticDestinationWithTimestamp GetFileUsedInPreviousSearch(int searchId)
		{
			var fileName = _fileNameCache.Get(searchId);
			if (fileName == null)
				return null;

			return _automaticDestinationsFilesWithTimestamps.GetValueOrDefault(fileName);
		}

		/// <summary>
		/// An entry qualifies only if its path contains id, ignoring case, and the name of the
		/// jump-list file holding it equals id exactly. Among those, the newest LastModified wins,
		/// and entries whose projection throws are dropped. With no match, all three parts of the
		/// tuple are null.
		/// </summary>
		private (string id, string title, DateTimeOffset? timestamp) GetRecentFileUsingPreRetrievedData(string id, params AutomaticDestinationWithTimestamp[] files)
		{
			var matchingItem = files
				.SelectMany(file => file.AutomaticDestination.DestListEntries.Select(recentItem => new
				{
					RecentItem = recentItem,
					AppId = Path.GetFileName(file.AutomaticDestination.SourceFile),
				}))
				.Where(entry => entry.RecentItem.Path.Contains(id, StringComparison.OrdinalIgnoreCase))
				.Select(entry =>
				{
					try
					{
						return new
						{
							entry.RecentItem.Path,
							Title = Path.GetFileName(entry.RecentItem.Path),
							Timestamp = entry.RecentItem.LastModified,
							entry.AppId,
						};
					}
					catch (Exception)
					{
						return null;
					}
				})
				.Where(item => item != null)
				.OrderByDescending(item => item.Timestamp)
				.ToArray()
				.FirstOrDefault(item => string.Equals(item.AppId, id));

			return (matchingItem?.Path, matchingItem?.Title, matchingItem?.Timestamp);
		}

		private void GetRecentFileUsingAllAppropriateFiles(AutomaticDestinationWithTimestamp newDestination = null)
		{
			foreach (var newFile in GetFileInfo(newDestination?.AutomaticDestination.SourceFile))
			{
				var existingDestination = _automaticDestinationsFilesWithTimestamps.GetValueOrDefault(newFile.DisplayName);
				if (existingDestination == null || newFile.AccessTime > existingDestination.Timestamp)
				{
					var automaticDestination = new AutomaticDestination(newFile.FilePath);
					_automaticDestinationsFilesWithTimestamps[newFile.DisplayName] = new AutomaticDestinationWithTimestamp(automaticDestination, newFile.AccessTime);
				}
			}

			// Here IsOutdated marks entries older than three seconds for removal. ToArray copies
			// the names first, because removing from a dictionary while enumerating it throws. For
			// example, with now at t=10 s, an entry stamped t=6 s is before t=7 s and is removed,
			// while one stamped t=8 s stays.
			foreach (var oldFile in _automaticDestinationsFilesWithTimestamps.Values.Where(IsOutdated).Select(file => Path.GetFileName(file.AutomaticDestination.SourceFile)).ToArray())
			{
				_automaticDestinationsFilesWithTimestamps.Remove(oldFile);
			}
		}

		/// <summary>
		/// With a path, returns that one file unfiltered. Otherwise it scans the folder for the
		/// single fixed file name and keeps only files accessed within the last three seconds whose
		/// name is not in the browser list.
		/// </summary>
		private RecentFileEntry[] GetFileInfo(string filePath)
		{
			if (filePath != null)
			{
				var file = new FileInfo(filePath);
				return new[] { RecentFileEntry.Create(filePath, file.LastAccessTimeUtc) };
			}

			return new DirectoryInfo($@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\Microsoft\Windows\Recent\AutomaticDestinations")
				.GetFiles("5d696d521de238c3.automaticDestinations-ms")
				.Select(file => RecentFileEntry.Create(file.FullName, file.LastAccessTimeUtc))
				.Where(IsRecentAndNotABrowser)
				.ToArray();
		}

		private void RefreshContentsAndPurge()
		{
			lock (_lock)
			{
				if (_isInitialized)
					return;

				GetRecentFileUsingAllAppropriateFiles();

				_isInitialized = true;
			}
		}

		/// <summary>
		/// True when value begins with searchValue, ignoring case, and the rest is either empty or
		/// starts with table string 4704 and holds at most one directory separator. IndexOf equals
		/// LastIndexOf when there are zero or one separators. A null or empty value never matches.
		/// </summary>
		internal static bool PathsMatch(string value, string searchValue)
		{
			if (string.IsNullOrEmpty(value))
				return false;

			if (!value.StartsWith(searchValue, StringComparison.OrdinalIgnoreCase))
				return false;

			var remainder = value.Substring(searchValue.Length);

			if (remainder.StartsWith(StringTable.GetString(4704))
				&& remainder.IndexOf(Path.DirectorySeparatorChar) == remainder.LastIndexOf(Path.DirectorySeparatorChar))
				return true;

			return remainder == string.Empty;
		}

		private bool IsOutdated(AutomaticDestinationWithTimestamp file)
		{
			return file.Timestamp < DateTime.UtcNow.Subtract(_appTimeout);
		}

		private bool IsRecentAndNotABrowser(RecentFileEntry file)
		{
			if (file.AccessTime > DateTime.UtcNow.Subtract(_appTimeout))
				return !_browserExecutableName.Contains(file.DisplayName);

			return false;
		}

		internal class RecentFileEntry
		{
			public string FilePath { get; }
			public string DisplayName { get; }
			public DateTime AccessTime { get; }

			public RecentFileEntry(string filePath, string displayName, DateTime accessTime)
			{
				FilePath = filePath;
				DisplayName = displayName;
				AccessTime = accessTime;
			}

			public static RecentFileEntry Create(string filePath, DateTime accessTime)
			{
				var displayName = Path.GetFileName(filePath);

				return new RecentFileEntry(filePath, displayName, accessTime);
			}
		}
	}
}

using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
	public partial class JumpListRecentFileRetriever
	{
		/// <summary>
		/// Finds the recent file for id. The jump-list file that answered the same search id before
		/// is searched first; a file that answers is remembered for the search id. It is always
		/// the file named id, since only that file's entries match.
		/// </summary>
		public (string id, string title, DateTimeOffset? timestamp) GetRecentFile(int searchId, string id)
		{
			lock (_lock)
			{
				var previousFile = GetFileUsedInPreviousSearch(searchId);
				var result = previousFile != null ? FindCurrentFile(previousFile, id) : GetRecentFileBySearch(id);
				if (result.id != null)
					_fileNameCache.Add(searchId, id);

				return result;
			}
		}

		private void ProcessChangingIsEnabled(bool enabled)
		{
			IsEnabled = enabled;
		}

		internal class AutomaticDestinationWithTimestamp
		{
			public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
			{
				AutomaticDestination = automaticDestination;
				Timestamp = timestamp;
			}

			public AutomaticDestination AutomaticDestination { get; }

			/// <summary>The file's UTC last access time when it was read.</summary>
			public DateTime Timestamp { get; }
		}
	}
}

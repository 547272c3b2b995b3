/*
 * Holds at most one cached document, returned only while the same window handle and application
 * are active. It also counts failed jump-list retries until they exceed ten.
 */
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
	public class RecentFileCache
	{
		private CachedDocument _cache;

		public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
		{
			_cache = new CachedDocument(applicationInfo, documentInfo, DocumentCacheOption.MinuteCache);
		}

		internal class CachedDocument : DocumentCache
		{
			public IntPtr Handle { get; set; }
			public CachedDocument(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption option) : base(applicationInfo, documentInfo, option)
			{
				this.Handle = App.ApplicationToHandle(applicationInfo);
			}

			public bool MatchesApplication(ApplicationInfo applicationInfo)
			{
				if (!HasActiveApplication)
					return false;

				var handle = App.ApplicationToHandle(applicationInfo);
				if (handle != Handle)
					return false;

				return base.IsForTheSameApplicationAndUntimedDocument(applicationInfo);
			}
		}

		public int _retryCount;

		/// <summary>
		/// A mismatch clears the cache and resets the retry count, so a new application starts
		/// fresh.
		/// </summary>
		public DocumentInfo GetOrClearFromCache(ApplicationInfo applicationInfo)
		{
			var cachedItem = _cache;
			if (cachedItem == null)
				return default(DocumentInfo);

			if (_cache.MatchesApplication(applicationInfo))
				return cachedItem.DocumentInfo;

			_cache = null;

			_retryCount = 0;

			return default(DocumentInfo);
		}

		/// <summary>
		/// Each counted call also drops the cached document. The result turns true on the eleventh
		/// count, and passing false only reads the current state.
		/// </summary>
		public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
		{
			if (incrementCounter)
			{
				_cache = null;

				_retryCount += 1;
			}

			return _retryCount > 10;
		}
	}
}

/*
 * Builds the jump-list retriever, wraps it in the document retriever registered with the host, and
 * migrates the settings file from the data folder to the retriever's settings path. It then keeps
 * the retriever's enabled state in step with the app settings. A fresh snapshot is applied once at
 * the end, after subscribing, so a change notified meanwhile is not overwritten by an older value.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Plugins.CustomTitle
{
	[Finkit.ManicTime.Shared.Plugins.Plugin]
	public class PluginRegistrator : IDisposable
	{
		private readonly CustomTitleRetreiver _customTitleRetriever;
		private readonly JumpListRecentFileRetriever _jumpListRecentFileRetreiver;
		private readonly IDisposable _settingsSubscription;

		public PluginRegistrator(
			GlobalAppSettings appSettings,
			IServiceRegistry serviceRegistry,
			PluginContext pluginContext)
		{
			var settingsSnapshot = appSettings.SafeGetSnapshot();

			_jumpListRecentFileRetreiver = new JumpListRecentFileRetriever();
			_customTitleRetriever = new CustomTitleRetreiver(
				pluginContext.SettingsStorageService(),
				pluginContext.TemporaryStorageService(),
				_jumpListRecentFileRetreiver);

			serviceRegistry.RegisterInstance<IDocumentRetreiver>(_customTitleRetriever);

			MoveSettingsFile(settingsSnapshot.GetDataFolder() + StringTable.GetString(4710), _customTitleRetriever.SettingsFilePath);
			CreateSettingsFileIfMissing(_customTitleRetriever.SettingsFilePath);

			_settingsSubscription = appSettings.SafeSubscribe(HandleSettingsChanged);

			HandleSettingsChanged(appSettings.SafeGetSnapshot());
		}

		private void HandleSettingsChanged(IGlobalAppSettingsSnapshot settings)
		{
			// A missing or null setting reads as false, which leaves the lookup disabled.
			var recentFileCacheEnabled = settings.Get<bool?>(StringTable.GetString(4686)).GetValueOrDefault();

			_jumpListRecentFileRetreiver.SetIsEnabled(recentFileCacheEnabled);
		}

		/// <summary>
		/// A source that still holds the default text is simply deleted. Otherwise the source is
		/// moved when the target is absent or still holds the default, and is left in place when
		/// the target has been customized. Failures are logged rather than thrown, so construction
		/// continues.
		/// </summary>
		private void MoveSettingsFile(string sourcePath, string targetPath)
		{
			try
			{
				if (!File.Exists(sourcePath))
					return;

				if (File.ReadAllText(sourcePath) == Resource.LocalizedString)
				{
					File.Delete(sourcePath);
					return;
				}

				if (!File.Exists(targetPath))
				{
					EnsureDirectoryExists(targetPath);
					File.Move(sourcePath, targetPath);
					return;
				}

				if (File.ReadAllText(targetPath) != Resource.LocalizedString)
					return;

				File.Delete(targetPath);
				File.Move(sourcePath, targetPath);
			}
			catch (Exception x)
			{
				LogExtensions.LogError(x);
			}
		}

		private void CreateSettingsFileIfMissing(string path)
		{
			try
			{
				if (File.Exists(path))
					return;

				EnsureDirectoryExists(path);
				// This default content is what MoveSettingsFile compares against to tell an
				// untouched file from a customized one.
				File.WriteAllText(path, Resource.LocalizedString);
				LogExtensions.LogInformation(StringTable.GetString(4784), path);
			}
			catch (Exception x)
			{
				LogExtensions.LogError(x);
			}
		}

		private static void EnsureDirectoryExists(string path)
		{
			var directory = Path.GetDirectoryName(path);
			if (directory == null)
				return;

			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
		}

		public void Dispose()
		{
			// Unsubscribing first stops any further HandleSettingsChanged calls during teardown.
			_settingsSubscription?.Dispose();
			_customTitleRetriever.Dispose();
		}
	}
}

// Stand-in for the host program's shared types (the host is not part of this repository): only the
// members the plug-ins call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
    }

    /// <summary>Holds what the plug-ins register, in order, for the host to resolve.</summary>
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<KeyValuePair<Type, object>> _instances = new List<KeyValuePair<Type, object>>();

        public void RegisterInstance<T>(T instance) => _instances.Add(new KeyValuePair<Type, object>(typeof(T), instance));

        public IEnumerable<T> Resolve<T>() => _instances.Where(i => i.Key == typeof(T)).Select(i => (T)i.Value);
    }

    public static class PluginLog
    {
        public static void Debug(string message) => Console.Error.WriteLine("debug: " + message);

        public static void Error(string message) => Console.Error.WriteLine("error: " + message);

        public static void Error(string message, Exception exception) => Error(message + " " + exception);
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class StorageService
    {
        public StorageService(string folder) => Folder = folder;

        public string Folder { get; }
    }

    public class PluginContext
    {
        private readonly string _settingsFolder;
        private readonly string _temporaryFolder;

        public PluginContext(string settingsFolder, string temporaryFolder)
        {
            _settingsFolder = settingsFolder;
            _temporaryFolder = temporaryFolder;
        }

        public StorageService SettingsStorageService() => new StorageService(_settingsFolder);

        public StorageService TemporaryStorageService() => new StorageService(_temporaryFolder);
    }
}

namespace Finkit.ManicTime.Shared
{
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public static readonly ReadOnlyDictionary<TKey, TValue> Empty = new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());

        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }

    /// <summary>Keeps the most recently used entries, each for a limited lifetime.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Added)> _items = new LinkedList<(TKey, TValue, DateTime)>();
        private readonly int _capacity;
        private readonly TimeSpan _lifetime;

        public LruCache(int capacity, TimeSpan lifetime)
        {
            _capacity = capacity;
            _lifetime = lifetime;
        }

        public TValue Get(TKey key)
        {
            lock (_items)
            {
                var node = Find(key);
                if (node == null)
                    return default;
                _items.Remove(node);
                if (DateTime.UtcNow - node.Value.Added > _lifetime)
                    return default;
                _items.AddFirst(node);
                return node.Value.Value;
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (_items)
            {
                var node = Find(key);
                if (node != null)
                    _items.Remove(node);
                _items.AddFirst((key, value, DateTime.UtcNow));
                if (_items.Count > _capacity)
                    _items.RemoveLast();
            }
        }

        private LinkedListNode<(TKey Key, TValue Value, DateTime Added)> Find(TKey key)
        {
            for (var node = _items.First; node != null; node = node.Next)
                if (EqualityComparer<TKey>.Default.Equals(node.Value.Key, key))
                    return node;
            return null;
        }
    }

    public static class LogExtensions
    {
        public static void LogError(Exception exception) => Console.Error.WriteLine("error: " + exception);

        public static void LogInformation(string format, params object[] args) => Console.Error.WriteLine("info: " + string.Format(format, args));
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this ReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default;

        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
            => new ReadOnlyDictionary<TKey, TValue>(source.ToDictionary(keySelector, valueSelector));

        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(int red, int green, int blue) => red << 16 | green << 8 | blue;
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string GetDataFolder();
        T Get<T>(string key);
    }

    /// <summary>The host's settings: snapshots to read, and a notice to subscribers on each change.</summary>
    public class GlobalAppSettings
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly string _dataFolder;
        private event Action<IGlobalAppSettingsSnapshot> Changed;

        public GlobalAppSettings(string dataFolder) => _dataFolder = dataFolder;

        public IGlobalAppSettingsSnapshot GetSnapshot() => new Snapshot(_dataFolder, new Dictionary<string, object>(_values));

        public IGlobalAppSettingsSnapshot SafeGetSnapshot() => GetSnapshot();

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            Changed += handler;
            return new Subscription(() => Changed -= handler);
        }

        public void Set(string key, object value)
        {
            _values[key] = value;
            Changed?.Invoke(GetSnapshot());
        }

        private class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly string _dataFolder;
            private readonly Dictionary<string, object> _values;

            public Snapshot(string dataFolder, Dictionary<string, object> values)
            {
                _dataFolder = dataFolder;
                _values = values;
            }

            public string GetDataFolder() => _dataFolder;

            public T Get<T>(string key) => _values.TryGetValue(key, out var value) ? (T)value : default;
        }

        private class Subscription : IDisposable
        {
            private readonly Action _dispose;

            public Subscription(Action dispose) => _dispose = dispose;

            public void Dispose() => _dispose();
        }
    }
}

// Plain stand-in for what Android gives MAUI's Essentials: on plain net10.0 their defaults throw,
// so the platform sets its own, file-backed under one data folder, through MAUI's internal
// SetDefault/SetCurrent methods. The browser and the launcher print the address they are given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui
{
    public static class MauiAndroidPlatform
    {
        /// <summary>The addresses that the browser and the launcher were asked to open, in order.</summary>
        public static List<string> OpenedUris { get; } = new List<string>();

        /// <summary>Where the browser and the launcher print.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static string DataDirectory { get; private set; }

        /// <summary>Sets the Essentials that the app uses, keeping their data under dataDirectory.</summary>
        public static void InitEssentials(string dataDirectory)
        {
            DataDirectory = dataDirectory;
            Directory.CreateDirectory(Path.Combine(dataDirectory, "files"));
            Directory.CreateDirectory(Path.Combine(dataDirectory, "cache"));

            SetInternal(typeof(SecureStorage), "SetDefault", new FileKeyValueStore(Path.Combine(dataDirectory, "secure_storage.json")));
            SetInternal(typeof(Preferences), "SetDefault", new FileKeyValueStore(Path.Combine(dataDirectory, "preferences.json")));
            SetInternal(typeof(FileSystem), "SetCurrent", new AndroidFileSystem(dataDirectory));
            SetInternal(typeof(DeviceInfo), "SetCurrent", new AndroidDeviceInfo());
            SetInternal(typeof(Browser), "SetDefault", new PrintingLauncher());
            SetInternal(typeof(Launcher), "SetDefault", new PrintingLauncher());
        }

        static void SetInternal(Type type, string method, object implementation)
        {
            type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, new[] { implementation });
        }

        internal static void Open(string uri)
        {
            OpenedUris.Add(uri);
            Output.WriteLine($"[browser] {uri}");
        }

        /// <summary>String values kept in one JSON file (what the phone's secure storage and preferences hold).</summary>
        class FileKeyValueStore : ISecureStorage, IPreferences
        {
            readonly string path;
            readonly object gate = new object();

            public FileKeyValueStore(string path)
            {
                this.path = path;
            }

            Dictionary<string, string> Load()
            {
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }

            void Save(Dictionary<string, string> values)
            {
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }

            string Read(string key)
            {
                lock (gate)
                    return Load().TryGetValue(key, out var value) ? value : null;
            }

            void Write(string key, string value)
            {
                lock (gate)
                {
                    var values = Load();
                    if (value == null)
                        values.Remove(key);
                    else
                        values[key] = value;
                    Save(values);
                }
            }

            /// <summary>
            /// Kept as plain JSON text here, whereas MAUI's Android SecureStorage keeps values
            /// encrypted under a key held in the Android Keystore.
            /// </summary>
            public Task<string> GetAsync(string key) => Task.FromResult(Read(key));

            public Task SetAsync(string key, string value)
            {
                Write(key, value);
                return Task.CompletedTask;
            }

            public bool Remove(string key)
            {
                bool had = Read(key) != null;
                Write(key, null);
                return had;
            }

            public void RemoveAll()
            {
                lock (gate)
                    Save(new Dictionary<string, string>());
            }

            public bool ContainsKey(string key, string sharedName = null) => Read(key) != null;

            public void Remove(string key, string sharedName = null) => Write(key, null);

            public void Clear(string sharedName = null) => RemoveAll();

            /// <summary>
            /// sharedName is ignored, so every shared name reads and writes the same file, unlike
            /// Android, where each name is its own preferences file.
            /// </summary>
            public void Set<T>(string key, T value, string sharedName = null)
            {
                Write(key, value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }

            public T Get<T>(string key, T defaultValue, string sharedName = null)
            {
                var value = Read(key);
                if (value == null)
                    return defaultValue;
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        class AndroidFileSystem : IFileSystem
        {
            readonly string dataDirectory;

            public AndroidFileSystem(string dataDirectory)
            {
                this.dataDirectory = dataDirectory;
            }

            public string CacheDirectory => Path.Combine(dataDirectory, "cache");

            public string AppDataDirectory => Path.Combine(dataDirectory, "files");

            public Task<Stream> OpenAppPackageFileAsync(string filename)
            {
                // Reads from the program's base folder, whereas Android opens the asset packed
                // inside the app.
                return Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
            }

            public Task<bool> AppPackageFileExistsAsync(string filename)
            {
                return Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
            }
        }

        class AndroidDeviceInfo : IDeviceInfo
        {
            /// <summary>
            /// Fixed values, the same on every run, instead of the phone's own model and version.
            /// </summary>
            public string Model => "Pixel 8";
            public string Manufacturer => "Google";
            public string Name => "Pixel 8";
            public string VersionString => "14";
            public Version Version => new Version(14, 0);
            public DevicePlatform Platform => DevicePlatform.Android;
            public DeviceIdiom Idiom => DeviceIdiom.Phone;
            public DeviceType DeviceType => DeviceType.Virtual;
        }

        class PrintingLauncher : IBrowser, ILauncher
        {
            public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
            {
                Open(uri.ToString());
                return Task.FromResult(true);
            }

            /// <summary>
            /// Always true and nothing is launched, whereas Android answers false when no installed
            /// app handles the address.
            /// </summary>
            public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

            public Task<bool> OpenAsync(Uri uri)
            {
                Open(uri.ToString());
                return Task.FromResult(true);
            }

            public Task<bool> OpenAsync(OpenFileRequest request)
            {
                Open(request.File.FullPath);
                return Task.FromResult(true);
            }

            public Task<bool> TryOpenAsync(Uri uri)
            {
                Open(uri.ToString());
                return Task.FromResult(true);
            }
        }
    }
}

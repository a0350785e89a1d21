// Phone stand-in: the device services that MAUI Essentials can't give on plain net10.0 (preferences,
// secure storage, file system, share sheet, text-to-speech, the UI thread and its dispatcher), kept in one
// data folder. Secure storage is, on this host, a plain file standing in for the device's key store.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace PhoneHost;

public static class Device
{
    /// <summary>Points Preferences, SecureStorage, FileSystem, Share, TextToSpeech and the dispatcher at this folder and console.</summary>
    public static void Install(string dataDir)
    {
        Directory.CreateDirectory(dataDir);
        SetDefault(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataDir, "preferences.json")));
        SetDefault(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(dataDir, "secure-storage.json")));
        SetDefault(typeof(FileSystem), "SetCurrent", new Folders(dataDir));
        SetDefault(typeof(Share), "SetDefault", new ConsoleShare());
        SetDefault(typeof(TextToSpeech), "SetDefault", new ConsoleSpeech());
        DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
        // On this host, MainThread always reports that it is on the main thread and runs actions
        // inline on the caller's thread. On a phone, such actions are posted to the UI thread.
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [(Func<bool>)(() => true), (Action<Action>)(a => a())]);
    }

    // The setters are internal in MAUI Essentials.
    private static void SetDefault(Type type, string method, object value) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, [value]);

    private sealed class FilePreferences(string file) : IPreferences
    {
        private readonly object _gate = new();

        private Dictionary<string, string> Load() => File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new()
            : new();

        private void Edit(Action<Dictionary<string, string>> change)
        {
            lock (_gate)
            {
                var all = Load();
                change(all);
                File.WriteAllText(file, JsonSerializer.Serialize(all));
            }
        }

        private static string Key(string key, string? sharedName) => sharedName is null ? key : sharedName + "/" + key;

        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (_gate) return Load().ContainsKey(Key(key, sharedName));
        }

        public void Remove(string key, string? sharedName = null) => Edit(all => all.Remove(Key(key, sharedName)));

        /// <summary>
        /// With no sharedName this removes every key, including shared-named ones. MAUI's
        /// Preferences.Clear() clears only the default store.
        /// </summary>
        public void Clear(string? sharedName = null) =>
            Edit(all => { foreach (var k in all.Keys.Where(k => sharedName is null || k.StartsWith(sharedName + "/")).ToList()) all.Remove(k); });

        /// <summary>
        /// Any type is stored as its invariant-culture string. MAUI's Preferences throws
        /// NotSupportedException for types it does not support.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null) =>
            Edit(all => all[Key(key, sharedName)] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            string? text;
            lock (_gate) if (!Load().TryGetValue(Key(key, sharedName), out text)) return defaultValue;
            var type = typeof(T);
            if (type == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Secure storage: a plain JSON file here, standing in for the device's key store.</summary>
    private sealed class FileSecureStorage(string file) : ISecureStorage
    {
        private readonly FilePreferences _file = new(file);
        public Task<string?> GetAsync(string key) => Task.FromResult(_file.Get<string?>(key, null));
        public Task SetAsync(string key, string value) { _file.Set(key, value); return Task.CompletedTask; }
        public bool Remove(string key) { var had = _file.ContainsKey(key); _file.Remove(key); return had; }
        public void RemoveAll() => _file.Clear();
    }

    private sealed class Folders(string dataDir) : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(dataDir, "appdata")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>The share sheet: prints what would be shared.</summary>
    private sealed class ConsoleShare : IShare
    {
        public Task RequestAsync(ShareTextRequest request) { Console.WriteLine($"[share] {request.Title}: {request.Text ?? request.Uri}"); return Task.CompletedTask; }
        public Task RequestAsync(ShareFileRequest request) { Console.WriteLine($"[share] {request.Title}: {request.File?.FullPath}"); return Task.CompletedTask; }
        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            Console.WriteLine($"[share] {request.Title}: {string.Join(", ", request.Files?.Select(f => f.FullPath) ?? [])}");
            return Task.CompletedTask;
        }
    }

    /// <summary>Text-to-speech: prints what it would say; offers an Arabic locale.</summary>
    private sealed class ConsoleSpeech : ITextToSpeech
    {
        public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult<IEnumerable<Locale>>(
            [(Locale)Activator.CreateInstance(typeof(Locale), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ["ar", "DZ", "العربية (الجزائر)", "ar-DZ"], null)!]);

        /// <summary>
        /// The cancellation token is ignored and the task completes at once. The platform speech
        /// completes when speaking ends and can be cancelled.
        /// </summary>
        public Task SpeakAsync(string text, SpeechOptions? options = null, CancellationToken cancelToken = default)
        {
            Console.WriteLine($"[speak {options?.Locale?.Language}] {text}");
            return Task.CompletedTask;
        }
    }

    /// <summary>No UI thread here: work is run where it is dispatched.</summary>
    private sealed class InlineDispatcherProvider : IDispatcherProvider
    {
        private readonly InlineDispatcher _dispatcher = new();
        public IDispatcher? GetForCurrentThread() => _dispatcher;
    }

    private sealed class InlineDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        /// <summary>
        /// The delayed action runs later on a thread-pool thread.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action) { _ = Task.Delay(delay).ContinueWith(_ => action()); return true; }
        public IDispatcherTimer CreateTimer() => new Timer();
    }

    private sealed class Timer : IDispatcherTimer
    {
        private System.Threading.Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;
        /// <summary>
        /// Tick is raised on a thread-pool thread, not on the UI thread as a MAUI dispatcher timer
        /// does.
        /// </summary>
        public void Start() => _timer = new System.Threading.Timer(_ => { Tick?.Invoke(this, EventArgs.Empty); if (!IsRepeating) Stop(); }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        public void Stop() { _timer?.Dispose(); _timer = null; }
    }
}

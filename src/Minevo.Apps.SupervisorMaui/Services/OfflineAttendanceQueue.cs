using System.Text.Json;
using Minevo.Apps.ApiClient;

namespace Minevo.Apps.SupervisorMaui.Services;

/// <summary>Check-ins kept while offline (Preferences-backed); FlushAsync sends them and keeps the failed ones.</summary>
public sealed class OfflineAttendanceQueue
{
    private const string Key = "minevo_offline_checkins";

    public void Enqueue(Guid studentId, string method) => Save(Read().Append(new Item(studentId, method, DateTimeOffset.UtcNow)));

    public async Task<int> FlushAsync(MinevoApiClient api)
    {
        var list = Read();
        var left = new List<Item>();
        foreach (var i in list)
            try { await api.CheckInAsync(i.StudentId, i.Method, false, default); }
            catch { left.Add(i); }
        // Check-ins enqueued while this flush awaited stay queued behind the failed ones.
        Save(left.Concat(Read().Where(i => !list.Contains(i))));
        return list.Count - left.Count;
    }

    private static List<Item> Read() => JsonSerializer.Deserialize<List<Item>>(Preferences.Default.Get(Key, "[]")) ?? new();
    private static void Save(IEnumerable<Item> items) => Preferences.Default.Set(Key, JsonSerializer.Serialize(items));

    private sealed record Item(Guid StudentId, string Method, DateTimeOffset At);
}

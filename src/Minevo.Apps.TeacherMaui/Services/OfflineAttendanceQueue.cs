using Minevo.Apps.ApiClient;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace Minevo.Apps.TeacherMaui.Services;

/// <summary>Simple local queue for teacher check-ins while offline (Preferences-backed).</summary>
public sealed class OfflineAttendanceQueue
{
    private const string Key = "minevo_offline_checkins";

    public void Enqueue(Guid studentId, string method)
    {
        // A missing entry reads as an empty list.
        var list = JsonSerializer.Deserialize<List<Item>>(Preferences.Default.Get(Key, "[]")) ?? new List<Item>();
        list.Add(new Item(studentId, method, DateTimeOffset.UtcNow));
        Preferences.Default.Set(Key, JsonSerializer.Serialize(list));
    }

    public async Task<int> FlushAsync(MinevoApiClient api)
    {
        var list = JsonSerializer.Deserialize<List<Item>>(Preferences.Default.Get(Key, "[]")) ?? new List<Item>();
        if (list.Count == 0)
        {
            return 0;
        }
        var left = new List<Item>();
        var ok = 0;
        foreach (var i in list)
        {
            try
            {
                await api.CheckInAsync(i.StudentId, i.Method, false, default);
                ok++;
            }
            catch
            {
                // Any exception keeps this check-in queued so a later flush retries it.
                left.Add(i);
            }
        }

        // Writing back the failed items, then those enqueued while this flush awaited, drops the
        // sent ones and keeps the rest in their original order for the next flush.
        left.AddRange((JsonSerializer.Deserialize<List<Item>>(Preferences.Default.Get(Key, "[]")) ?? new List<Item>()).Where(i => !list.Contains(i)));
        Preferences.Default.Set(Key, JsonSerializer.Serialize(left));
        return ok;
    }

    private sealed record Item(Guid StudentId, string Method, DateTimeOffset At);
}

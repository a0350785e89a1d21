using System.Text.Json;
using Minevo.Apps.ApiClient;
using Microsoft.Maui.Storage;

namespace Minevo.Apps.ParentMaui.Services;

/// <summary>تخزين مميز الجلسة في Preferences.</summary>
public sealed class PreferencesTokenStore : ITokenStore
{
    private const string Access = "minevo_access";
    private const string Refresh = "minevo_refresh";
    private const string Me = "minevo_me";

    public Task<string?> GetAccessTokenAsync()
    {
        // A missing key and a blank value both give null. Callers only need to test for null or
        // empty.
        if (!Preferences.Default.ContainsKey(Access)) return Task.FromResult<string?>(null);
        var t = Preferences.Default.Get(Access, string.Empty);
        return Task.FromResult(string.IsNullOrWhiteSpace(t) ? null : t);
    }

    public Task SetTokensAsync(string accessToken, string refreshToken, object me)
    {
        // A null token is stored as an empty string. GetAccessTokenAsync reads that back as null,
        // meaning signed out.
        Preferences.Default.Set(Access, accessToken ?? string.Empty);
        Preferences.Default.Set(Refresh, refreshToken ?? string.Empty);
        // A null me leaves any previously stored value untouched.
        if (me != null) Preferences.Default.Set(Me, JsonSerializer.Serialize(me));
        return Task.CompletedTask;
    }

    public Task ClearAsync()
    {
        Preferences.Default.Remove(Access);
        Preferences.Default.Remove(Refresh);
        Preferences.Default.Remove(Me);
        return Task.CompletedTask;
    }
}

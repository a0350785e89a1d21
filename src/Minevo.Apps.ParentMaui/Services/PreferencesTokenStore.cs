/*
 * Implements ITokenStore on MAUI storage. The access and refresh tokens go to SecureStorage, and
 * the profile object goes to Preferences as JSON.
 */
using System.Text.Json;
using Minevo.Apps.ApiClient;
using Microsoft.Maui.Storage;

namespace Minevo.Apps.ParentMaui.Services;

/// <summary>تخزين مميز الجلسة في SecureStorage، والملف الشخصي في Preferences.</summary>
public sealed class PreferencesTokenStore : ITokenStore
{
    private const string Access = "minevo_access";
    private const string Refresh = "minevo_refresh";
    private const string Me = "minevo_me";

    public async Task<string?> GetAccessTokenAsync()
    {
        var t = await SecureStorage.Default.GetAsync(Access);
        // Blank values count as absent, which the pages treat as signed out.
        return string.IsNullOrWhiteSpace(t) ? null : t;
    }

    public async Task SetTokensAsync(string accessToken, string refreshToken, object me)
    {
        // A null token is stored as an empty string, which GetAccessTokenAsync then reports as
        // null.
        await SecureStorage.Default.SetAsync(Access, accessToken ?? string.Empty);
        await SecureStorage.Default.SetAsync(Refresh, refreshToken ?? string.Empty);
        // A null profile leaves any previously stored profile in place.
        if (me != null) Preferences.Default.Set(Me, JsonSerializer.Serialize(me));
    }

    public Task ClearAsync()
    {
        // The removals are synchronous, so a completed task is returned.
        SecureStorage.Default.Remove(Access);
        SecureStorage.Default.Remove(Refresh);
        // A plain copy left in Preferences by an earlier version goes too.
        Preferences.Default.Remove(Access);
        Preferences.Default.Remove(Refresh);
        Preferences.Default.Remove(Me);
        return Task.CompletedTask;
    }
}

/*
 * Keeps the access and refresh tokens in the platform's secure storage and the serialized user
 * profile in plain preferences, and lets callers read the access token back or remove everything.
 */
using System.Text.Json;
using Minevo.Apps.ApiClient;
using Microsoft.Maui.Storage;

namespace Minevo.Apps.TeacherMaui.Services;

public sealed class PreferencesTokenStore : ITokenStore
{
    private const string Access = "minevo_access";
    private const string Refresh = "minevo_refresh";
    private const string Me = "minevo_me";

    public async Task<string?> GetAccessTokenAsync()
    {
        var t = await SecureStorage.Default.GetAsync(Access);
        // A blank stored token reads as null, so callers can treat it the same as no token.
        return string.IsNullOrWhiteSpace(t) ? null : t;
    }

    public async Task SetTokensAsync(string accessToken, string refreshToken, object? me)
    {
        // A null token is stored as an empty string, which GetAccessTokenAsync then returns as
        // null.
        await SecureStorage.Default.SetAsync(Access, accessToken ?? string.Empty);
        await SecureStorage.Default.SetAsync(Refresh, refreshToken ?? string.Empty);
        // A null profile leaves any profile saved earlier in place.
        if (me is not null)
            Preferences.Default.Set(Me, JsonSerializer.Serialize(me));
    }

    public Task ClearAsync()
    {
        SecureStorage.Default.Remove(Access);
        SecureStorage.Default.Remove(Refresh);
        // A plain copy left in Preferences by an earlier version goes too.
        Preferences.Default.Remove(Access);
        Preferences.Default.Remove(Refresh);
        Preferences.Default.Remove(Me);
        return Task.CompletedTask;
    }
}

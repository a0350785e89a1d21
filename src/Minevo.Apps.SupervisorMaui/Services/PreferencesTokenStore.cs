/*
 * Persists sign-in data for the API client. Both tokens go to platform secure storage, while the
 * optional user object is serialized as JSON into plain preferences.
 */
using System.Text.Json;
using Minevo.Apps.ApiClient;

namespace Minevo.Apps.SupervisorMaui.Services;

public sealed class PreferencesTokenStore : ITokenStore
{
    private const string Access = "minevo_access";
    private const string Refresh = "minevo_refresh";
    private const string Me = "minevo_me";

    public async Task<string?> GetAccessTokenAsync()
    {
        var t = await SecureStorage.Default.GetAsync(Access);
        // Empty or whitespace counts as no token, which also covers null tokens that
        // SetTokensAsync stored as empty strings.
        return string.IsNullOrWhiteSpace(t) ? null : t;
    }

    public async Task SetTokensAsync(string accessToken, string refreshToken, object? me)
    {
        await SecureStorage.Default.SetAsync(Access, accessToken ?? string.Empty);
        await SecureStorage.Default.SetAsync(Refresh, refreshToken ?? string.Empty);
        // A null me leaves any earlier stored user in place.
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
        // All removals are synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }
}

using System.Text.Json;
using Minevo.Apps.ApiClient;

namespace Minevo.Apps.SupervisorMaui.Services;

public sealed class PreferencesTokenStore : ITokenStore
{
    private const string Access = "minevo_access";
    private const string Refresh = "minevo_refresh";
    private const string Me = "minevo_me";

    public Task<string?> GetAccessTokenAsync()
    {
        // A missing key and a blank value both come back as null, so callers need only a
        // null/empty check.
        if (!Preferences.Default.ContainsKey(Access))
            return Task.FromResult<string?>(null);
        var t = Preferences.Default.Get(Access, string.Empty);
        return Task.FromResult(string.IsNullOrWhiteSpace(t) ? null : t);
    }

    public Task SetTokensAsync(string accessToken, string refreshToken, object? me)
    {
        // Null tokens are stored as empty strings, which the getter then reports as null.
        Preferences.Default.Set(Access, accessToken ?? string.Empty);
        Preferences.Default.Set(Refresh, refreshToken ?? string.Empty);
        // A null profile leaves any earlier saved profile in place rather than erasing it.
        if (me is not null)
            Preferences.Default.Set(Me, JsonSerializer.Serialize(me));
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

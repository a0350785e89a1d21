/*
 * Keeps the access token, refresh token and user object in memory, setting them together and
 * clearing them together.
 */
namespace Minevo.Apps.ApiClient;

public sealed class MemoryTokenStore : ITokenStore
{
    private string? _access, _refresh;
    public object? Me { get; private set; }

    /// <summary>
    /// Returns an already-completed task holding null until SetTokensAsync runs, and again after
    /// ClearAsync.
    /// </summary>
    public Task<string?> GetAccessTokenAsync() => Task.FromResult(_access);
    public Task SetTokensAsync(string accessToken, string refreshToken, object? me)
    {
        _access = accessToken; _refresh = refreshToken; Me = me; return Task.CompletedTask;
    }
    public Task ClearAsync() { _access = _refresh = null; Me = null; return Task.CompletedTask; }
    public string? RefreshToken => _refresh;
}

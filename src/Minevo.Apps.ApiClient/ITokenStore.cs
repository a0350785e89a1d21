/*
 * Holds the tokens saved at login; the client reads them per request.
 */
namespace Minevo.Apps.ApiClient;

public interface ITokenStore
{
    Task<string?> GetAccessTokenAsync();
    Task SetTokensAsync(string accessToken, string refreshToken, object? me);
    Task ClearAsync();
}

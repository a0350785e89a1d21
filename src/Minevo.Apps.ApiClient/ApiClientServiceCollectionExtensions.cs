/*
 * Registers a singleton in-memory token store and a typed HttpClient for MinevoApiClient with a
 * 60-second timeout.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Minevo.Apps.ApiClient;

public static class ApiClientServiceCollectionExtensions
{
    public static IServiceCollection AddMinevoApiClient(
        this IServiceCollection services,
        string baseUrl = "http://localhost:5186/")
    {
        services.AddSingleton<ITokenStore, MemoryTokenStore>();
        services.AddHttpClient<MinevoApiClient>(c =>
        {
            c.BaseAddress = new Uri(baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/");
            c.Timeout = TimeSpan.FromSeconds(60);
        });
        return services;
    }
}

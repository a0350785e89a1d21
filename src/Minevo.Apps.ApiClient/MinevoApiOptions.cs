/*
 * Carries the API base URL, defaulting to the local address AddMinevoApiClient uses.
 */
namespace Minevo.Apps.ApiClient;

public sealed class MinevoApiOptions
{
    public string BaseUrl { get; set; } = "http://localhost:5186/";
}

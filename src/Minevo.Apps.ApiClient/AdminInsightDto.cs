/*
 * Positional record holding an admin insight's severity, code and message text.
 */
namespace Minevo.Apps.ApiClient;

public sealed record AdminInsightDto(string Severity, string Code, string Message);

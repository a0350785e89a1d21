/*
 * Carries an access token, a refresh token, an expiry instant and a MeDto together.
 */
namespace Minevo.Apps.ApiClient;

using System;

public sealed record LoginResponse(string AccessToken, string RefreshToken, DateTimeOffset ExpiresAt, MeDto Me);

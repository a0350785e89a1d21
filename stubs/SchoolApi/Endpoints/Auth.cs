// Part of the SchoolApi stand-in (the school's API server): sign-in with a card code or a parent's phone and password.
using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class AuthEndpoints
{
    record CodeLogin(string? Code);
    record PhoneLogin(string? Phone, string? Password);

    public static void Map(RouteGroupBuilder api)
    {
        api.MapPost("/auth/login-code", (CodeLogin b, State s) =>
        {
            var code = (b.Code ?? "").Trim().ToUpperInvariant();
            var u = s.Users.FirstOrDefault(x => code.Length > 0 && string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
            return u is null ? Api.Err(401, "رمز البطاقة غير صحيح") : Issue(s, u);
        });

        api.MapPost("/auth/login", (PhoneLogin b, State s) =>
        {
            var phone = Digits(b.Phone);
            var u = s.Users.FirstOrDefault(x => x.Phone is not null && phone.Length > 0 && Digits(x.Phone) == phone && x.Password == b.Password);
            return u is null ? Api.Err(401, "رقم الهاتف أو كلمة المرور غير صحيحة") : Issue(s, u);
        });

        api.MapGet("/me", (HttpContext ctx, State s) => Results.Ok(s.Me(ctx.Me())));
    }

    static string Digits(string? phone) => new((phone ?? "").Where(char.IsDigit).ToArray());

    static IResult Issue(State s, User u)
    {
        var expires = DateTimeOffset.Now.AddHours(12);
        var refresh = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        return Results.Ok(new LoginResponse(s.Tokens.Protect(u.Id.ToString(), expires), refresh, expires, s.Me(u)));
    }
}

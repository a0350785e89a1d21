using System.Net;

namespace Minevo.Apps.ApiClient;

public static class MinevoLanUrl
{
    /// <summary>
    /// A typed or stored address becomes an absolute http(s) URL ending in '/'; a bare host gets http://.
    /// </summary>
    public static string Normalize(string url)
    {
        var u = (url ?? "").Trim();
        if (!u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            u = "http://" + u;
        return new Uri(u.EndsWith('/') ? u : u + "/").ToString();
    }

    public static string FriendlyError(Exception ex) => ex switch
    {
        HttpRequestException { StatusCode: HttpStatusCode.Unauthorized } => "الرمز أو كلمة المرور غير صحيحة",
        TaskCanceledException or TimeoutException => "انتهت مهلة الاتصال بالسيرفر — أعد المحاولة",
        HttpRequestException { StatusCode: null } => "تعذّر الاتصال بالسيرفر — تحقق من عنوان السيرفر والواي فاي",
        _ => ex.Message,
    };
}

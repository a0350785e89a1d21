/*
 * Tests the API client against the school server shared by the "school" test collection. Each test
 * builds its own client and token store and signs in with one role's credentials. It then checks
 * three things: what the server lets that user see, how failures come back as HttpRequestException
 * with a status and a message, and how base and media URLs resolve.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Minevo.Apps.ApiClient;

namespace Minevo.Tests;

/// <summary>
/// Tests in one xUnit collection share that collection's fixture and never run in parallel with
/// each other, so these calls against the shared server do not overlap.
/// </summary>
[Collection("school")]
public sealed class ApiClientTests(SchoolApiFixture school)
{
    [Fact]
    public async Task Teacher_signs_in_with_a_code_and_lists_only_their_classes_pupils()
    {
        var (api, tokens) = school.NewClient();
        var r = await api.LoginWithCodeAsync("TCH2027");
        Assert.Contains("Teacher", r.Me.Roles);
        Assert.Equal(r.AccessToken, await tokens.GetAccessTokenAsync());
        // Single fails unless this teacher account has exactly one class, and the next check needs
        // every listed pupil to belong to that class.
        var cls = Assert.Single(await api.GetClassesAsync());
        var pupils = await api.GetStudentsAsync();
        Assert.NotEmpty(pupils);
        Assert.All(pupils, p => Assert.Equal(cls.Id, p.ClassRoomId));
    }

    [Fact]
    public async Task Parent_signs_in_with_phone_and_password_and_lists_only_their_children()
    {
        var (api, tokens) = school.NewClient();
        await api.LoginAsync("0550123456", "1234");
        Assert.False(string.IsNullOrEmpty(await tokens.GetAccessTokenAsync()));
        var kids = await api.GetStudentsAsync();
        Assert.Equal(new[] { "أمينة", "يوسف" }, kids.Select(k => k.FirstName).Order());
        // The two children are in different classes. This shows the parent's list comes from their
        // children, not from one class.
        Assert.NotEqual(kids[0].ClassRoomId, kids[1].ClassRoomId);
    }

    [Fact]
    public async Task A_wrong_code_gives_the_friendly_Arabic_error_and_stores_no_token()
    {
        var (api, tokens) = school.NewClient();
        // A failed sign-in throws rather than returning a result. The exception keeps the HTTP
        // status, which the friendly-message lookup and the later null-token check rely on.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => api.LoginWithCodeAsync("NOPE2026"));
        Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
        Assert.Equal("الرمز أو كلمة المرور غير صحيحة", MinevoLanUrl.FriendlyError(ex));
        Assert.Null(await tokens.GetAccessTokenAsync());
    }

    [Fact]
    public async Task AddMinevoApiClient_gives_clients_that_share_one_sign_in()
    {
        // Each GetRequiredService call below resolves the client again. The second call can read
        // the user only if the sign-in token from the first call is shared through the
        // registration.
        using var sp = new ServiceCollection().AddMinevoApiClient(school.BaseUrl).BuildServiceProvider();
        await sp.GetRequiredService<MinevoApiClient>().LoginWithCodeAsync("TCH2026");
        var me = await sp.GetRequiredService<MinevoApiClient>().GetMeAsync();
        Assert.Equal("سمير بن علي", me?.DisplayName);
    }

    [Fact]
    public async Task Errors_carry_the_server_message_and_status_and_a_404_single_object_is_null()
    {
        var (api, _) = school.NewClient();
        // Without a sign-in, the exception's Message is the server's own text, unlike the sign-in
        // test above, which goes through FriendlyError.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => api.GetMeAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
        Assert.Equal("انتهت الجلسة — سجّل الدخول مجدداً", ex.Message);

        await api.LoginAsync("0661234567", "5678");
        // A new random Guid belongs to no child of this parent. Single-object calls must give
        // null, and the list call must give an empty list instead of throwing.
        var other = Guid.NewGuid();
        Assert.Null(await api.GetMonthAttendanceAsync(other, 2026, 10));
        Assert.Null(await api.GetStudentPhotoDataUrlAsync(other));
        Assert.Empty(await api.GetGuardiansAsync(other));
    }

    [Fact]
    public async Task SetBaseUrl_after_a_failed_request_points_the_same_instance_at_the_server()
    {
        var tokens = new MemoryTokenStore();
        // No server answers at this address, so the first sign-in fails at connection level, and
        // FriendlyError maps that failure to the connection message.
        var api = new MinevoApiClient(new HttpClient { BaseAddress = new Uri("http://127.0.0.1:9/") }, tokens);
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => api.LoginWithCodeAsync("TCH2026"));
        Assert.Equal("تعذّر الاتصال بالسيرفر — تحقق من عنوان السيرفر والواي فاي", MinevoLanUrl.FriendlyError(ex));
        // The same instance is repointed instead of being rebuilt, so the sign-in and photo fetch
        // below prove SetBaseUrl takes effect after a failure.
        api.SetBaseUrl(MinevoLanUrl.Normalize(school.BaseUrl.TrimEnd('/')));
        await api.LoginWithCodeAsync("TCH2026");
        var pupil = (await api.GetStudentsAsync()).First(p => p.PhotoUrl is not null);
        Assert.StartsWith("data:image/", await api.GetStudentPhotoDataUrlAsync(pupil.Id));
    }

    [Fact]
    public void MediaUrl_keeps_absolute_and_data_urls_and_resolves_paths_under_the_base_path()
    {
        // The base address has a path ("/school") and no trailing slash. Plain Uri resolution of a
        // rooted path would drop "/school", but MediaUrl must keep it, as the third assert shows.
        var api = new MinevoApiClient(new HttpClient { BaseAddress = new Uri("http://school.test:5186/school") }, new MemoryTokenStore());
        Assert.Equal("https://cdn.example/a.png", api.MediaUrl("https://cdn.example/a.png"));
        Assert.Equal("data:image/png;base64,AA==", api.MediaUrl("data:image/png;base64,AA=="));
        Assert.Equal("http://school.test:5186/school/api/v1/students/1/photo", api.MediaUrl("/api/v1/students/1/photo"));
    }
}

/*
 * Gives the parent, supervisor and teacher apps typed async methods over the school HTTP API. Each
 * public method builds a relative path, optionally adding a query string through Query. Most then
 * pass through one of four helpers: GetListAsync or GetAsync for reads, RequireAsync when an
 * answer is mandatory, and CallAsync when the reply body is ignored. A few call ReadAsync or
 * SendAsync directly. Every request ends in SendAsync, which resolves the path against the
 * replaceable base address, attaches the token read from the store at that moment, and serializes
 * bodies with the shared Json options. Only the two login methods write tokens back to the store.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Minevo.Apps.ApiClient;

/// <summary>
/// Typed client of the school API. Every request carries the stored bearer token; a non-2xx answer
/// throws <see cref="HttpRequestException"/> with the server's message and status code.
/// </summary>
public sealed class MinevoApiClient
{
    /// <summary>
    /// Web defaults write camelCase property names and read case-insensitively, and nulls in bodies
    /// are still written as JSON null. The enum converter sends enums by name, so
    /// UpsertJournalSlotAsync sends DayOfWeek as "Monday" rather than 1. The field is public so
    /// other code can read API JSON with identical settings.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly HttpClient _http;
    /// <summary>
    /// Read before every request and written only by LoginAsync and LoginWithCodeAsync.
    /// </summary>
    private readonly ITokenStore _tokens;
    /// <summary>
    /// Not readonly because SetBaseUrl replaces it. WithSlash always gives it a trailing slash.
    /// </summary>
    private Uri _base;

    public MinevoApiClient(HttpClient http, ITokenStore tokens)
    {
        _http = http;
        _tokens = tokens;
        // Prefers the base address already set on the HttpClient, and falls back to the BaseUrl of
        // a fresh MinevoApiOptions when there is none.
        _base = WithSlash(http.BaseAddress?.ToString() ?? new MinevoApiOptions().BaseUrl);
    }

    /// <summary>
    /// The trailing slash makes relative paths append rather than replace the last segment. With a
    /// base ending in "/school/", "api/v1/me" resolves to ".../school/api/v1/me". With a base
    /// ending in "/school" and no slash, it would resolve to ".../api/v1/me".
    /// </summary>
    private static Uri WithSlash(string url) => new(url.EndsWith('/') ? url : url + "/");

    // ---- plumbing ----

    private async Task<HttpResponseMessage?> SendAsync(HttpMethod method, string path, object? body, CancellationToken ct, bool nullOn404 = false)
    {
        // Relative paths resolve under _base. A path starting with "/" would resolve from the host
        // root and drop the base's own path, which is why MediaUrl trims leading slashes.
        using var req = new HttpRequestMessage(method, new Uri(_base, path));
        // The token is fetched on every call, so a login or a cleared store takes effect on the
        // next request without rebuilding the client.
        var token = await _tokens.GetAccessTokenAsync();
        // With no stored token the request goes out without an Authorization header, which is the
        // case for a first login.
        if (!string.IsNullOrEmpty(token)) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // Serializing with body.GetType() uses the runtime type, so every property of an anonymous
        // body object is written. A null body sends no content, as in EndRecessAsync and
        // ApproveTeacherActivityAsync.
        if (body is not null) req.Content = JsonContent.Create(body, body.GetType(), options: Json);
        var res = await _http.SendAsync(req, ct);
        // On success the response is returned undisposed, and the caller owns it and wraps it in
        // using.
        if (res.IsSuccessStatusCode) return res;
        // A failed response is disposed here, whether the method then returns null or throws.
        using (res)
        {
            // Only callers that pass nullOn404 get null for a 404. Any other non-2xx status, or a
            // 404 without the flag, throws with StatusCode set so callers can branch on it.
            if (nullOn404 && res.StatusCode == HttpStatusCode.NotFound) return null;
            throw new HttpRequestException(await ErrorText(res, ct), null, res.StatusCode);
        }
    }

    /// <summary>
    /// Builds the exception text from the first non-blank string property among detail, title,
    /// error and message in a JSON object body. Without one it uses the status line. For example, a
    /// 400 with {"title":"Bad","detail":"Phone taken"} gives "Phone taken", and a 500 with an HTML
    /// body fails to parse and gives "500" followed by the reason phrase.
    /// </summary>
    private static async Task<string> ErrorText(HttpResponseMessage res, CancellationToken ct)
    {
        var fallback = $"{(int)res.StatusCode} {res.ReasonPhrase}";
        try
        {
            var text = await res.Content.ReadAsStringAsync(ct);
            if (string.IsNullOrWhiteSpace(text)) return fallback;
            using var doc = JsonDocument.Parse(text);
            // The array order sets priority: detail wins over title, title over error, error over
            // message. A root that is an array or a string skips every key and falls back.
            foreach (var key in new[] { "detail", "title", "error", "message" })
                if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                    doc.RootElement.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String &&
                    !string.IsNullOrWhiteSpace(v.GetString()))
                    return v.GetString()!;
        }
        catch (JsonException) { }
        // Only JSON parse errors are swallowed above. A failure while reading the body or a
        // cancellation still propagates.
        return fallback;
    }

    /// <summary>
    /// Turns every "nothing there" case into default instead of an error: a 404, a 204, or a blank
    /// body. Any other non-success status still throws from SendAsync.
    /// </summary>
    private async Task<T?> ReadAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        using var res = await SendAsync(method, path, body, ct, nullOn404: true);
        if (res is null || res.StatusCode == HttpStatusCode.NoContent) return default;
        var text = await res.Content.ReadAsStringAsync(ct);
        // A body that is the JSON literal null also deserializes to null. Malformed JSON throws
        // JsonException.
        return string.IsNullOrWhiteSpace(text) ? default : JsonSerializer.Deserialize<T>(text, Json);
    }

    private Task<T?> GetAsync<T>(string path, CancellationToken ct) => ReadAsync<T>(HttpMethod.Get, path, null, ct);

    /// <summary>
    /// Maps 404, 204, empty and null bodies to an empty list, so list callers never get null.
    /// </summary>
    private async Task<List<T>> GetListAsync<T>(string path, CancellationToken ct) =>
        await GetAsync<List<T>>(path, ct) ?? new List<T>();

    /// <summary>
    /// For calls whose answer is mandatory. Each of ReadAsync's empty cases becomes an
    /// HttpRequestException with status NotFound, even when the server actually answered 204.
    /// </summary>
    private async Task<T> RequireAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct) =>
        await ReadAsync<T>(method, path, body, ct) ?? throw new HttpRequestException($"Empty answer from {path}", null, HttpStatusCode.NotFound);

    /// <summary>
    /// Sends the request and disposes the response at once without reading the body. Any non-2xx
    /// status, 404 included, throws.
    /// </summary>
    private async Task CallAsync(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        using var res = await SendAsync(method, path, body, ct);
    }

    /// <summary>
    /// Formats one query value. Null becomes empty and DateOnly becomes yyyy-MM-dd. Other values
    /// use the invariant culture, so 1.5m stays "1.5" on a device whose locale uses a decimal
    /// comma. The result is then percent-encoded, so "a b" becomes "a%20b".
    /// </summary>
    private static string Q(object? v) => Uri.EscapeDataString(v switch
    {
        null => "",
        DateOnly d => d.ToString("yyyy-MM-dd"),
        _ => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "",
    });

    /// <summary>
    /// Drops pairs whose value is null, so optional filters are left out entirely, and returns the
    /// bare path when nothing remains. An empty string is not null and is still sent, as "q=". For
    /// example, grade 3, subject "math", kind "video", skip 0 and take 20 give
    /// "api/v1/teacher/library/items?grade=3&amp;subject=math&amp;kind=video&amp;skip=0&amp;take=20".
    /// Keys are not escaped.
    /// </summary>
    private static string Query(string path, params (string Key, object? Value)[] args)
    {
        var parts = args.Where(a => a.Value is not null).Select(a => $"{a.Key}={Q(a.Value)}").ToList();
        return parts.Count == 0 ? path : path + "?" + string.Join("&", parts);
    }

    // ---- sign-in, base address, media, reports ----

    public async Task<LoginResponse> LoginAsync(string phone, string password, CancellationToken ct = default)
    {
        // Any error throws from RequireAsync before SetTokensAsync runs, so a failed login leaves
        // stored tokens unchanged. On success the tokens and Me are saved before returning, so the
        // next call is authenticated.
        var r = await RequireAsync<LoginResponse>(HttpMethod.Post, "api/v1/auth/login", new { phone, password }, ct);
        await _tokens.SetTokensAsync(r.AccessToken, r.RefreshToken, r.Me);
        return r;
    }

    public async Task<LoginResponse> LoginWithCodeAsync(string code, CancellationToken ct = default)
    {
        // Same flow as LoginAsync, but with a single code in place of phone and password.
        var r = await RequireAsync<LoginResponse>(HttpMethod.Post, "api/v1/auth/login-code", new { code }, ct);
        await _tokens.SetTokensAsync(r.AccessToken, r.RefreshToken, r.Me);
        return r;
    }

    /// <summary>
    /// Returns null on a 404 or an empty body rather than throwing.
    /// </summary>
    public Task<MeDto?> GetMeAsync(CancellationToken ct = default) => GetAsync<MeDto>("api/v1/me", ct);

    /// <summary>Changes the base of this instance only; HttpClient.BaseAddress stays as registered.</summary>
    public void SetBaseUrl(string baseUrl) => _base = WithSlash(baseUrl);

    /// <summary>http(s) and data: values pass unchanged; a path is made absolute against the base.</summary>
    public string MediaUrl(string? pathOrUrl)
    {
        // Null becomes empty, which resolves to the base address itself.
        var p = (pathOrUrl ?? "").Trim();
        // Absolute http(s) addresses and inline data URLs, such as those from
        // GetStudentPhotoDataUrlAsync, are returned trimmed but otherwise unchanged.
        if (p.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            p.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
            p.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            return p;
        // Leading slashes are removed so the result stays under the base's own path. With a base
        // ending in "/app/", "/media/a.png" gives ".../app/media/a.png" instead of a root-relative
        // address.
        return new Uri(_base, p.TrimStart('/')).ToString();
    }

    /// <summary>School year and term of today: September–December T1, January–March T2, then T3.</summary>
    public static string DefaultTermKey()
    {
        // Uses the device's local date.
        var today = DateTime.Today;
        // The school year starts in September, so months 1–8 belong to the year that began in the
        // previous calendar year.
        var year = today.Month >= 9 ? today.Year : today.Year - 1;
        // For calendar year Y: month 10 gives "Y-(Y+1)-T1", month 2 gives "(Y-1)-Y-T2", and months
        // 4 to 8 give "(Y-1)-Y-T3".
        var term = today.Month >= 9 ? 1 : today.Month <= 3 ? 2 : 3;
        return $"{year}-{year + 1}-T{term}";
    }

    public async Task<string> GetReportHtmlAsync(string relativePath, CancellationToken ct = default)
    {
        // relativePath resolves against _base like any API path. Without nullOn404, SendAsync
        // either returns a response or throws, so res is never null on the next line.
        using var res = await SendAsync(HttpMethod.Get, relativePath, null, ct);
        return await res!.Content.ReadAsStringAsync(ct);
    }

    public async Task<string?> GetStudentPhotoDataUrlAsync(Guid studentId, CancellationToken ct = default)
    {
        // A 404 is treated as "no photo" and yields null instead of throwing.
        using var res = await SendAsync(HttpMethod.Get, $"api/v1/students/{studentId}/photo", null, ct, nullOn404: true);
        if (res is null) return null;
        var bytes = await res.Content.ReadAsByteArrayAsync(ct);
        // An empty body also counts as no photo.
        if (bytes.Length == 0) return null;
        // Falls back to image/png when the response has no Content-Type.
        var mime = res.Content.Headers.ContentType?.MediaType ?? "image/png";
        // Returning an inline data URL lets the image be shown without a second request carrying
        // the token. MediaUrl passes such values through unchanged.
        return $"data:{mime};base64,{Convert.ToBase64String(bytes)}";
    }

    public async Task<(byte[] Bytes, string? Mime, string? FileName)> GetCurriculumMediaAsync(Guid mediaId, CancellationToken ct = default)
    {
        // Unlike the photo download, a 404 here throws.
        using var res = await SendAsync(HttpMethod.Get, $"api/v1/curriculum/media/{mediaId}/file", null, ct);
        var bytes = await res!.Content.ReadAsByteArrayAsync(ct);
        var cd = res.Content.Headers.ContentDisposition;
        // The encoded FileNameStar is preferred over FileName, and surrounding quotes are trimmed.
        // Mime and FileName are null when the matching headers are absent.
        return (bytes, res.Content.Headers.ContentType?.MediaType, (cd?.FileNameStar ?? cd?.FileName)?.Trim('"'));
    }

    // ---- used by several apps ----

    public Task<List<StudentDto>> GetStudentsAsync(CancellationToken ct = default) => GetListAsync<StudentDto>("api/v1/students", ct);

    public Task<List<ClassRoomDto>> GetClassesAsync(CancellationToken ct = default) => GetListAsync<ClassRoomDto>("api/v1/classes", ct);

    public Task<List<NotificationDto>> GetMyNotificationsAsync(CancellationToken ct = default) =>
        GetListAsync<NotificationDto>("api/v1/notifications/me", ct);

    public Task<List<GuardianDto>> GetGuardiansAsync(Guid studentId, CancellationToken ct = default) =>
        GetListAsync<GuardianDto>($"api/v1/students/{studentId}/guardians", ct);

    /// <summary>
    /// Never returns null. A 404 or an empty answer becomes an empty day for the requested student
    /// and date.
    /// </summary>
    public async Task<ChildDayDto> GetChildDayAsync(Guid studentId, DateOnly date, CancellationToken ct = default) =>
        await GetAsync<ChildDayDto>(Query($"api/v1/students/{studentId}/day", ("date", date)), ct)
        ?? new ChildDayDto(studentId, date, new List<ChildDayEventDto>());

    /// <summary>
    /// Null when the server answers 404 or with an empty body.
    /// </summary>
    public Task<MonthAttendanceDto?> GetMonthAttendanceAsync(Guid studentId, int year, int month, CancellationToken ct = default) =>
        GetAsync<MonthAttendanceDto>(Query($"api/v1/students/{studentId}/attendance/month", ("year", year), ("month", month)), ct);

    public Task<WeeklyScheduleDto?> GetChildScheduleAsync(Guid studentId, CancellationToken ct = default) =>
        GetAsync<WeeklyScheduleDto>($"api/v1/students/{studentId}/schedule", ct);

    public Task<List<MeetingRequestDto>> GetMeetingsAsync(CancellationToken ct = default) =>
        GetListAsync<MeetingRequestDto>("api/v1/meetings", ct);

    public Task<List<NotebookInboxItemDto>> GetNotebookInboxAsync(CancellationToken ct = default) =>
        GetListAsync<NotebookInboxItemDto>("api/v1/notebook/inbox", ct);

    public Task<List<NotebookMessageDto>> GetNotebookAsync(Guid studentId, CancellationToken ct = default) =>
        GetListAsync<NotebookMessageDto>($"api/v1/notebook/{studentId}", ct);

    /// <summary>
    /// asAnnouncement goes out as isImportant. A null to is still sent, as JSON null.
    /// </summary>
    public Task SendNotebookAsync(Guid studentId, string title, string body, bool asAnnouncement = false, string? to = null, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, $"api/v1/notebook/{studentId}", new { title, body, isImportant = asAnnouncement, to }, ct);

    // ---- parent ----

    public Task<ChildDayProgressDto?> GetChildDayProgressAsync(Guid studentId, CancellationToken ct = default) =>
        GetAsync<ChildDayProgressDto>($"api/v1/students/{studentId}/day-progress", ct);

    /// <summary>
    /// Without a student the call uses "api/v1/homework", the same path GetHomeworkAsync reads as
    /// HomeworkDto. Here it is read as ParentHomeworkDto.
    /// </summary>
    public Task<List<ParentHomeworkDto>> GetMyHomeworkAsync(Guid? studentId = null, CancellationToken ct = default) =>
        GetListAsync<ParentHomeworkDto>(studentId is null ? "api/v1/homework" : $"api/v1/students/{studentId}/homework", ct);

    public Task<ParentStudentAcademicsDto?> GetChildAcademicsAsync(Guid studentId, CancellationToken ct = default) =>
        GetAsync<ParentStudentAcademicsDto>($"api/v1/students/{studentId}/academics", ct);

    public Task<ClassSeatingDto?> GetChildSeatingAsync(Guid studentId, CancellationToken ct = default) =>
        GetAsync<ClassSeatingDto>($"api/v1/students/{studentId}/seating", ct);

    /// <summary>
    /// The DateOnly in the body is written by System.Text.Json as yyyy-MM-dd.
    /// </summary>
    public Task CreateMeetingAsync(Guid studentId, DateOnly preferredDate, string preferredTime, string? note, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/meetings", new { studentId, preferredDate, preferredTime, note }, ct);

    /// <summary>
    /// A null classRoomId leaves the filter out of the query.
    /// </summary>
    public Task<List<FamilyCatalogSubjectDto>> GetFamilyLessonCatalogAsync(Guid? classRoomId, CancellationToken ct = default) =>
        GetListAsync<FamilyCatalogSubjectDto>(Query("api/v1/curriculum/family-catalog", ("classRoomId", classRoomId)), ct);

    /// <summary>
    /// The answer is mandatory, so an empty or 404 reply throws. All twelve fields are always sent,
    /// nulls included. By default hintLevel is 1 and allowFinal is false.
    /// </summary>
    public Task<AiDraftDto> ParentAiAsync(string action, string question, Guid? studentId, Guid? classRoomId,
        Guid? homeworkId = null, string? subject = null, string? lessonTitle = null, Guid? teacherLessonId = null,
        string? phase = null, bool allowFinal = false, int hintLevel = 1, Guid? curriculumLessonId = null,
        CancellationToken ct = default) =>
        RequireAsync<AiDraftDto>(HttpMethod.Post, "api/v1/ai/parent", new
        {
            action, question, studentId, classRoomId, homeworkId, subject, lessonTitle, teacherLessonId,
            phase, allowFinal, hintLevel, curriculumLessonId,
        }, ct);

    /// <summary>
    /// yearCode goes out as year.
    /// </summary>
    public Task<List<StudentLibrarySubjectDto>> GetStudentLibrarySubjectsAsync(Guid studentId, string yearCode, CancellationToken ct = default) =>
        GetListAsync<StudentLibrarySubjectDto>(Query($"api/v1/students/{studentId}/library/subjects", ("year", yearCode)), ct);

    /// <summary>
    /// A null subject or contentKind is omitted. contentKind goes out as kind.
    /// </summary>
    public Task<List<StudentLibraryItemDto>> GetStudentLibraryItemsAsync(Guid studentId, string yearCode, string? subject = null, string? contentKind = null, CancellationToken ct = default) =>
        GetListAsync<StudentLibraryItemDto>(Query($"api/v1/students/{studentId}/library/items",
            ("year", yearCode), ("subject", subject), ("kind", contentKind)), ct);

    // ---- supervisor ----

    public Task<SupervisorProfileDto?> GetSupervisorProfileAsync(CancellationToken ct = default) =>
        GetAsync<SupervisorProfileDto>("api/v1/supervisor/profile", ct);

    public Task<List<SupervisorRosterClassDto>> GetSupervisorRosterAsync(CancellationToken ct = default) =>
        GetListAsync<SupervisorRosterClassDto>("api/v1/supervisor/roster", ct);

    /// <summary>
    /// Dates go out as yyyy-MM-dd. classRoomId is sent under the key classId, and both optional
    /// filters are omitted when null.
    /// </summary>
    public Task<SupervisorStatsDto?> GetSupervisorStatsAsync(DateOnly from, DateOnly to, Guid? classRoomId = null, Guid? studentId = null, CancellationToken ct = default) =>
        GetAsync<SupervisorStatsDto>(Query("api/v1/supervisor/stats",
            ("from", from), ("to", to), ("classId", classRoomId), ("studentId", studentId)), ct);

    /// <summary>
    /// Uses PUT, and the reply body is ignored.
    /// </summary>
    public Task ChangeSupervisorCodeAsync(string newCode, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Put, "api/v1/supervisor/code", new { newCode }, ct);

    public Task<SupervisorTodayDto?> GetSupervisorTodayAsync(CancellationToken ct = default) =>
        GetAsync<SupervisorTodayDto>("api/v1/supervisor/today", ct);

    /// <summary>
    /// An empty query is still sent as "q=", because only null values are dropped.
    /// </summary>
    public Task<List<SupervisorStudentHitDto>> SearchSupervisorStudentsAsync(string query, CancellationToken ct = default) =>
        GetListAsync<SupervisorStudentHitDto>(Query("api/v1/supervisor/students", ("q", query)), ct);

    /// <summary>
    /// action is passed through as given; this method does not check its value.
    /// </summary>
    public Task SupervisorGateAsync(Guid studentId, string action, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/supervisor/gate", new { studentId, action }, ct);

    public Task SaveStudyHallAsync(Guid classRoomId, int present, int absent, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/supervisor/study-hall", new { classRoomId, present, absent }, ct);

    public Task<SupervisorPickupLookupDto?> GetSupervisorPickupAsync(Guid studentId, CancellationToken ct = default) =>
        GetAsync<SupervisorPickupLookupDto>($"api/v1/supervisor/pickup/{studentId}", ct);

    public Task SaveParentVisitAsync(Guid studentId, string action, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/supervisor/parent-visits", new { studentId, action }, ct);

    public Task<List<SupervisorNoteDto>> GetSupervisorNotesAsync(CancellationToken ct = default) =>
        GetListAsync<SupervisorNoteDto>("api/v1/supervisor/notes", ct);

    public Task AddSupervisorNoteAsync(Guid studentId, string kind, string body, bool needsFollowUp, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/supervisor/notes", new { studentId, kind, body, needsFollowUp }, ct);

    public Task<RecessStateDto?> GetRecessAsync(CancellationToken ct = default) =>
        GetAsync<RecessStateDto>("api/v1/supervisor/recess", ct);

    /// <summary>
    /// Reads through ReadAsync rather than RequireAsync, so a 404 or an empty reply gives null
    /// instead of throwing.
    /// </summary>
    public Task<RecessStateDto?> StartRecessAsync(string yardName, int headcount, CancellationToken ct = default) =>
        ReadAsync<RecessStateDto>(HttpMethod.Post, "api/v1/supervisor/recess/start", new { yardName, headcount }, ct);

    /// <summary>
    /// Sends no body.
    /// </summary>
    public Task EndRecessAsync(CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/supervisor/recess/end", null, ct);

    /// <summary>
    /// Optional studentId and note are sent as JSON null when absent.
    /// </summary>
    public Task AddRecessIssueAsync(string kind, string? note, Guid? studentId = null, bool serious = false, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/supervisor/recess/issues", new { kind, note, studentId, serious }, ct);

    // ---- teacher: attendance ----

    public Task<List<StudentAttendanceDto>> GetClassAttendanceTodayAsync(Guid classRoomId, CancellationToken ct = default) =>
        GetListAsync<StudentAttendanceDto>($"api/v1/classes/{classRoomId}/attendance/today", ct);

    /// <summary>
    /// method defaults to "Qr". The attendance row in the reply is required, so an empty reply
    /// throws with NotFound.
    /// </summary>
    public Task<StudentAttendanceDto> CheckInAsync(Guid studentId, string method = "Qr", bool late = false, CancellationToken ct = default) =>
        RequireAsync<StudentAttendanceDto>(HttpMethod.Post, "api/v1/attendance/check-in", new { studentId, method, late }, ct);

    public Task CheckOutAsync(Guid studentId, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/attendance/check-out", new { studentId }, ct);

    public Task MarkAbsenceAsync(Guid studentId, string reason, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/attendance/absence", new { studentId, reason }, ct);

    public Task RecordMealAsync(Guid studentId, string mealType, string method, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/meals", new { studentId, mealType, method }, ct);

    public Task PostChildDayEventAsync(Guid studentId, string type, string title, string? body, string iconKey, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, $"api/v1/students/{studentId}/day/events", new { type, title, body, iconKey }, ct);

    /// <summary>
    /// A POST read through ReadAsync, so a 404 reply returns null rather than throwing. A null
    /// classRoomId is still sent in the body.
    /// </summary>
    public Task<QrResolveResult?> ResolveAttendanceQrAsync(string code, Guid? classRoomId = null, CancellationToken ct = default) =>
        ReadAsync<QrResolveResult>(HttpMethod.Post, "api/v1/attendance/qr/resolve", new { code, classRoomId }, ct);

    // ---- teacher: homework and grades ----

    public Task<List<HomeworkDto>> GetHomeworkAsync(CancellationToken ct = default) => GetListAsync<HomeworkDto>("api/v1/homework", ct);

    public Task CreateHomeworkAsync(Guid classRoomId, string title, string instructions, Guid? studentId = null, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/homework", new { classRoomId, title, instructions, studentId }, ct);

    /// <summary>
    /// A null termKey omits the term parameter. DefaultTermKey produces keys of the "YYYY-YYYY-Tn"
    /// shape.
    /// </summary>
    public Task<GradeBookDto?> GetGradeBookAsync(Guid classRoomId, string? termKey = null, CancellationToken ct = default) =>
        GetAsync<GradeBookDto>(Query($"api/v1/classes/{classRoomId}/gradebook", ("term", termKey)), ct);

    /// <summary>
    /// The class and student are identified in the path. Null scores and a null termKey are sent as
    /// JSON null.
    /// </summary>
    public Task UpsertGradeEntryAsync(Guid classRoomId, Guid studentId, decimal? quizScore, decimal? examScore, string? termKey = null, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Put, $"api/v1/classes/{classRoomId}/gradebook/{studentId}", new { quizScore, examScore, termKey }, ct);

    // ---- teacher: monitoring ----

    public Task<ClassMonitoringBoardDto?> GetClassMonitoringAsync(Guid classRoomId, string? termKey = null, CancellationToken ct = default) =>
        GetAsync<ClassMonitoringBoardDto>(Query($"api/v1/classes/{classRoomId}/monitoring", ("term", termKey)), ct);

    /// <summary>
    /// delta is sent as given, sign included.
    /// </summary>
    public Task RecordMonitoringPointAsync(Guid classRoomId, Guid studentId, Guid itemId, int delta, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, $"api/v1/classes/{classRoomId}/monitoring/points", new { studentId, itemId, delta }, ct);

    public Task<ContinuousMonitoringSettingsDto?> GetMonitoringSettingsAsync(CancellationToken ct = default) =>
        GetAsync<ContinuousMonitoringSettingsDto>("api/v1/monitoring/settings", ct);

    /// <summary>
    /// The whole record is PUT, with property names camelCased by the Web defaults, for example
    /// baseMark and maxMark.
    /// </summary>
    public Task SaveMonitoringSettingsAsync(ContinuousMonitoringSettingsDto settings, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Put, "api/v1/monitoring/settings", settings, ct);

    public Task<List<MonitoringItemDto>> GetMonitoringItemsAsync(CancellationToken ct = default) =>
        GetListAsync<MonitoringItemDto>("api/v1/monitoring/items", ct);

    /// <summary>
    /// A null id creates the item with POST to the collection. Otherwise the same body is PUT to
    /// that item's path.
    /// </summary>
    public Task SaveMonitoringItemAsync(Guid? id, string titleAr, string positiveLabelAr, string negativeLabelAr, CancellationToken ct = default) =>
        id is null
            ? CallAsync(HttpMethod.Post, "api/v1/monitoring/items", new { titleAr, positiveLabelAr, negativeLabelAr }, ct)
            : CallAsync(HttpMethod.Put, $"api/v1/monitoring/items/{id}", new { titleAr, positiveLabelAr, negativeLabelAr }, ct);

    /// <summary>
    /// Sends no body, and any failure, a 404 included, throws.
    /// </summary>
    public Task DeleteMonitoringItemAsync(Guid id, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Delete, $"api/v1/monitoring/items/{id}", null, ct);

    // ---- teacher: journal ----

    public Task<List<TeacherSessionTypeDto>> GetSessionTypesAsync(CancellationToken ct = default) =>
        GetListAsync<TeacherSessionTypeDto>("api/v1/journal/session-types", ct);

    public Task CreateSessionTypeAsync(string code, string labelAr, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/journal/session-types", new { code, labelAr }, ct);

    /// <summary>
    /// weekStart goes out as start in yyyy-MM-dd. Nothing here checks which weekday it is.
    /// </summary>
    public Task<TeacherJournalWeekDto?> GetJournalWeekAsync(DateOnly weekStart, CancellationToken ct = default) =>
        GetAsync<TeacherJournalWeekDto>(Query("api/v1/journal/week", ("start", weekStart)), ct);

    public Task<TeacherDayPlanDto?> GetJournalDayPlanAsync(DateOnly date, CancellationToken ct = default) =>
        GetAsync<TeacherDayPlanDto>(Query("api/v1/journal/day", ("date", date)), ct);

    /// <summary>
    /// dayOfWeek is sent by name through the enum converter. By default the slot is recurring with
    /// a null calendarDate.
    /// </summary>
    public Task UpsertJournalSlotAsync(DayOfWeek dayOfWeek, int periodNumber, string sessionType, Guid? classRoomId,
        bool isRecurring = true, DateOnly? calendarDate = null, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Put, "api/v1/journal/slots",
            new { dayOfWeek, periodNumber, sessionType, classRoomId, isRecurring, calendarDate }, ct);

    // ---- teacher: seating, meetings, absence ----

    public Task<ClassSeatingDto?> GetClassSeatingAsync(Guid classRoomId, CancellationToken ct = default) =>
        GetAsync<ClassSeatingDto>($"api/v1/classes/{classRoomId}/seating", ct);

    /// <summary>
    /// Returns the layout from the reply, or null on a 404 or an empty answer.
    /// </summary>
    public Task<ClassSeatingDto?> SaveClassSeatingAsync(Guid classRoomId, int rowCount, int tableCount, int seatsPerTable,
        List<SeatAssignmentWrite> seats, CancellationToken ct = default) =>
        ReadAsync<ClassSeatingDto>(HttpMethod.Put, $"api/v1/classes/{classRoomId}/seating",
            new { rowCount, tableCount, seatsPerTable, seats }, ct);

    /// <summary>
    /// status is passed through as given, and staffReply may be null.
    /// </summary>
    public Task RespondMeetingAsync(Guid meetingId, string status, string? staffReply, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, $"api/v1/meetings/{meetingId}/respond", new { status, staffReply }, ct);

    /// <summary>
    /// A null classRoomId is still sent, as JSON null.
    /// </summary>
    public Task NotifyTeacherAbsenceAsync(DateOnly date, string reason, Guid? classRoomId, CancellationToken ct = default) =>
        CallAsync(HttpMethod.Post, "api/v1/teacher-absences", new { date, reason, classRoomId }, ct);

    // ---- teacher: AI ----

    public Task<AiDraftDto> TeacherAiAsync(string action, string prompt, Guid? studentId, Guid? classRoomId, CancellationToken ct = default) =>
        RequireAsync<AiDraftDto>(HttpMethod.Post, "api/v1/ai/teacher", new { action, prompt, studentId, classRoomId }, ct);

    /// <summary>
    /// yearCode goes out as year.
    /// </summary>
    public Task<List<CurriculumLessonListDto>> GetCurriculumLibraryAsync(string yearCode, CancellationToken ct = default) =>
        GetListAsync<CurriculumLessonListDto>(Query("api/v1/curriculum/lessons", ("year", yearCode)), ct);

    /// <summary>
    /// The generated draft is required in the reply, so an empty answer throws.
    /// </summary>
    public Task<ActivityDraftDto> GenerateTeacherActivityAsync(Guid lessonId, string activityType, string difficulty,
        int questionCount, int durationMinutes, Guid? classRoomId, CancellationToken ct = default) =>
        RequireAsync<ActivityDraftDto>(HttpMethod.Post, "api/v1/ai/activities/generate",
            new { lessonId, activityType, difficulty, questionCount, durationMinutes, classRoomId }, ct);

    /// <summary>
    /// Sends the full title, instructions and question list, and requires the updated draft back.
    /// </summary>
    public Task<ActivityDraftDto> UpdateTeacherActivityAsync(Guid draftId, string title, string instructions,
        List<ActivityQuestionDto> questions, CancellationToken ct = default) =>
        RequireAsync<ActivityDraftDto>(HttpMethod.Put, $"api/v1/ai/activities/{draftId}", new { title, instructions, questions }, ct);

    /// <summary>
    /// Sends no body and requires the approved draft back.
    /// </summary>
    public Task<ActivityDraftDto> ApproveTeacherActivityAsync(Guid draftId, CancellationToken ct = default) =>
        RequireAsync<ActivityDraftDto>(HttpMethod.Post, $"api/v1/ai/activities/{draftId}/approve", null, ct);

    // ---- teacher: curriculum library and learning ----

    public Task<TeacherLibraryScopeDto?> GetTeacherLibraryScopeAsync(CancellationToken ct = default) =>
        GetAsync<TeacherLibraryScopeDto>("api/v1/teacher/library/scope", ct);

    public Task<CurriculumBrowseTreeDto?> GetTeacherLibraryBrowseTreeAsync(CancellationToken ct = default) =>
        GetAsync<CurriculumBrowseTreeDto>("api/v1/teacher/library/tree", ct);

    /// <summary>
    /// Paging defaults to skip 0 and take 20. With take 20, the second page uses skip 20.
    /// </summary>
    public Task<CurriculumBrowseItemsDto?> GetTeacherLibraryBrowseItemsAsync(int gradeLevel, string subjectCode, string kind,
        int skip = 0, int take = 20, CancellationToken ct = default) =>
        GetAsync<CurriculumBrowseItemsDto>(Query("api/v1/teacher/library/items",
            ("grade", gradeLevel), ("subject", subjectCode), ("kind", kind), ("skip", skip), ("take", take)), ct);

    /// <summary>
    /// A null gradeLevel omits grade, while an empty query is still sent as "q=".
    /// </summary>
    public Task<CurriculumBrowseItemsDto?> SearchTeacherLibraryAsync(string query, int? gradeLevel = null, int skip = 0, int take = 20, CancellationToken ct = default) =>
        GetAsync<CurriculumBrowseItemsDto>(Query("api/v1/teacher/library/search",
            ("q", query), ("grade", gradeLevel), ("skip", skip), ("take", take)), ct);

    /// <summary>
    /// The reply is required. Only its two flags are returned, as a tuple.
    /// </summary>
    public async Task<(bool Created, bool Already)> AssignLibraryToClassAsync(Guid classRoomId, Guid lessonId, Guid? contentId, CancellationToken ct = default)
    {
        var r = await RequireAsync<AssignResult>(HttpMethod.Post, "api/v1/teacher/library/assign", new { classRoomId, lessonId, contentId }, ct);
        return (r.Created, r.Already);
    }

    /// <summary>
    /// Private shape used only to read the assign reply.
    /// </summary>
    private sealed record AssignResult(bool Created, bool Already);

    /// <summary>
    /// Unlike the other methods, ct has no default here, so callers must pass one.
    /// </summary>
    public Task<List<LearningInsightDto>> GetLearningInsightsAsync(Guid studentId, CancellationToken ct) =>
        GetListAsync<LearningInsightDto>($"api/v1/students/{studentId}/insights", ct);
}

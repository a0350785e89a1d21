// Part of the SchoolApi stand-in (the school's API server): the Teacher app's attendance and people jobs (check-in/out, absence, meals, day events, QR, homework, meetings, absence notice, assistant).
using System.Globalization;
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class TeacherAttendanceEndpoints
{
    record PupilAct(Guid StudentId, string? Method, bool Late, string? Reason, string? MealType);
    record DayEventWrite(string? Type, string? Title, string? Body, string? IconKey);
    record QrWrite(string? Code, Guid? ClassRoomId);
    record HomeworkWrite(Guid ClassRoomId, string? Title, string? Instructions, Guid? StudentId);
    record MeetingReply(string? Status, string? StaffReply);
    record AbsenceWrite(DateOnly Date, string? Reason, Guid? ClassRoomId);
    record TeacherAi(string? Action, string? Prompt, Guid? StudentId, Guid? ClassRoomId);

    static readonly CultureInfo Ar = new("ar-DZ");

    /// <summary>A pupil the signed-in staff member may act on (parents act on no one here).</summary>
    static Pupil? Acting(HttpContext ctx, State s, Guid id) => ctx.Me().Is("Parent") ? null : s.VisiblePupil(ctx.Me(), id);

    public static StudentAttendanceDto Dto(Attendance a) => new(a.StudentId, a.Status, a.CheckInAt, a.CheckOutAt);

    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/classes/{id:guid}/attendance/today", (Guid id, HttpContext ctx, State s) =>
            s.VisibleClass(ctx.Me(), id) is null ? Api.NotFound("القسم غير موجود")
            : Results.Ok(s.InClass(id).Select(p => s.AttendanceOn(p.Id, State.Today)).Where(a => a is { Status: not "" }).Select(a => Dto(a!)).ToList()));

        api.MapPost("/attendance/check-in", (PupilAct b, HttpContext ctx, State s) =>
        {
            if (Acting(ctx, s, b.StudentId) is not { } p) return Api.NotFound("التلميذ غير موجود");
            var a = s.TodayRecord(p.Id);
            var wasIn = a.Status is "Present" or "Late";
            a.Status = b.Late ? "Late" : a.Status == "Late" ? "Late" : "Present";
            a.Method = b.Method ?? "Qr"; a.Reason = null; a.Gate = "";
            a.CheckInAt ??= DateTimeOffset.Now; a.CheckOutAt = null;
            if (!wasIn)
            {
                var title = a.Status == "Late" ? "دخول القسم (متأخر)" : "دخول القسم";
                s.AddEvent(p.Id, "Entered", title, null, "enter");
                s.NotifyParents(p.Id, a.Status == "Late" ? "late" : "entered", title, $"{p.FirstName}: {title} على الساعة {DateTime.Now:HH:mm}.");
            }
            return Results.Ok(Dto(a));
        });

        api.MapPost("/attendance/check-out", (PupilAct b, HttpContext ctx, State s) =>
        {
            if (Acting(ctx, s, b.StudentId) is not { } p) return Api.NotFound("التلميذ غير موجود");
            var a = s.TodayRecord(p.Id);
            if (a.Status == "") a.Status = "Present";
            a.CheckOutAt = DateTimeOffset.Now; a.Gate = "out";
            return Results.Ok(Dto(a));
        });

        api.MapPost("/attendance/absence", (PupilAct b, HttpContext ctx, State s) =>
        {
            if (Acting(ctx, s, b.StudentId) is not { } p) return Api.NotFound("التلميذ غير موجود");
            var a = s.TodayRecord(p.Id);
            a.Status = "Absent"; a.Reason = b.Reason; a.CheckInAt = a.CheckOutAt = null; a.Gate = "";
            s.NotifyParents(p.Id, "absent", "غياب", $"سُجّل غياب {p.FirstName} اليوم ({b.Reason ?? "غياب"}).");
            return Results.Ok(Dto(a));
        });

        api.MapPost("/meals", (PupilAct b, HttpContext ctx, State s) =>
        {
            if (Acting(ctx, s, b.StudentId) is not { } p) return Api.NotFound("التلميذ غير موجود");
            s.TodayRecord(p.Id).MealAt = DateTimeOffset.Now;
            return Results.Ok();
        });

        // Events a parent follows: leaving, the canteen, a medical note; a bathroom trip only goes into the day.
        api.MapPost("/students/{id:guid}/day/events", (Guid id, DayEventWrite b, HttpContext ctx, State s) =>
        {
            if (Acting(ctx, s, id) is not { } p) return Api.NotFound("التلميذ غير موجود");
            if (string.IsNullOrWhiteSpace(b.Type) || string.IsNullOrWhiteSpace(b.Title)) return Api.Bad("نوع الحدث وعنوانه مطلوبان");
            s.AddEvent(id, b.Type, b.Title, b.Body, b.IconKey ?? "");
            var key = b.Type switch { "Exited" => "exited", "Meal" => "meal", "Note" => b.IconKey == "health" ? "health" : "note", _ => null };
            if (key is not null) s.NotifyParents(id, key, b.Title, $"{p.FirstName}: {b.Title}{(b.Body is null ? "" : " — " + b.Body)} ({DateTime.Now:HH:mm})");
            return Results.Ok();
        });

        // A class card, a pupil card or a staff card, within what the signed-in user may see.
        api.MapPost("/attendance/qr/resolve", (QrWrite b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            var code = (b.Code ?? "").Trim();
            bool Same(string? x) => string.Equals(x, code, StringComparison.OrdinalIgnoreCase);
            if (s.ClassesOf(u).FirstOrDefault(c => Same(c.QrCode)) is { } cls)
                return Results.Ok(new QrResolveResult("Class", cls.QrCode, null, null, cls.Id, cls.Name, null, null,
                    s.InClass(cls.Id).Select(p => new QrResolveRosterStudentDto(p.Id, p.FirstName, p.LastName,
                        s.AttendanceOn(p.Id, State.Today) is { Status: not "" } a ? a.Status : "None", s.Dto(p).PhotoUrl,
                        p.Guardians.FirstOrDefault() is { } g ? $"{g.FirstName} {g.LastName}" : null)).ToList()));
            if (s.StudentsOf(u).FirstOrDefault(p => Same(p.QrCode)) is { } pupil)
                return Results.Ok(new QrResolveResult("Student", pupil.QrCode, pupil.Id, pupil.FullName, pupil.ClassId, s.ClassOf(pupil)?.Name));
            if (s.Users.FirstOrDefault(x => !x.Is("Parent") && Same(x.Code)) is { } staff)
                return Results.Ok(new QrResolveResult("Staff", code, StaffId: staff.Id, StaffName: staff.Name));
            return Api.NotFound("رمز غير معروف");
        });

        api.MapPost("/homework", (HomeworkWrite b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            if (u.Is("Parent") || s.VisibleClass(u, b.ClassRoomId) is not { } c) return Api.NotFound("القسم غير موجود");
            if (string.IsNullOrWhiteSpace(b.Title)) return Api.Bad("أدخل عنوان الواجب");
            if (b.StudentId is { } sid && s.Pupil(sid)?.ClassId != c.Id) return Api.NotFound("التلميذ ليس في هذا القسم");
            var due = State.Today.AddDays(1);
            while (!State.SchoolDay(due)) due = due.AddDays(1);
            var h = new Homework { ClassId = c.Id, StudentId = b.StudentId, Title = b.Title.Trim(), Instructions = (b.Instructions ?? b.Title).Trim(), AssignedOn = State.Today, DueOn = due };
            s.Homework.Add(h);
            foreach (var p in s.InClass(c.Id).Where(p => b.StudentId is null || p.Id == b.StudentId))
                s.NotifyParents(p.Id, "homework", $"واجب جديد: {h.Title}", $"{h.Instructions} — للتسليم يوم {due.ToString("dddd d MMMM", Ar)}.");
            return Results.Ok(new HomeworkDto(h.Id, h.ClassId, h.Title, h.Instructions, h.AssignedOn, h.DueOn));
        });

        api.MapPost("/meetings/{id:guid}/respond", (Guid id, MeetingReply b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            if (u.Is("Parent") || s.Meetings.FirstOrDefault(m => m.Id == id) is not { } m || s.VisiblePupil(u, m.StudentId) is not { } p)
                return Api.NotFound("الطلب غير موجود");
            if (b.Status is not ("Accepted" or "Declined")) return Api.Bad("الحالة يجب أن تكون Accepted أو Declined");
            m.Status = b.Status; m.Reply = b.StaffReply;
            s.Notify(m.ParentId, p.Id, "meeting", m.Status == "Accepted" ? "تم قبول موعدكم" : "اعتذار عن الموعد",
                $"{m.Date.ToString("dddd d MMMM", Ar)} {m.Time}: {b.StaffReply}");
            return Results.Ok();
        });

        // The notice goes to the parents of the given class (or of all the teacher's classes) and to the supervisors.
        api.MapPost("/teacher-absences", (AbsenceWrite b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            if (!u.Is("Teacher")) return Api.Err(403, "هذا الإجراء خاص بالمعلمين");
            var classes = b.ClassRoomId is { } cid ? s.ClassesOf(u).Where(c => c.Id == cid).ToList() : s.ClassesOf(u);
            if (classes.Count == 0) return Api.NotFound("القسم غير موجود");
            var reason = string.IsNullOrWhiteSpace(b.Reason) ? "ظرف طارئ" : b.Reason.Trim();
            s.TeacherAbsences.Add(new Absence(u.Id, b.Date, reason, b.ClassRoomId));
            var body = $"{u.Name} غائب(ة) يوم {b.Date.ToString("dddd d MMMM", Ar)} ({reason}) — القسم: {string.Join("، ", classes.Select(c => c.Name))}.";
            foreach (var p in classes.SelectMany(c => s.InClass(c.Id))) s.NotifyParents(p.Id, "teacher-absent", "غياب المعلم", body);
            foreach (var sup in s.Users.Where(x => x.Is("Supervisor"))) s.Notify(sup.Id, null, "teacher-absent", "غياب المعلم", body);
            return Results.Ok();
        });

        api.MapPost("/ai/teacher", (TeacherAi b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            var p = b.StudentId is { } sid ? s.VisiblePupil(u, sid) : null;
            var cls = b.ClassRoomId is { } cid ? s.VisibleClass(u, cid) : p is null ? null : s.ClassOf(p);
            return Results.Ok(new AiDraftDto(Guid.NewGuid(), b.Action ?? "notebook-draft", Ai.NotebookDraft(s, u, p, cls, b.Prompt), "Draft", p?.Id));
        });
    }
}

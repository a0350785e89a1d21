// Part of the SchoolApi stand-in (the school's API server): what only the Supervisor app asks (profile, roster, statistics, gate, field, notes, recess).
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class SupervisorEndpoints
{
    record CodeWrite(string? NewCode);
    record GateWrite(Guid StudentId, string? Action);
    record StudyHallWrite(Guid ClassRoomId, int Present, int Absent);
    record NoteWrite(Guid StudentId, string? Kind, string? Body, bool NeedsFollowUp);
    record RecessWrite(string? YardName, int Headcount);
    record IssueWrite(string? Kind, string? Note, Guid? StudentId, bool Serious);

    /// <summary>The supervisor's word for a pupil's day: none, present, late, absent, or after leaving out / leftearly.</summary>
    public static string Status(Attendance? a) =>
        a is null || a.Status == "" ? "none" : a.Status == "Absent" ? "absent" : a.Gate is "out" or "leftearly" ? a.Gate : a.Status == "Late" ? "late" : "present";

    static string IssueTitle(string kind) => kind switch
    {
        "absence" => "غياب في الساحة", "fight" => "شجار", "injury" => "إصابة", "behavior" => "سلوك", "help" => "طلب مساعدة", _ => kind,
    };

    static RecessStateDto Dto(Recess? r) => r is null ? new(null, null, 0, null, new()) : new(r.Id, r.Yard, r.Headcount, r.StartedAt, r.Issues);

    public static void Map(RouteGroupBuilder api)
    {
        var sup = api.MapGroup("/supervisor").AddEndpointFilter(async (ic, next) =>
            State.IsStaffWide(ic.HttpContext.Me()) ? await next(ic) : (object?)Api.Err(403, "هذا الحساب ليس حساب مراقبة"));

        sup.MapGet("/profile", (HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            var classes = s.ClassesOf(u).Select(c => new SupervisorProfileClassDto(c.Id, c.Name, s.InClass(c.Id).Count)).ToList();
            return new SupervisorProfileDto(u.Id, u.Name, u.StaffType, u.Code, classes.Count, classes.Sum(c => c.StudentCount), classes);
        });

        sup.MapGet("/roster", (State s) => s.Classes.Select(c =>
        {
            var st = s.InClass(c.Id).Select(p => (p, a: s.AttendanceOn(p.Id, State.Today))).Select(x => (x.p, x.a, k: Status(x.a))).ToList();
            return new SupervisorRosterClassDto(c.Id, c.Name, st.Count, st.Count(x => x.k is "present" or "late" or "leftearly"), st.Count(x => x.k == "late"),
                st.Count(x => x.k == "absent"), st.Count(x => x.k == "out"),
                st.Select(x => new SupervisorRosterStudentDto(x.p.Id, x.p.FirstName, x.p.LastName, x.k, x.a?.CheckInAt, x.a?.CheckOutAt)).ToList());
        }).ToList());

        sup.MapGet("/stats", (DateOnly from, DateOnly to, Guid? classId, Guid? studentId, State s) =>
        {
            var pupils = s.Students.Where(p => (classId is null || p.ClassId == classId) && (studentId is null || p.Id == studentId)).ToList();
            var days = Enumerable.Range(0, Math.Max(0, to.DayNumber - from.DayNumber + 1)).Select(from.AddDays).Where(State.SchoolDay).ToList();
            int Count(IEnumerable<Pupil> ps, IEnumerable<DateOnly> ds, string st) => ps.Sum(p => ds.Count(d => s.AttendanceOn(p.Id, d)?.Status == st));
            SupervisorPersonStatDto Person(Guid id, string name, List<Pupil> ps) => new(id, name, Count(ps, days, "Present"), Count(ps, days, "Late"), Count(ps, days, "Absent"));
            return new SupervisorStatsDto(from, to, Count(pupils, days, "Present"), Count(pupils, days, "Late"), Count(pupils, days, "Absent"), pupils.Count,
                days.Select(d => new SupervisorDayStatDto(d, Count(pupils, [d], "Present"), Count(pupils, [d], "Late"), Count(pupils, [d], "Absent"))).ToList(),
                s.Classes.Where(c => pupils.Any(p => p.ClassId == c.Id)).Select(c => Person(c.Id, c.Name, pupils.Where(p => p.ClassId == c.Id).ToList())).ToList(),
                pupils.Select(p => Person(p.Id, p.FullName, [p])).OrderByDescending(x => x.Absent).ThenByDescending(x => x.Late).ToList());
        });

        sup.MapPut("/code", (CodeWrite b, HttpContext ctx, State s) =>
        {
            var code = (b.NewCode ?? "").Trim().ToUpperInvariant();
            if (code.Length < 4 || !code.All(char.IsLetterOrDigit)) return Api.Bad("الرمز 4 أحرف أو أرقام على الأقل");
            if (s.Users.Any(x => x.Id != ctx.Me().Id && string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase))) return Api.Err(409, "هذا الرمز مستعمل");
            ctx.Me().Code = code;
            return Results.Ok();
        });

        sup.MapGet("/today", (State s) =>
        {
            var recs = s.Students.Select(p => Status(s.AttendanceOn(p.Id, State.Today))).ToList();
            var open = s.Recesses.FirstOrDefault(r => r.EndedAt is null);
            var alerts = s.Recesses.Where(r => DateOnly.FromDateTime(r.StartedAt.LocalDateTime) == State.Today).SelectMany(r => r.Issues)
                .Concat(s.Students.Where(p => s.AttendanceOn(p.Id, State.Today)?.Status == "Late")
                    .Select(p => new SupervisorAlertDto("late", "تأخر", p.FullName, s.AttendanceOn(p.Id, State.Today)!.CheckInAt ?? DateTimeOffset.Now)))
                .OrderByDescending(x => x.At).ToList();
            return new SupervisorTodayDto(recs.Count(x => x is "present" or "late" or "leftearly"), recs.Count(x => x == "late"), recs.Count(x => x == "absent"),
                s.SupervisorNotes.Count(n => n.FollowUp), s.Attendance.Count(a => a.Date == State.Today && a.MealAt is not null), s.Students.Count,
                open?.Yard, open?.Headcount ?? 0, alerts);
        });

        // Matches a name, a pupil's QR code or a class name; an empty query lists everyone.
        sup.MapGet("/students", (string? q, State s) =>
        {
            var t = (q ?? "").Trim();
            return s.Students.Where(p => t == "" || p.FullName.Contains(t, StringComparison.OrdinalIgnoreCase) || $"{p.LastName} {p.FirstName}".Contains(t)
                    || string.Equals(p.QrCode, t, StringComparison.OrdinalIgnoreCase) || (s.ClassOf(p)?.Name.Contains(t) ?? false))
                .Take(30).Select(p => new SupervisorStudentHitDto(p.Id, p.FirstName, p.LastName, s.ClassOf(p)?.Name ?? "", Status(s.AttendanceOn(p.Id, State.Today)), s.Dto(p).PhotoUrl)).ToList();
        });

        // enter / late check the pupil in at the gate; exit, exception-exit (left early, parent told) and pickup check them out.
        sup.MapPost("/gate", (GateWrite b, State s) =>
        {
            if (s.Pupil(b.StudentId) is not { } p) return Api.NotFound("التلميذ غير موجود");
            var a = s.TodayRecord(p.Id);
            var now = DateTimeOffset.Now;
            switch (b.Action)
            {
                case "enter" or "late":
                    a.Status = b.Action == "late" ? "Late" : "Present"; a.CheckInAt = now; a.CheckOutAt = null; a.Gate = ""; a.Method = "Gate";
                    var title = b.Action == "late" ? "دخول المدرسة (متأخر)" : "دخول المدرسة";
                    s.AddEvent(p.Id, "Entered", title, null, "enter");
                    s.NotifyParents(p.Id, b.Action == "late" ? "late" : "entered", title, $"{p.FirstName}: {title} على الساعة {now:HH:mm}.");
                    break;
                case "exit" or "exception-exit" or "pickup":
                    if (a.Status is "" or "Absent") { a.Status = "Present"; a.CheckInAt ??= now; }
                    a.CheckOutAt = now; a.Gate = b.Action == "exception-exit" ? "leftearly" : "out";
                    var what = b.Action switch { "pickup" => "استلمه الولي من المدرسة", "exception-exit" => "خروج استثنائي من المدرسة", _ => "خروج من المدرسة" };
                    s.AddEvent(p.Id, "Exited", what, null, "exit");
                    s.NotifyParents(p.Id, "exited", what, $"{p.FirstName}: {what} على الساعة {now:HH:mm}.");
                    break;
                default: return Api.Bad("إجراء غير معروف");
            }
            return Results.Ok();
        });

        sup.MapPost("/study-hall", (StudyHallWrite b, HttpContext ctx, State s) =>
        {
            if (s.Classes.All(c => c.Id != b.ClassRoomId)) return Api.NotFound("القسم غير موجود");
            if (b.Present < 0 || b.Absent < 0) return Api.Bad("أعداد غير صالحة");
            s.StudyHalls.Add(new StudyHall(b.ClassRoomId, ctx.Me().Id, b.Present, b.Absent, DateTimeOffset.Now));
            return Results.Ok();
        });

        sup.MapGet("/pickup/{id:guid}", (Guid id, State s) =>
            s.Pupil(id) is not { } p ? Api.NotFound("التلميذ غير موجود")
            : Results.Ok(new SupervisorPickupLookupDto(p.Id, p.FullName, s.ClassOf(p)?.Name ?? "",
                p.Guardians.Select(g => new SupervisorGuardianDto(g.Id, $"{g.FirstName} {g.LastName}", g.Phone, g.CanPickup, g.Kind)).ToList())));

        sup.MapPost("/parent-visits", (GateWrite b, HttpContext ctx, State s) =>
        {
            if (s.Pupil(b.StudentId) is not { } p) return Api.NotFound("التلميذ غير موجود");
            if (b.Action is not ("received" or "redirected")) return Api.Bad("إجراء غير معروف");
            s.Visits.Add(new Visit(p.Id, ctx.Me().Id, b.Action, DateTimeOffset.Now));
            return Results.Ok();
        });

        sup.MapGet("/notes", (State s) => s.SupervisorNotes.OrderByDescending(n => n.At)
            .Select(n => new SupervisorNoteDto(n.Id, n.StudentId, s.Pupil(n.StudentId)?.FullName ?? "", n.Kind, n.Body, n.FollowUp, n.At)).ToList());

        sup.MapPost("/notes", (NoteWrite b, HttpContext ctx, State s) =>
        {
            if (s.Pupil(b.StudentId) is null) return Api.NotFound("التلميذ غير موجود");
            if (string.IsNullOrWhiteSpace(b.Body)) return Api.Bad("اكتب الملاحظة");
            s.SupervisorNotes.Add(new SupNote { StudentId = b.StudentId, AuthorId = ctx.Me().Id, Kind = b.Kind ?? "other", Body = b.Body.Trim(), FollowUp = b.NeedsFollowUp, At = DateTimeOffset.Now });
            return Results.Ok();
        });

        sup.MapGet("/recess", (State s) => Dto(s.Recesses.FirstOrDefault(r => r.EndedAt is null)));

        sup.MapPost("/recess/start", (RecessWrite b, State s) =>
        {
            if (s.Recesses.FirstOrDefault(r => r.EndedAt is null) is { } open) return Results.Ok(Dto(open));
            if (string.IsNullOrWhiteSpace(b.YardName) || b.Headcount < 0) return Api.Bad("اسم الساحة وعدد التلاميذ مطلوبان");
            var r = new Recess { Yard = b.YardName.Trim(), Headcount = b.Headcount, StartedAt = DateTimeOffset.Now };
            s.Recesses.Add(r);
            return Results.Ok(Dto(r));
        });

        sup.MapPost("/recess/end", (State s) =>
        {
            foreach (var r in s.Recesses.Where(r => r.EndedAt is null)) r.EndedAt = DateTimeOffset.Now;
            return Results.Ok();
        });

        // A serious issue about a named pupil is also told to the parents.
        sup.MapPost("/recess/issues", (IssueWrite b, State s) =>
        {
            if (s.Recesses.FirstOrDefault(r => r.EndedAt is null) is not { } r) return Api.Bad("لا توجد مراقبة فسحة جارية");
            var kind = b.Kind ?? "other";
            var who = b.StudentId is { } sid ? s.Pupil(sid) : null;
            var body = string.Join(" — ", new[] { who?.FullName, b.Note, r.Yard }.Where(x => !string.IsNullOrWhiteSpace(x)));
            r.Issues.Add(new SupervisorAlertDto(kind, (b.Serious ? "عاجل: " : "") + IssueTitle(kind), body, DateTimeOffset.Now));
            if (b.Serious && who is not null) s.NotifyParents(who.Id, "incident", IssueTitle(kind), body);
            return Results.Ok();
        });
    }
}

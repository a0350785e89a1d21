// Part of the SchoolApi stand-in (the school's API server): what several apps share (classes, pupils, pupil file, notices, messages, meetings).
using System.Text;
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class CommonEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/classes", (HttpContext ctx, State s) => s.ClassesOf(ctx.Me()).Select(s.Dto).ToList());

        api.MapGet("/students", (HttpContext ctx, State s) =>
            s.StudentsOf(ctx.Me()).OrderBy(p => p.ClassId).ThenBy(p => p.LastName).ThenBy(p => p.FirstName).Select(s.Dto).ToList());

        api.MapGet("/notifications/me", (HttpContext ctx, State s) =>
            s.Notifications.Where(n => n.UserId == ctx.Me().Id).OrderByDescending(n => n.At).Select(s.Dto).ToList());

        // Teachers get their classes' homework, parents their children's (whole class or addressed to the child).
        api.MapGet("/homework", (HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            var kids = s.StudentsOf(u).Select(p => p.Id).ToHashSet();
            var classes = s.ClassesOf(u).Select(c => c.Id).ToHashSet();
            var list = s.Homework.Where(h => classes.Contains(h.ClassId) && (h.StudentId is null || kids.Contains(h.StudentId.Value)))
                .OrderByDescending(h => h.AssignedOn).ToList();
            return u.Is("Parent") && !u.Is("Teacher")
                ? Results.Ok(list.Select(h => ParentEndpoints.Dto(s, h)).ToList())
                : Results.Ok(list.Select(h => new HomeworkDto(h.Id, h.ClassId, h.Title, h.Instructions, h.AssignedOn, h.DueOn)).ToList());
        });

        api.MapGet("/students/{id:guid}/guardians", (Guid id, HttpContext ctx, State s) =>
            s.VisiblePupil(ctx.Me(), id) is not { } p ? Api.NotFound("التلميذ غير موجود")
            : Results.Ok(p.Guardians.Select(g => new GuardianDto(g.Id, g.FirstName, g.LastName, g.Phone, g.Email)).ToList()));

        api.MapGet("/students/{id:guid}/day", (Guid id, DateOnly? date, HttpContext ctx, State s) =>
        {
            if (s.VisiblePupil(ctx.Me(), id) is null) return Api.NotFound("التلميذ غير موجود");
            var d = date ?? State.Today;
            var events = s.Events.Where(e => e.StudentId == id && DateOnly.FromDateTime(e.At.LocalDateTime) == d).OrderBy(e => e.At)
                .Select(e => new ChildDayEventDto(e.Id, e.Type, e.At, e.Title, e.Body, e.IconKey)).ToList();
            return Results.Ok(new ChildDayDto(id, d, events));
        });

        api.MapGet("/students/{id:guid}/attendance/month", (Guid id, int year, int month, HttpContext ctx, State s) =>
        {
            if (s.VisiblePupil(ctx.Me(), id) is null) return Api.NotFound("التلميذ غير موجود");
            if (month is < 1 or > 12 || year is < 2000 or > 2100) return Api.Bad("شهر غير صالح");
            return Results.Ok(Month(s, id, year, month));
        });

        // A small SVG portrait with the pupil's initials; pupils without a photo answer 404.
        api.MapGet("/students/{id:guid}/photo", (Guid id, State s) =>
        {
            if (s.Pupil(id) is not { Photo: true } p) return Api.NotFound("لا صورة");
            var hue = Math.Abs(p.Id.GetHashCode()) % 360;
            var svg = $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"96\" height=\"96\" viewBox=\"0 0 96 96\">" +
                $"<rect width=\"96\" height=\"96\" rx=\"48\" fill=\"hsl({hue},55%,55%)\"/><text x=\"48\" y=\"60\" font-size=\"34\" " +
                $"text-anchor=\"middle\" fill=\"#fff\" font-family=\"sans-serif\">{p.FirstName[..1]}{p.LastName[..1]}</text></svg>";
            return Results.Bytes(Encoding.UTF8.GetBytes(svg), "image/svg+xml");
        });
        MapShared(api);
    }

    record NoteWrite(string? Title, string? Body, bool IsImportant, string? To);

    static void MapShared(RouteGroupBuilder api)
    {
        api.MapGet("/students/{id:guid}/schedule", (Guid id, HttpContext ctx, State s) =>
            s.VisiblePupil(ctx.Me(), id) is not { } p || s.ClassOf(p) is not { } c ? Api.NotFound("لا جدول لهذا التلميذ")
            : Results.Ok(new WeeklyScheduleDto(c.Id, c.Id, c.Slots.OrderBy(x => x.Day).ThenBy(x => x.Start)
                .Select(x => new ScheduleSlotDto(x.Day, x.Start, x.End, State.Key(x.Subject), c.TeacherId, s.SubjectName(x.Subject), x.Cycle)).ToList())));

        // A parent sees the requests they made, a teacher those about their pupils, the supervisor all.
        api.MapGet("/meetings", (HttpContext ctx, State s) =>
        {
            var pupils = s.StudentsOf(ctx.Me()).ToDictionary(p => p.Id);
            return s.Meetings.Where(m => pupils.ContainsKey(m.StudentId)).OrderBy(m => m.Status != "Pending").ThenBy(m => m.Date)
                .Select(m => new MeetingRequestDto(m.Id, m.StudentId, pupils[m.StudentId].FullName, m.Date, m.Time, m.Note, m.Status, m.Reply)).ToList();
        });

        api.MapGet("/notebook/inbox", (HttpContext ctx, State s) =>
            s.StudentsOf(ctx.Me()).Select(p => (p, n: s.Notebook.Where(n => n.StudentId == p.Id).OrderBy(n => n.At).ToList()))
                .Where(x => x.n.Count > 0).OrderByDescending(x => x.n[^1].At)
                .Select(x => new NotebookInboxItemDto(x.p.Id, x.p.FullName, x.n[^1].Body, x.n[^1].At, x.n[^1].AuthorName, x.n.Count)).ToList());

        api.MapGet("/notebook/{id:guid}", (Guid id, HttpContext ctx, State s) =>
            s.VisiblePupil(ctx.Me(), id) is null ? Api.NotFound("التلميذ غير موجود")
            : Results.Ok(s.Notebook.Where(n => n.StudentId == id).OrderBy(n => n.At)
                .Select(n => new NotebookMessageDto(n.Id, id, n.Body, n.Important, n.At, n.Role, n.AuthorName)).ToList()));

        // The thread is the pupil's: a parent's note reaches the class teacher (or the supervisors when sent to «الإدارة»), staff notes reach the parents.
        api.MapPost("/notebook/{id:guid}", (Guid id, NoteWrite b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            if (s.VisiblePupil(u, id) is not { } p) return Api.NotFound("التلميذ غير موجود");
            if (string.IsNullOrWhiteSpace(b.Body)) return Api.Bad("اكتب نص الرسالة");
            var n = new Note { StudentId = id, Title = b.Title ?? "مراسلة", Body = b.Body.Trim(), Important = b.IsImportant, To = b.To, At = DateTimeOffset.Now };
            s.Author(n, u);
            s.Notebook.Add(n);
            if (n.Role == "Parent")
            {
                var to = b.To == "الإدارة" ? s.Users.Where(State.IsStaffWide).Select(x => x.Id).ToList() : new List<Guid> { s.ClassOf(p)?.TeacherId ?? Guid.Empty };
                foreach (var t in to) s.Notify(t, id, "message", $"رسالة من ولي {p.FirstName}", $"{u.Name}: {n.Body}");
            }
            else
                s.NotifyParents(id, "notebook", (n.Important ? "هام: " : "") + (n.Role == "Teacher" ? "رسالة من المعلم" : "رسالة من الإدارة"), n.Body);
            return Results.Ok();
        });
    }

    public static MonthAttendanceDto Month(State s, Guid id, int year, int month)
    {
        var days = new List<MonthDaySummaryDto>();
        int school = 0, present = 0, late = 0, absent = 0;
        for (var d = new DateOnly(year, month, 1); d.Month == month; d = d.AddDays(1))
        {
            if (!State.SchoolDay(d)) { days.Add(new(d, "Weekend", false, null, null, null, new())); continue; }
            var a = s.AttendanceOn(id, d);
            var st = a is null || a.Status == "" ? "None" : a.Status;
            if (d <= State.Today) school++;
            if (st == "Present") present++; else if (st == "Late") late++; else if (st == "Absent") absent++;
            var punches = s.Events.Where(e => e.StudentId == id && DateOnly.FromDateTime(e.At.LocalDateTime) == d).OrderBy(e => e.At)
                .Select(e => new MonthDayPunchDto(e.Type, e.At, e.Title)).ToList();
            days.Add(new(d, st, true, a?.CheckInAt, a?.CheckOutAt, a?.MealAt, punches));
        }
        double Rate(int n) => school == 0 ? 0 : Math.Round(100.0 * n / school, 1);
        return new MonthAttendanceDto(id, year, month, school, present, late, absent, Math.Max(0, school - present - late - absent),
            Rate(present + late), Rate(absent), days);
    }
}

// Part of the SchoolApi stand-in (the school's API server): what only the Parent app asks (day progress, homework, results, seat, meetings, assistant, library).
using System.Globalization;
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class ParentEndpoints
{
    record MeetingWrite(Guid StudentId, DateOnly PreferredDate, string? PreferredTime, string? Note);
    record ParentAi(string? Action, string? Question, Guid? StudentId, Guid? ClassRoomId, string? Subject, string? LessonTitle,
        string? Phase, bool AllowFinal, int HintLevel, Guid? CurriculumLessonId);

    public static ParentHomeworkDto Dto(State s, Homework h) =>
        new(h.Id, h.Title, h.Instructions, h.AssignedOn, h.DueOn, h.StudentId is null ? "واجب القسم" : "واجب خاص بطفلك",
            s.Classes.FirstOrDefault(c => c.Id == h.ClassId)?.Name);

    /// <summary>Weeks alternate A (cycle 1) and B (cycle 2) by ISO week number; cycle 0 slots run every week.</summary>
    public static int WeekCycle(DateOnly d) => ISOWeek.GetWeekOfYear(d.ToDateTime(TimeOnly.MinValue)) % 2 == 1 ? 1 : 2;

    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/students/{id:guid}/day-progress", (Guid id, HttpContext ctx, State s) =>
        {
            if (s.VisiblePupil(ctx.Me(), id) is not { } p || s.ClassOf(p) is not { } c) return Api.NotFound("التلميذ غير موجود");
            var a = s.AttendanceOn(id, State.Today);
            var now = TimeOnly.FromDateTime(DateTime.Now);
            var cycle = WeekCycle(State.Today);
            var periods = c.Slots.Where(x => x.Day == (int)State.Today.DayOfWeek && (x.Cycle == 0 || x.Cycle == cycle)).OrderBy(x => x.Start)
                .Select((x, i) => new DayPeriodStepDto(i + 1, s.SubjectName(x.Subject), x.Start.ToString("HH:mm"), x.End.ToString("HH:mm"),
                    a?.Status == "Absent" ? "absent" : x.End <= now ? (a?.Status is "Present" or "Late" ? "done" : "absent") : x.Start <= now ? "now" : "next")).ToList();
            return Results.Ok(new ChildDayProgressDto(id, State.Today, a is { Status: "Present" or "Late", CheckOutAt: null }, a?.CheckInAt, a?.CheckOutAt, periods));
        });

        api.MapGet("/students/{id:guid}/homework", (Guid id, HttpContext ctx, State s) =>
            s.VisiblePupil(ctx.Me(), id) is not { } p ? Api.NotFound("التلميذ غير موجود")
            : Results.Ok(s.Homework.Where(h => h.ClassId == p.ClassId && (h.StudentId is null || h.StudentId == id))
                .OrderByDescending(h => h.AssignedOn).Select(h => Dto(s, h)).ToList()));

        api.MapGet("/students/{id:guid}/academics", (Guid id, HttpContext ctx, State s) =>
        {
            if (s.VisiblePupil(ctx.Me(), id) is not { } p) return Api.NotFound("التلميذ غير موجود");
            var term = MinevoApiClient.DefaultTermKey();
            var g = s.GradeRow(p, term);
            var (pos, neg) = s.Points(id, term);
            var items = s.MonitoringItems.Where(i => i.IsActive).OrderBy(i => i.SortOrder).Select(i =>
            {
                var t = s.Tallies.FirstOrDefault(x => x.StudentId == id && x.ItemId == i.Id && x.Term == term);
                return new ParentMonitoringItemDto(i.Id, i.TitleAr, i.PositiveLabelAr, i.NegativeLabelAr, t?.Positive ?? 0, t?.Negative ?? 0, (t?.Positive ?? 0) - (t?.Negative ?? 0));
            }).ToList();
            var c = s.ClassOf(p);
            return Results.Ok(new ParentStudentAcademicsDto(id, p.FirstName, p.LastName, c?.Id, c?.Name, term, g.ContinuousMark, g.QuizScore, g.ExamScore, g.Average,
                pos, neg, items, c is not null));
        });

        api.MapGet("/students/{id:guid}/seating", (Guid id, HttpContext ctx, State s) =>
            s.VisiblePupil(ctx.Me(), id) is not { } p || s.ClassOf(p) is not { } c ? Api.NotFound("التلميذ غير موجود")
            : Results.Ok(TeacherTeachingEndpoints.Seating(s, c, ctx.Me().Is("Parent") ? id : null)));

        api.MapPost("/meetings", (MeetingWrite b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            if (!u.Children.Contains(b.StudentId) || s.Pupil(b.StudentId) is not { } p) return Api.NotFound("التلميذ غير موجود");
            if (b.PreferredDate < State.Today) return Api.Bad("اختر تاريخاً قادماً");
            var m = new Meeting { StudentId = p.Id, ParentId = u.Id, Date = b.PreferredDate, Time = b.PreferredTime ?? "", Note = b.Note };
            s.Meetings.Add(m);
            if (s.ClassOf(p) is { } c)
                s.Notify(c.TeacherId, p.Id, "meeting", "طلب موعد جديد", $"طلب {u.Name} موعداً بخصوص {p.FirstName} يوم {m.Date:dd/MM} على {m.Time}.");
            return Results.Ok();
        });

        // The lessons of the class's grade (or the children's grades), by subject.
        api.MapGet("/curriculum/family-catalog", (Guid? classRoomId, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            var grades = (classRoomId is { } cid ? s.ClassesOf(u).Where(c => c.Id == cid) : s.ClassesOf(u)).Select(c => c.GradeLevel).ToHashSet();
            return s.Lessons.Where(l => grades.Contains(l.Grade)).GroupBy(l => s.SubjectName(l.Subject))
                .Select(g => new FamilyCatalogSubjectDto(g.Key, g.Select(l => new FamilyCatalogLessonDto(l.TitleAr, l.LessonKind, null, l.Id)).ToList())).ToList();
        });

        api.MapPost("/ai/parent", (ParentAi b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            var p = b.StudentId is { } sid ? s.VisiblePupil(u, sid) : null;
            var grade = p is null ? (int?)null : s.ClassOf(p)?.GradeLevel;
            var lesson = s.Lessons.FirstOrDefault(l => l.Id == b.CurriculumLessonId)
                ?? s.Lessons.FirstOrDefault(l => (grade is null || l.Grade == grade) && !string.IsNullOrWhiteSpace(b.LessonTitle) && l.TitleAr.Contains(b.LessonTitle.Trim()));
            var action = b.Action ?? "ExplainLesson";
            var text = Ai.ParentAnswer(s, lesson, p, action, b.Phase, b.Subject, b.LessonTitle, b.Question, b.AllowFinal, b.HintLevel);
            var media = lesson?.Contents.Where(c => c.MediaId is not null)
                .Select((c, i) => new AiMediaRefDto("Pdf", $"api/v1/curriculum/media/{c.MediaId}/file", c.TitleAr, lesson.TitleAr, i)).ToList();
            return Results.Ok(new AiDraftDto(Guid.NewGuid(), action, text, "Ready", p?.Id, media, lesson?.Id));
        });

        api.MapGet("/students/{id:guid}/library/subjects", (Guid id, string? year, HttpContext ctx, State s) =>
            s.VisiblePupil(ctx.Me(), id) is not { } p ? Api.NotFound("التلميذ غير موجود")
            : Results.Ok(Library(s, p, year).GroupBy(x => x.l.Subject)
                .Select(g => new StudentLibrarySubjectDto(g.Key, s.SubjectName(g.Key), g.Count())).ToList()));

        api.MapGet("/students/{id:guid}/library/items", (Guid id, string? year, string? subject, string? kind, HttpContext ctx, State s) =>
        {
            if (s.VisiblePupil(ctx.Me(), id) is not { } p) return Api.NotFound("التلميذ غير موجود");
            return Results.Ok(Library(s, p, year).Where(x => (subject is null || x.l.Subject == subject) && (kind is null || x.c.Kind == kind))
                .Select(x => new StudentLibraryItemDto(x.l.Id, x.c.Id, x.c.TitleAr, x.c.Kind, s.SubjectName(x.l.Subject), x.l.Grade, x.l.UnitAr,
                    s.Assignments.Any(a => a.ClassId == p.ClassId && a.LessonId == x.l.Id) ? "Teacher" : "Curriculum",
                    x.c.MediaId is null ? new() : new() { TeacherTeachingEndpoints.Media(x.c, 0) })).ToList());
        });
    }

    /// <summary>A pupil's library: the contents of their grade's lessons in the subjects of their timetable, plus what the teacher sent to the class.</summary>
    static IEnumerable<(Lesson l, Content c)> Library(State s, Pupil p, string? year)
    {
        var c = s.ClassOf(p);
        var subjects = c?.Slots.Select(x => x.Subject).ToHashSet() ?? new();
        return s.Lessons.Where(l => (year is null || l.Year == year) && l.Grade == c?.GradeLevel &&
                (subjects.Contains(l.Subject) || s.Assignments.Any(a => a.ClassId == c.Id && a.LessonId == l.Id)))
            .SelectMany(l => l.Contents.Select(x => (l, x)));
    }
}

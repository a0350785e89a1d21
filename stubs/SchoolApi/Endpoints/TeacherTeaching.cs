// Part of the SchoolApi stand-in (the school's API server): the Teacher app's teaching jobs (grade book, monitoring, journal, seating, curriculum library, activities, insights).
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class TeacherTeachingEndpoints
{
    record GradeWrite(decimal? QuizScore, decimal? ExamScore, string? TermKey);
    record PointWrite(Guid StudentId, Guid ItemId, int Delta);
    record ItemWrite(string? TitleAr, string? PositiveLabelAr, string? NegativeLabelAr);
    record TypeWrite(string? Code, string? LabelAr);
    record SlotWrite(DayOfWeek DayOfWeek, int PeriodNumber, string? SessionType, Guid? ClassRoomId, bool IsRecurring, DateOnly? CalendarDate);
    record SeatingWrite(int RowCount, int TableCount, int SeatsPerTable, List<SeatAssignmentWrite>? Seats);
    record ActivityWrite(Guid LessonId, string? ActivityType, string? Difficulty, int QuestionCount, int DurationMinutes, Guid? ClassRoomId);
    record ActivityEdit(string? Title, string? Instructions, List<ActivityQuestionDto>? Questions);
    record AssignWrite(Guid ClassRoomId, Guid LessonId, Guid? ContentId);

    static readonly string[] DayNames = { "الأحد", "الإثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت" };
    const string Year = "2026-2027";

    /// <summary>A class the signed-in teacher (or the supervisor) may work on.</summary>
    static ClassRoom? Teaching(HttpContext ctx, State s, Guid id) => ctx.Me().Is("Parent") ? null : s.VisibleClass(ctx.Me(), id);

    public static void Map(RouteGroupBuilder api)
    {
        // ---- grade book and monitoring ----

        api.MapGet("/classes/{id:guid}/gradebook", (Guid id, string? term, HttpContext ctx, State s) =>
        {
            if (Teaching(ctx, s, id) is null) return Api.NotFound("القسم غير موجود");
            var key = string.IsNullOrWhiteSpace(term) ? MinevoApiClient.DefaultTermKey() : term;
            return Results.Ok(new GradeBookDto(key, s.InClass(id).Select(p => s.GradeRow(p, key)).ToList()));
        });

        // A null score keeps the one stored.
        api.MapPut("/classes/{id:guid}/gradebook/{studentId:guid}", (Guid id, Guid studentId, GradeWrite b, HttpContext ctx, State s) =>
        {
            if (Teaching(ctx, s, id) is null || s.Pupil(studentId)?.ClassId != id) return Api.NotFound("التلميذ غير موجود في هذا القسم");
            if (b.QuizScore is < 0 or > 20 || b.ExamScore is < 0 or > 20) return Api.Bad("العلامة بين 0 و20");
            var key = string.IsNullOrWhiteSpace(b.TermKey) ? MinevoApiClient.DefaultTermKey() : b.TermKey;
            var g = s.Grades.FirstOrDefault(x => x.StudentId == studentId && x.Term == key);
            if (g is null) s.Grades.Add(g = new Grade { StudentId = studentId, Term = key });
            g.Quiz = b.QuizScore ?? g.Quiz; g.Exam = b.ExamScore ?? g.Exam;
            return Results.Ok(s.GradeRow(s.Pupil(studentId)!, key));
        });

        api.MapGet("/classes/{id:guid}/monitoring", (Guid id, string? term, HttpContext ctx, State s) =>
        {
            if (Teaching(ctx, s, id) is null) return Api.NotFound("القسم غير موجود");
            var key = string.IsNullOrWhiteSpace(term) ? MinevoApiClient.DefaultTermKey() : term;
            var items = Items(s);
            return Results.Ok(new ClassMonitoringBoardDto(key, items, s.InClass(id).Select(p =>
            {
                var scores = items.Select(i => s.Tallies.FirstOrDefault(t => t.StudentId == p.Id && t.ItemId == i.Id && t.Term == key) is { } t
                    ? new StudentMonitoringItemScoreDto(i.Id, i.TitleAr, t.Positive, t.Negative, t.Positive - t.Negative)
                    : new StudentMonitoringItemScoreDto(i.Id, i.TitleAr, 0, 0, 0)).ToList();
                int pos = scores.Sum(x => x.Positive), neg = scores.Sum(x => x.Negative);
                return new StudentMonitoringRowDto(p.Id, p.FirstName, p.LastName, pos, neg, s.ContinuousMark(pos, neg), scores);
            }).ToList()));
        });

        // +1 records a positive point, -1 a negative one.
        api.MapPost("/classes/{id:guid}/monitoring/points", (Guid id, PointWrite b, HttpContext ctx, State s) =>
        {
            if (Teaching(ctx, s, id) is null || s.Pupil(b.StudentId)?.ClassId != id) return Api.NotFound("التلميذ غير موجود في هذا القسم");
            if (s.MonitoringItems.All(i => i.Id != b.ItemId)) return Api.NotFound("البند غير موجود");
            if (b.Delta is not (1 or -1)) return Api.Bad("النقطة +1 أو −1");
            var key = MinevoApiClient.DefaultTermKey();
            var t = s.Tallies.FirstOrDefault(x => x.StudentId == b.StudentId && x.ItemId == b.ItemId && x.Term == key);
            if (t is null) s.Tallies.Add(t = new Tally { StudentId = b.StudentId, ItemId = b.ItemId, Term = key });
            if (b.Delta > 0) t.Positive++; else t.Negative++;
            return Results.Ok();
        });

        api.MapGet("/monitoring/settings", (State s) => s.MonitoringSettings);

        api.MapPut("/monitoring/settings", (ContinuousMonitoringSettingsDto b, HttpContext ctx, State s) =>
        {
            if (ctx.Me().Is("Parent")) return Api.Err(403, "غير مسموح");
            var all = new[] { b.BaseMark, b.MaxMark, b.PointCoefficient, b.CeilingNeg0To3, b.CeilingNeg4To7, b.CeilingNeg8To11, b.CeilingNeg12Plus };
            if (all.Any(x => x < 0) || b.MaxMark == 0 || b.BaseMark > b.MaxMark) return Api.Bad("قيم غير صالحة: العلامة الأساسية بين 0 والسقف الأعلى");
            s.MonitoringSettings = b;
            return Results.Ok();
        });

        api.MapGet("/monitoring/items", (State s) => Items(s));

        api.MapPost("/monitoring/items", (ItemWrite b, HttpContext ctx, State s) => SaveItem(ctx, s, null, b));
        api.MapPut("/monitoring/items/{id:guid}", (Guid id, ItemWrite b, HttpContext ctx, State s) => SaveItem(ctx, s, id, b));

        api.MapDelete("/monitoring/items/{id:guid}", (Guid id, HttpContext ctx, State s) =>
        {
            if (ctx.Me().Is("Parent")) return Api.Err(403, "غير مسموح");
            if (s.MonitoringItems.RemoveAll(i => i.Id == id) == 0) return Api.NotFound("البند غير موجود");
            s.Tallies.RemoveAll(t => t.ItemId == id);
            return Results.Ok();
        });

        // ---- journal ----

        api.MapGet("/journal/session-types", (State s) => s.SessionTypes.OrderBy(t => t.SortOrder).ToList());

        api.MapPost("/journal/session-types", (TypeWrite b, State s) =>
        {
            var code = (b.Code ?? "").Trim();
            if (code == "" || string.IsNullOrWhiteSpace(b.LabelAr)) return Api.Bad("الرمز والتسمية مطلوبان");
            if (code == "Empty" || s.SessionTypes.Any(t => string.Equals(t.Code, code, StringComparison.OrdinalIgnoreCase))) return Api.Err(409, "هذا الرمز موجود");
            s.SessionTypes.Add(new TeacherSessionTypeDto(Guid.NewGuid(), code, b.LabelAr.Trim(), "sess-custom", s.SessionTypes.Select(t => t.SortOrder).DefaultIfEmpty().Max() + 1));
            return Results.Ok();
        });

        // Sunday to Thursday of the week: a week-only slot replaces the recurring one of its day and period.
        api.MapGet("/journal/week", (DateOnly start, HttpContext ctx, State s) =>
        {
            var slots = Enumerable.Range(0, 5).SelectMany(i => Day(s, ctx.Me(), start.AddDays(i))).ToList();
            return new TeacherJournalWeekDto(start, start.AddDays(4), slots.Count, slots.Select(x => x.CalendarDate).Distinct().Count(), slots);
        });

        api.MapGet("/journal/day", (DateOnly date, HttpContext ctx, State s) =>
            new TeacherDayPlanDto(DayNames[(int)date.DayOfWeek], date,
                Day(s, ctx.Me(), date).Select(x => new TeacherDaySessionDto(x.PeriodNumber, x.SessionType, x.ClassRoomId, x.ClassName, x.Notes)).ToList()));

        api.MapPut("/journal/slots", (SlotWrite b, HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            if (!u.Is("Teacher")) return Api.Err(403, "الدفتر خاص بالمعلمين");
            if (b.PeriodNumber is < 1 or > 8) return Api.Bad("الحصة بين 1 و8");
            if (s.SessionTypes.All(t => t.Code != b.SessionType)) return Api.Bad("نوع حصة غير معروف");
            if (b.ClassRoomId is { } cid && s.VisibleClass(u, cid) is null) return Api.NotFound("القسم غير موجود");
            if (!b.IsRecurring && b.CalendarDate is null) return Api.Bad("حدّد تاريخ الأسبوع");
            var day = b.IsRecurring ? b.DayOfWeek : b.CalendarDate!.Value.DayOfWeek;
            s.Journal.RemoveAll(j => j.TeacherId == u.Id && j.Period == b.PeriodNumber &&
                (b.IsRecurring ? j.Recurring && j.Day == day : !j.Recurring && j.Date == b.CalendarDate));
            s.Journal.Add(new JournalSlot { TeacherId = u.Id, ClassId = b.ClassRoomId, Day = day, Period = b.PeriodNumber, SessionType = b.SessionType!, Recurring = b.IsRecurring, Date = b.IsRecurring ? null : b.CalendarDate });
            return Results.Ok();
        });

        // ---- seating ----

        api.MapGet("/classes/{id:guid}/seating", (Guid id, HttpContext ctx, State s) =>
            Teaching(ctx, s, id) is not { } c ? Api.NotFound("القسم غير موجود") : Results.Ok(Seating(s, c, null)));

        api.MapPut("/classes/{id:guid}/seating", (Guid id, SeatingWrite b, HttpContext ctx, State s) =>
        {
            if (Teaching(ctx, s, id) is not { } c) return Api.NotFound("القسم غير موجود");
            if (b.RowCount is < 1 or > 12 || b.TableCount is < 1 or > 6 || b.SeatsPerTable is < 1 or > 4) return Api.Bad("مقاس المخطط غير صالح");
            var seats = b.Seats ?? new();
            if (seats.Any(a => s.Pupil(a.StudentId)?.ClassId != id)) return Api.Bad("تلميذ ليس من هذا القسم");
            if (seats.Any(a => a.RowIndex < 0 || a.RowIndex >= b.RowCount || a.TableIndex < 0 || a.TableIndex >= b.TableCount || a.SeatIndex < 0 || a.SeatIndex >= b.SeatsPerTable))
                return Api.Bad("مقعد خارج المخطط");
            if (seats.DistinctBy(a => a.StudentId).Count() != seats.Count || seats.DistinctBy(a => (a.RowIndex, a.TableIndex, a.SeatIndex)).Count() != seats.Count)
                return Api.Bad("تلميذ أو مقعد مكرر");
            c.Seating = new Seating { Rows = b.RowCount, Tables = b.TableCount, Seats = b.SeatsPerTable, Assign = seats };
            return Results.Ok(Seating(s, c, null));
        });

        // ---- curriculum, activities, learning ----

        api.MapGet("/curriculum/lessons", (string? year, HttpContext ctx, State s) =>
            Scope(s, ctx.Me(), year).Select(l => new CurriculumLessonListDto(l.Id, l.TitleAr, s.SubjectName(l.Subject), l.Grade, l.Term, l.UnitAr, "Published", l.LessonKind,
                l.Contents.Count(c => c.MediaId is not null), l.Contents.Count)).ToList());

        api.MapPost("/ai/activities/generate", (ActivityWrite b, HttpContext ctx, State s) =>
        {
            if (s.Lessons.FirstOrDefault(l => l.Id == b.LessonId) is not { } l) return Api.NotFound("الدرس غير موجود");
            if (b.ClassRoomId is { } cid && Teaching(ctx, s, cid) is null) return Api.NotFound("القسم غير موجود");
            var d = Ai.Activity(s, l, b.ActivityType ?? "Homework", b.Difficulty ?? "Medium", b.QuestionCount, b.DurationMinutes <= 0 ? 20 : b.DurationMinutes);
            s.Drafts[d.Id] = (d, b.ClassRoomId);
            return Results.Ok(d);
        });

        api.MapPut("/ai/activities/{id:guid}", (Guid id, ActivityEdit b, State s) =>
        {
            if (!s.Drafts.TryGetValue(id, out var x)) return Api.NotFound("المسودة غير موجودة");
            if (x.Draft.Status == "Approved") return Api.Err(409, "اعتُمدت هذه المسودة من قبل");
            var d = x.Draft with { Title = b.Title ?? x.Draft.Title, Instructions = b.Instructions ?? x.Draft.Instructions, Questions = b.Questions ?? x.Draft.Questions };
            s.Drafts[id] = (d, x.ClassId);
            return Results.Ok(d);
        });

        // Approving a homework activity for a class gives the class that homework (parents see it).
        api.MapPost("/ai/activities/{id:guid}/approve", (Guid id, State s) =>
        {
            if (!s.Drafts.TryGetValue(id, out var x)) return Api.NotFound("المسودة غير موجودة");
            var d = x.Draft with { Status = "Approved" };
            if (x.Draft.Status != "Approved" && x.ClassId is { } cid && d.ActivityType == "Homework")
            {
                var due = State.Today.AddDays(1);
                while (!State.SchoolDay(due)) due = due.AddDays(1);
                var h = new Homework { ClassId = cid, Title = d.Title, AssignedOn = State.Today, DueOn = due,
                    Instructions = d.Instructions + "\n" + string.Join("\n", d.Questions.Select(q => q.Text)) };
                s.Homework.Add(h);
                foreach (var p in s.InClass(cid)) s.NotifyParents(p.Id, "homework", $"واجب جديد: {h.Title}", d.Instructions);
                d = d with { LinkedHomeworkId = h.Id };
            }
            s.Drafts[id] = (d, x.ClassId);
            return Results.Ok(d);
        });

        api.MapGet("/teacher/library/scope", (HttpContext ctx, State s) =>
        {
            var u = ctx.Me();
            var classes = s.ClassesOf(u);
            var grades = classes.Select(c => c.GradeLevel).Distinct().Order().ToList();
            var subjects = classes.SelectMany(c => c.Slots).Select(x => s.SubjectName(x.Subject)).Distinct().ToList();
            return new TeacherLibraryScopeDto(State.IsStaffWide(u), !Scope(s, u, Year).Any(), grades, subjects,
                grades.Count == 0 ? "لا أقسام مسندة" : $"السنة {string.Join(" و", grades)} · {subjects.Count} مواد");
        });

        api.MapGet("/teacher/library/tree", (HttpContext ctx, State s) =>
            new CurriculumBrowseTreeDto(Year, Scope(s, ctx.Me(), Year).GroupBy(l => l.Grade).OrderBy(g => g.Key).Select(g =>
                new CurriculumBrowseGradeDto(g.Key, g.Sum(l => l.Contents.Count), g.GroupBy(l => l.Subject).Select(sg =>
                    new CurriculumBrowseSubjectDto(sg.Key, s.SubjectName(sg.Key), sg.Sum(l => l.Contents.Count),
                        sg.SelectMany(l => l.Contents).GroupBy(c => c.Kind).Select(k => new CurriculumBrowseKindCountDto(k.Key, k.Count())).ToList())).ToList())).ToList()));

        api.MapGet("/teacher/library/items", (int grade, string? subject, string? kind, int? skip, int? take, HttpContext ctx, State s) =>
            Page(s, Scope(s, ctx.Me(), Year).Where(l => l.Grade == grade && l.Subject == subject).SelectMany(l => l.Contents.Where(c => c.Kind == kind).Select(c => (l, c))), skip, take));

        api.MapGet("/teacher/library/search", (string? q, int? grade, int? skip, int? take, HttpContext ctx, State s) =>
        {
            var t = (q ?? "").Trim();
            return Page(s, Scope(s, ctx.Me(), Year).Where(l => grade is null || l.Grade == grade).SelectMany(l => l.Contents.Select(c => (l, c)))
                .Where(x => t != "" && new[] { x.l.TitleAr, x.l.UnitAr, x.c.TitleAr, x.c.BodyAr, s.SubjectName(x.l.Subject) }.Any(f => f.Contains(t, StringComparison.OrdinalIgnoreCase))), skip, take);
        });

        api.MapPost("/teacher/library/assign", (AssignWrite b, HttpContext ctx, State s) =>
        {
            if (Teaching(ctx, s, b.ClassRoomId) is not { } c) return Api.NotFound("القسم غير موجود");
            if (s.Lessons.FirstOrDefault(l => l.Id == b.LessonId) is not { } l || (b.ContentId is { } cid && l.Contents.All(x => x.Id != cid)))
                return Api.NotFound("الدرس غير موجود");
            if (s.Assignments.Any(a => a.ClassId == c.Id && a.LessonId == l.Id && a.ContentId == b.ContentId))
                return Results.Ok(new { created = false, already = true });
            s.Assignments.Add(new Assignment(c.Id, l.Id, b.ContentId, DateTimeOffset.Now));
            var title = l.Contents.FirstOrDefault(x => x.Id == b.ContentId)?.TitleAr ?? l.TitleAr;
            foreach (var p in s.InClass(c.Id)) s.NotifyParents(p.Id, "library", "ملف جديد في مكتبة التعلم", $"أرسل المعلم «{title}» ({s.SubjectName(l.Subject)}).");
            return Results.Ok(new { created = true, already = false });
        });

        api.MapGet("/students/{id:guid}/insights", (Guid id, HttpContext ctx, State s) =>
            s.VisiblePupil(ctx.Me(), id) is not { } p ? Api.NotFound("التلميذ غير موجود") : Results.Ok(Insights(s, p)));
    }

    static List<MonitoringItemDto> Items(State s) => s.MonitoringItems.Where(i => i.IsActive).OrderBy(i => i.SortOrder).ToList();

    static IResult SaveItem(HttpContext ctx, State s, Guid? id, ItemWrite b)
    {
        if (ctx.Me().Is("Parent")) return Api.Err(403, "غير مسموح");
        if (string.IsNullOrWhiteSpace(b.TitleAr) || string.IsNullOrWhiteSpace(b.PositiveLabelAr) || string.IsNullOrWhiteSpace(b.NegativeLabelAr))
            return Api.Bad("العنوان والتسميتان مطلوبة");
        var i = id is null ? -1 : s.MonitoringItems.FindIndex(x => x.Id == id);
        if (id is not null && i < 0) return Api.NotFound("البند غير موجود");
        var item = new MonitoringItemDto(id ?? Guid.NewGuid(), i >= 0 ? s.MonitoringItems[i].SortOrder : s.MonitoringItems.Select(x => x.SortOrder).DefaultIfEmpty().Max() + 1,
            b.TitleAr.Trim(), b.PositiveLabelAr.Trim(), b.NegativeLabelAr.Trim(), true);
        if (i >= 0) s.MonitoringItems[i] = item; else s.MonitoringItems.Add(item);
        return Results.Ok(item);
    }

    /// <summary>The teacher's journal for one date: week-only slots first, else the recurring ones (weekends have none).</summary>
    static List<TeacherJournalSlotDto> Day(State s, User u, DateOnly date)
    {
        if (!State.SchoolDay(date)) return new();
        var mine = s.Journal.Where(j => j.TeacherId == u.Id).ToList();
        return Enumerable.Range(1, 8).Select(n =>
                mine.FirstOrDefault(j => !j.Recurring && j.Date == date && j.Period == n) ?? mine.FirstOrDefault(j => j.Recurring && j.Day == date.DayOfWeek && j.Period == n))
            .Where(j => j is not null).Select(j => new TeacherJournalSlotDto(j!.Id, date.DayOfWeek, j.Period, j.SessionType, j.ClassId,
                s.Classes.FirstOrDefault(c => c.Id == j.ClassId)?.Name, j.Notes, date, date, !j.Recurring)).ToList();
    }

    /// <summary>The lessons of a year in the grades the user teaches (every grade for the supervisor).</summary>
    static IEnumerable<Lesson> Scope(State s, User u, string? year)
    {
        var grades = s.ClassesOf(u).Select(c => c.GradeLevel).ToHashSet();
        return s.Lessons.Where(l => (string.IsNullOrEmpty(year) || l.Year == year) && (State.IsStaffWide(u) || grades.Contains(l.Grade)))
            .OrderBy(l => l.Grade).ThenBy(l => l.Subject).ThenBy(l => l.Term);
    }

    static CurriculumBrowseItemsDto Page(State s, IEnumerable<(Lesson l, Content c)> all, int? skip, int? take)
    {
        var list = all.ToList();
        int k = Math.Max(0, skip ?? 0), n = Math.Clamp(take ?? 20, 1, 100);
        return new CurriculumBrowseItemsDto(list.Count, k, n, list.Skip(k).Take(n).Select(x => new CurriculumBrowseItemDto(x.l.Id, x.c.Id, x.c.MediaId,
            $"{x.l.TitleAr} — {x.c.TitleAr}", x.c.Kind, s.SubjectName(x.l.Subject), x.l.Grade, "Published", false, x.c.File,
            x.c.MediaId is null ? null : "application/pdf", x.c.MediaId is null ? null : $"api/v1/curriculum/media/{x.c.MediaId}/file")).ToList());
    }

    /// <summary>The recorded insights of a pupil, then one per monitoring item with three negatives or more this term.</summary>
    static List<LearningInsightDto> Insights(State s, Pupil p)
    {
        var m = CommonEndpoints.Month(s, p.Id, State.Today.Year, State.Today.Month);
        var context = $"حضر {m.PresentDays + m.LateDays} من {m.SchoolDays} يوم دراسة هذا الشهر ({m.AbsentDays} غياب).";
        var today = State.Today;
        var list = s.Insights.Where(i => i.StudentId == p.Id).Select(i => new LearningInsightDto(i.Id, p.Id, null, i.LessonId, s.SubjectName(i.Subject), i.ObjectiveAr,
            i.Status, i.Trend, i.Evidence.Count >= 2 ? "Medium" : "Low", i.Evidence.Count, i.Percent, i.SummaryAr, i.RecommendationAr,
            i.Evidence.Select(e => new LearningEvidenceItemDto("Assessment", e, i.Percent, today, null, null, i.LessonId)).ToList(),
            context, i.Shared, null, DateTimeOffset.Now, i.LessonId is not null, Year)).ToList();
        var key = MinevoApiClient.DefaultTermKey();
        foreach (var t in s.Tallies.Where(t => t.StudentId == p.Id && t.Term == key && t.Negative >= 3))
            if (s.MonitoringItems.FirstOrDefault(i => i.Id == t.ItemId) is { } item)
                list.Add(new LearningInsightDto(State.Key($"{p.Id}/{item.Id}"), p.Id, null, null, "المراقبة المستمرة", item.TitleAr, "NeedsSupport",
                    t.Negative > t.Positive ? "Declining" : "Stable", t.Negative >= 6 ? "High" : "Medium", t.Positive + t.Negative,
                    100.0 * t.Positive / (t.Positive + t.Negative), $"{t.Negative} ملاحظات «{item.NegativeLabelAr}» مقابل {t.Positive} «{item.PositiveLabelAr}» هذا الفصل.",
                    $"تشجيع {p.FirstName} على «{item.PositiveLabelAr}» ومتابعة ذلك مع الولي.",
                    new() { new("Monitoring", item.TitleAr, 100.0 * t.Positive / (t.Positive + t.Negative), today) }, context, false, null, DateTimeOffset.Now, false, Year));
        return list;
    }

    /// <summary>Every seat of the grid; for a parent (<paramref name="mine"/> set) the other pupils stay anonymous.</summary>
    public static ClassSeatingDto Seating(State s, ClassRoom c, Guid? mine)
    {
        var g = c.Seating;
        var seats = new List<SeatCellDto>();
        for (var r = 0; r < g.Rows; r++)
            for (var t = 0; t < g.Tables; t++)
                for (var i = 0; i < g.Seats; i++)
                {
                    var a = g.Assign.FirstOrDefault(x => x.RowIndex == r && x.TableIndex == t && x.SeatIndex == i);
                    var p = a is null ? null : s.Pupil(a.StudentId);
                    var presence = p is null ? null : s.AttendanceOn(p.Id, State.Today)?.Status is { Length: > 0 } st ? st : "None";
                    seats.Add(new SeatCellDto(r, t, i, p is null ? null
                        : mine is null || p.Id == mine ? new SeatOccupantDto(p.Id, p.FirstName, p.LastName, p.Id == mine, presence)
                        : new SeatOccupantDto(null, "تلميذ", "", false)));
                }
        var unassigned = mine is not null ? new List<UnassignedStudentDto>() : s.InClass(c.Id).Where(p => g.Assign.All(x => x.StudentId != p.Id))
            .Select(p => new UnassignedStudentDto(p.Id, p.FirstName, p.LastName, s.AttendanceOn(p.Id, State.Today)?.Status)).ToList();
        var my = mine is null ? null : g.Assign.FirstOrDefault(x => x.StudentId == mine);
        return new ClassSeatingDto(c.Id, c.Name, g.Rows, g.Tables, g.Seats, seats, unassigned,
            my is null ? null : $"الصف {my.RowIndex + 1} · الطاولة {my.TableIndex + 1} · المقعد {my.SeatIndex + 1}");
    }

    public static CurriculumMediaDto Media(Content c, int order) =>
        new(c.MediaId!.Value, "Pdf", $"api/v1/curriculum/media/{c.MediaId}/file", c.TitleAr, c.Kind, order, null, c.File, "application/pdf");
}

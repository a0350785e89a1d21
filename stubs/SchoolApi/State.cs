// Part of the SchoolApi stand-in (the school's API server): the in-memory state, loaded from seed.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.DataProtection;
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public sealed class User
{
    public Guid Id; public string Name = "", Email = ""; public List<string> Roles = new();
    public string? Code, Phone, Password, StaffType; public List<Guid> Children = new();
    public bool Is(string role) => Roles.Contains(role, StringComparer.OrdinalIgnoreCase);
}
public sealed class Subject { public string Code = "", NameAr = ""; }
public sealed class Slot { public int Day; public TimeOnly Start, End; public string Subject = ""; public int Cycle; }
public sealed class Seating { public int Rows = 3, Tables = 2, Seats = 2; public List<SeatAssignmentWrite> Assign = new(); }
public sealed class ClassRoom
{
    public Guid Id, TeacherId; public string Name = "", QrCode = ""; public int GradeLevel;
    public List<Slot> Slots = new(); public Seating Seating = new();
}
public sealed class Guardian { public Guid Id; public string FirstName = "", LastName = "", Phone = "", Email = "", Kind = ""; public bool CanPickup; }
public sealed class Pupil
{
    public Guid Id, ClassId; public string FirstName = "", LastName = "", QrCode = "", Gender = "";
    public DateOnly Birth; public bool Photo; public string? Allergies, MedicalNotes, EmergencyPhone, PreferredName, History, Today;
    public List<Guardian> Guardians = new();
    public string FullName => $"{FirstName} {LastName}";
}
public sealed class Attendance
{
    public Guid StudentId; public DateOnly Date; public string Status = "Present", Method = "", Gate = "";
    public DateTimeOffset? CheckInAt, CheckOutAt, MealAt; public string? Reason;
}
public sealed class DayEvent { public Guid Id = Guid.NewGuid(), StudentId; public string Type = "", Title = "", IconKey = ""; public string? Body; public double Hour; public DateTimeOffset At; }
public sealed class Notice { public Guid Id = Guid.NewGuid(); public Guid? UserId, StudentId; public string EventKey = "", Title = "", Body = ""; public int HoursAgo; public DateTimeOffset At; }
public sealed class Homework { public Guid Id = Guid.NewGuid(), ClassId; public Guid? StudentId; public string Title = "", Instructions = ""; public int Day, Due; public DateOnly AssignedOn; public DateOnly? DueOn; }
public sealed class Meeting { public Guid Id = Guid.NewGuid(), StudentId, ParentId; public int Day; public DateOnly Date; public string Time = "", Status = "Pending"; public string? Note, Reply; }
public sealed class Note { public Guid Id = Guid.NewGuid(), StudentId, AuthorId; public string Title = "", Body = "", Role = "", AuthorName = ""; public string? To; public bool Important; public int HoursAgo; public DateTimeOffset At; }
public sealed class Content
{
    public Guid Id; public Guid? MediaId; public string Kind = "Lesson", TitleAr = "", BodyAr = ""; public string? Idea, Example, Hints, ForParent, File;
}
public sealed class Lesson
{
    public Guid Id; public string Year = "", Subject = "", TitleAr = "", UnitAr = "", LessonKind = "General"; public int Grade, Term = 1;
    public string? Competency; public List<Content> Contents = new();
}
public sealed class Tally { public Guid StudentId, ItemId; public string Term = ""; public int Positive, Negative; }
public sealed class Grade { public Guid StudentId; public string Term = ""; public decimal? Quiz, Exam; }
public sealed class JournalSlot { public Guid Id = Guid.NewGuid(), TeacherId; public Guid? ClassId; public DayOfWeek Day; public int Period; public string SessionType = ""; public bool Recurring = true; public DateOnly? Date; public string? Notes; }
public sealed class Insight
{
    public Guid Id = Guid.NewGuid(), StudentId; public Guid? LessonId; public string Subject = "", ObjectiveAr = "", Status = "", Trend = "", SummaryAr = "", RecommendationAr = "";
    public double? Percent; public List<string> Evidence = new(); public bool Shared;
}
public sealed class SupNote { public Guid Id = Guid.NewGuid(), StudentId, AuthorId; public string Kind = "", Body = ""; public bool FollowUp; public int HoursAgo; public DateTimeOffset At; }
public sealed class Recess { public Guid Id = Guid.NewGuid(); public string Yard = ""; public int Headcount; public DateTimeOffset StartedAt; public DateTimeOffset? EndedAt; public List<SupervisorAlertDto> Issues = new(); }
public sealed record Assignment(Guid ClassId, Guid LessonId, Guid? ContentId, DateTimeOffset At);
public sealed record Visit(Guid StudentId, Guid By, string Action, DateTimeOffset At);
public sealed record StudyHall(Guid ClassId, Guid By, int Present, int Absent, DateTimeOffset At);
public sealed record Absence(Guid TeacherId, DateOnly Date, string Reason, Guid? ClassId);

/// <summary>The whole school. Every request runs under one lock (see SchoolApiServer), so plain lists do.</summary>
public sealed class State
{
    public SchoolDto School = null!;
    public List<Subject> Subjects = new();
    public List<User> Users = new();
    public List<ClassRoom> Classes = new();
    public List<Pupil> Students = new();
    public List<Attendance> Attendance = new();
    public List<DayEvent> Events = new();
    public List<Notice> Notifications = new();
    public List<Homework> Homework = new();
    public List<Meeting> Meetings = new();
    public List<Note> Notebook = new();
    public List<Lesson> Lessons = new();
    public List<MonitoringItemDto> MonitoringItems = new();
    public ContinuousMonitoringSettingsDto MonitoringSettings = new(10, 20, 0.25m, 20, 18, 16, 14);
    public List<Tally> Tallies = new();
    public List<Grade> Grades = new();
    public List<TeacherSessionTypeDto> SessionTypes = new();
    public List<JournalSlot> Journal = new();
    public List<Insight> Insights = new();
    public List<SupNote> SupervisorNotes = new();
    public List<Recess> Recesses = new();
    public List<Assignment> Assignments = new();
    public List<Visit> Visits = new();
    public List<StudyHall> StudyHalls = new();
    public List<Absence> TeacherAbsences = new();
    public ITimeLimitedDataProtector Tokens = null!;
    public Dictionary<Guid, (ActivityDraftDto Draft, Guid? ClassId)> Drafts = new();

    public static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);
    public static bool SchoolDay(DateOnly d) => d.DayOfWeek is not (DayOfWeek.Friday or DayOfWeek.Saturday);

    /// <summary>Seed ids may be any text: a non-Guid key becomes the same Guid on every start.</summary>
    public static Guid Key(string s) => Guid.TryParse(s, out var g) ? g : new Guid(MD5.HashData(Encoding.UTF8.GetBytes(s)));

    sealed class KeyConverter : JsonConverter<Guid>
    {
        public override Guid Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) => Key(r.GetString() ?? "");
        public override void Write(Utf8JsonWriter w, Guid v, JsonSerializerOptions o) => w.WriteStringValue(v);
    }

    public static State Load(string file)
    {
        var opt = new JsonSerializerOptions(MinevoApiClient.Json) { IncludeFields = true, Converters = { new KeyConverter() } };
        var s = JsonSerializer.Deserialize<State>(File.ReadAllText(file), opt) ?? new State();
        s.School ??= new SchoolDto(Key("school"), "مدرسة", "École", "", "", "ar", true);
        var now = DateTimeOffset.Now;
        var term = MinevoApiClient.DefaultTermKey();
        foreach (var n in s.Notifications) n.At = now.AddHours(-n.HoursAgo);
        foreach (var n in s.Notebook) { n.At = now.AddHours(-n.HoursAgo); s.Author(n, s.UserById(n.AuthorId)); }
        foreach (var n in s.SupervisorNotes) n.At = now.AddHours(-n.HoursAgo);
        foreach (var h in s.Homework) { h.AssignedOn = Today.AddDays(h.Day); h.DueOn = h.Due == 0 ? null : Today.AddDays(h.Due); }
        foreach (var m in s.Meetings) m.Date = Today.AddDays(m.Day);
        foreach (var t in s.Tallies.Where(t => t.Term == "")) t.Term = term;
        foreach (var g in s.Grades.Where(g => g.Term == "")) g.Term = term;
        // Each pupil's history letters (P present, L late, A absent, - nothing) fill the school days before today, oldest first.
        foreach (var p in s.Students.Where(p => !string.IsNullOrEmpty(p.History)))
        {
            var d = Today;
            for (var i = p.History!.Length - 1; i >= 0; i--)
            {
                do d = d.AddDays(-1); while (!SchoolDay(d));
                var st = p.History[i] switch { 'P' => "Present", 'L' => "Late", 'A' => "Absent", _ => null };
                if (st is null) continue;
                var at = new DateTimeOffset(d.ToDateTime(new TimeOnly(st == "Late" ? 8 : 7, st == "Late" ? 25 : 50)));
                s.Attendance.Add(new Attendance
                {
                    StudentId = p.Id, Date = d, Status = st, Method = "Qr",
                    CheckInAt = st == "Absent" ? null : at, CheckOutAt = st == "Absent" ? null : at.Date.AddHours(15.5),
                    MealAt = st == "Absent" ? null : at.Date.AddHours(12), Reason = st == "Absent" ? "غياب" : null,
                });
                if (st == "Absent") continue;
                s.Events.Add(new DayEvent { StudentId = p.Id, Type = "Entered", Title = st == "Late" ? "دخول المدرسة (متأخر)" : "دخول المدرسة", IconKey = "enter", At = at });
                s.Events.Add(new DayEvent { StudentId = p.Id, Type = "Meal", Title = "تناول الغداء في المطعم", IconKey = "meal", At = at.Date.AddHours(12) });
                s.Events.Add(new DayEvent { StudentId = p.Id, Type = "Exited", Title = "خروج من المدرسة", IconKey = "exit", At = at.Date.AddHours(15.5) });
            }
        }
        // Today: a pupil's "today" letter checks them in this morning; seeded events carry their hour of today.
        // What is seeded never lies ahead of this moment: an hour still to come is now, and events keep their seeded order.
        foreach (var p in s.Students.Where(p => p.Today is "P" or "L"))
        {
            var at = new DateTimeOffset(Today.ToDateTime(new TimeOnly(p.Today == "L" ? 8 : 7, p.Today == "L" ? 20 : 50)));
            s.Attendance.Add(new Attendance { StudentId = p.Id, Date = Today, Status = p.Today == "L" ? "Late" : "Present", Method = "Qr", CheckInAt = at > now ? now : at });
            s.Events.Add(new DayEvent { StudentId = p.Id, Type = "Entered", Title = p.Today == "L" ? "دخول القسم (متأخر)" : "دخول القسم", IconKey = "enter", At = at });
        }
        foreach (var e in s.Events.Where(e => e.Hour > 0)) e.At = new DateTimeOffset(Today.ToDateTime(TimeOnly.MinValue)).AddHours(e.Hour);
        s.Events = s.Events.OrderBy(e => e.At).ToList();
        foreach (var e in s.Events.Where(e => e.At > now)) e.At = now;
        return s;
    }

    // ---- look-ups and scoping ----

    public User? UserById(Guid id) => Users.FirstOrDefault(u => u.Id == id);
    public User? UserOf(string token)
    {
        try { return Guid.TryParse(Tokens.Unprotect(token), out var id) ? UserById(id) : null; }
        catch (CryptographicException) { return null; }
    }
    public ClassRoom? ClassOf(Pupil p) => Classes.FirstOrDefault(c => c.Id == p.ClassId);
    public Pupil? Pupil(Guid id) => Students.FirstOrDefault(p => p.Id == id);
    public string SubjectName(string code) => Subjects.FirstOrDefault(x => x.Code == code)?.NameAr ?? code;
    public static bool IsStaffWide(User u) => u.Is("Supervisor") || u.Is("GateStaff") || u.Is("SchoolAdmin");

    /// <summary>A teacher sees their classes, a parent their children's classes, the supervisor every class.</summary>
    public List<ClassRoom> ClassesOf(User u) =>
        IsStaffWide(u) ? Classes
        : u.Is("Teacher") ? Classes.Where(c => c.TeacherId == u.Id).ToList()
        : Classes.Where(c => StudentsOf(u).Any(p => p.ClassId == c.Id)).ToList();

    public List<Pupil> StudentsOf(User u) =>
        IsStaffWide(u) ? Students
        : u.Is("Teacher") ? Students.Where(p => Classes.Any(c => c.Id == p.ClassId && c.TeacherId == u.Id)).ToList()
        : Students.Where(p => u.Children.Contains(p.Id)).ToList();

    public Pupil? VisiblePupil(User u, Guid id) => StudentsOf(u).FirstOrDefault(p => p.Id == id);
    public ClassRoom? VisibleClass(User u, Guid id) => ClassesOf(u).FirstOrDefault(c => c.Id == id);
    public IEnumerable<User> ParentsOf(Guid studentId) => Users.Where(u => u.Children.Contains(studentId));

    public void Author(Note n, User? u)
    {
        if (u is null) return;
        n.AuthorId = u.Id; n.AuthorName = u.Name;
        n.Role = u.Is("Parent") ? "Parent" : u.Is("Teacher") ? "Teacher" : "Admin";
    }

    public void Notify(Guid userId, Guid? studentId, string key, string title, string body) =>
        Notifications.Add(new Notice { UserId = userId, StudentId = studentId, EventKey = key, Title = title, Body = body, At = DateTimeOffset.Now });

    public void NotifyParents(Guid studentId, string key, string title, string body)
    {
        foreach (var u in ParentsOf(studentId)) Notify(u.Id, studentId, key, title, body);
    }

    public Attendance? AttendanceOn(Guid studentId, DateOnly d) => Attendance.FirstOrDefault(a => a.StudentId == studentId && a.Date == d);

    public Attendance TodayRecord(Guid studentId)
    {
        var a = AttendanceOn(studentId, Today);
        if (a is null) Attendance.Add(a = new Attendance { StudentId = studentId, Date = Today, Status = "" });
        return a;
    }

    public void AddEvent(Guid studentId, string type, string title, string? body, string icon) =>
        Events.Add(new DayEvent { StudentId = studentId, Type = type, Title = title, Body = body, IconKey = icon, At = DateTimeOffset.Now });

    // ---- DTOs ----

    public StudentDto Dto(Pupil p)
    {
        var c = ClassOf(p);
        return new StudentDto(p.Id, p.FirstName, p.LastName, p.Birth, c?.GradeLevel ?? 0, p.QrCode, c?.Id, c?.Name,
            p.Photo ? $"/api/v1/students/{p.Id}/photo" : null, p.Gender, p.Allergies, p.MedicalNotes, p.EmergencyPhone,
            null, p.PreferredName, School.Wilaya, School.Commune, null);
    }

    public ClassRoomDto Dto(ClassRoom c) => new(c.Id, c.Name, c.GradeLevel, Key("2026-2027"), c.QrCode, UserById(c.TeacherId)?.Name);

    public MeDto Me(User u) => new(u.Id, u.Email, u.Name, "ar", School.Id, u.Roles, new List<string>(), false);

    public NotificationDto Dto(Notice n) => new(n.Id, n.UserId, n.StudentId, n.EventKey, n.Title, n.Body, n.At);

    public (int Pos, int Neg) Points(Guid studentId, string term)
    {
        var t = Tallies.Where(x => x.StudentId == studentId && x.Term == term).ToList();
        return (t.Sum(x => x.Positive), t.Sum(x => x.Negative));
    }

    /// <summary>The average is the mean of the monitoring mark and the scores entered; none before a quiz or exam is entered.</summary>
    public GradeBookRowDto GradeRow(Pupil p, string term)
    {
        var (pos, neg) = Points(p.Id, term);
        var mark = ContinuousMark(pos, neg);
        var g = Grades.FirstOrDefault(x => x.StudentId == p.Id && x.Term == term);
        var scores = new[] { g?.Quiz, g?.Exam }.Where(x => x is not null).Select(x => x!.Value).ToList();
        decimal? avg = scores.Count == 0 ? null : Math.Round((mark + scores.Sum()) / (scores.Count + 1), 2);
        return new GradeBookRowDto(p.Id, p.FirstName, p.LastName, mark, g?.Quiz, g?.Exam, avg);
    }

    public List<Pupil> InClass(Guid classId) => Students.Where(p => p.ClassId == classId).OrderBy(p => p.LastName).ThenBy(p => p.FirstName).ToList();

    /// <summary>Monitoring mark: base + coefficient × (positives − negatives), kept between 0 and the ceiling the negatives allow.</summary>
    public decimal ContinuousMark(int pos, int neg)
    {
        var s = MonitoringSettings;
        var ceiling = neg <= 3 ? s.CeilingNeg0To3 : neg <= 7 ? s.CeilingNeg4To7 : neg <= 11 ? s.CeilingNeg8To11 : s.CeilingNeg12Plus;
        return Math.Clamp(s.BaseMark + s.PointCoefficient * (pos - neg), 0, Math.Min(s.MaxMark, ceiling));
    }
}

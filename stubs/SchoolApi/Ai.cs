// Part of the SchoolApi stand-in (the school's API server): the assistant, a plain composer of text from the request and the school's records (no model).
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class Ai
{
    static string Status(string? st) => st switch { "Present" => "حاضر(ة)", "Late" => "وصل(ت) متأخراً", "Absent" => "غائب(ة)", _ => "لم يُسجَّل حضوره بعد" };

    /// <summary>A notebook note to a pupil's parents (or a class's) built around the teacher's prompt and the pupil's record.</summary>
    public static string NotebookDraft(State s, User teacher, Pupil? p, ClassRoom? cls, string? prompt)
    {
        var lines = new List<string>
        {
            p is not null ? $"السيد(ة) ولي التلميذ(ة) {p.FullName}،" : $"السادة أولياء تلاميذ {cls?.Name ?? "القسم"}،",
            "تحية طيبة وبعد،",
        };
        if (!string.IsNullOrWhiteSpace(prompt)) lines.Add($"نود إعلامكم بما يلي: {prompt.Trim().TrimEnd('.')}.");
        if (p is not null)
        {
            var today = Status(s.AttendanceOn(p.Id, State.Today)?.Status);
            var m = CommonEndpoints.Month(s, p.Id, State.Today.Year, State.Today.Month);
            lines.Add($"{p.FirstName} اليوم: {today}. هذا الشهر: {m.PresentDays + m.LateDays} يوم حضور منها {m.LateDays} تأخر، و{m.AbsentDays} غياب.");
            var (pos, neg) = s.Points(p.Id, MinevoApiClient.DefaultTermKey());
            if (pos + neg > 0) lines.Add($"في المراقبة المستمرة: {pos} ملاحظة إيجابية و{neg} سلبية (العلامة {s.ContinuousMark(pos, neg):0.##}/20).");
            var hw = s.Homework.Where(h => h.ClassId == p.ClassId && (h.StudentId is null || h.StudentId == p.Id) && h.DueOn >= State.Today).OrderBy(h => h.DueOn).FirstOrDefault();
            if (hw is not null) lines.Add($"نذكّركم بالواجب «{hw.Title}» للتسليم يوم {hw.DueOn:dd/MM}.");
        }
        lines.Add("نشكر لكم حسن المتابعة والتعاون.");
        lines.Add($"الأستاذ(ة) {teacher.Name}");
        return string.Join("\n", lines);
    }

    /// <summary>The family assistant: explains, gives a similar exercise or a hint step from the lesson's own texts.</summary>
    public static string ParentAnswer(State s, Lesson? lesson, Pupil? p, string action, string? phase, string? subject, string? title, string? question, bool allowFinal, int hint)
    {
        var c = lesson?.Contents.FirstOrDefault(x => x.Idea is not null) ?? lesson?.Contents.FirstOrDefault();
        var name = p?.PreferredName ?? p?.FirstName ?? "طفلك";
        var lessonTitle = lesson?.TitleAr ?? title ?? "الدرس";
        var subj = lesson is null ? subject ?? "" : s.SubjectName(lesson.Subject);
        var hints = (c?.Hints ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
        var lines = new List<string> { $"درس «{lessonTitle}»{(subj == "" ? "" : $" في مادة {subj}")} — لـ{name}:" };
        switch (action, phase)
        {
            case ("SimilarExercise", _):
                lines.Add(c?.Example is { } ex ? $"مثال من الدرس: {ex}" : $"راجع مع {name} مثالاً من كراس القسم.");
                lines.Add($"تمرين مشابه: غيّر الأعداد أو الكلمات في هذا المثال واطلب من {name} أن يحله بالطريقة نفسها، ثم قارنا الخطوات معاً.");
                break;
            // A HintStep in the Final phase skips this case and reaches the Final one. Any action
            // in the Hint phase lands here.
            case ("HintStep", not "Final") or (_, "Hint"):
                // The hint number is clamped to the split hints: hint 5 with three hints shows the
                // third hint, and hint 0 shows the first.
                var n = Math.Clamp(hint, 1, Math.Max(1, hints.Length));
                lines.Add(hints.Length == 0 ? "تلميح: ابدأ بقراءة السؤال بصوت عالٍ وحدّد المطلوب." : $"تلميح {n}: {hints[n - 1]}");
                break;
            case (_, "Example"):
                lines.Add(c?.Example is { } e ? $"مثال: {e}" : $"مثال: اختر مع {name} مثالاً من الحياة اليومية يناسب «{lessonTitle}».");
                break;
            case (_, "Final"):
                lines.Add(allowFinal && c is not null ? $"الحل والشرح: {c.BodyAr}" : "نقترح ألّا نعطي الحل مباشرة: جرّبا التلميحات أولاً ثم تحقّقا من النتيجة معاً.");
                break;
            default:
                lines.Add(c?.Idea is { } idea ? $"الفكرة: {idea}." : $"الفكرة الأساسية في «{lessonTitle}» كما وردت في الدرس.");
                if (c is not null) lines.Add(c.BodyAr);
                if (c?.ForParent is { } tip) lines.Add($"نصيحة للولي: {tip}");
                break;
        }
        if (!string.IsNullOrWhiteSpace(question)) lines.Add($"(سؤالكم: {question.Trim()})");
        return string.Join("\n", lines);
    }

    /// <summary>An activity draft: questions taken from the lesson's texts, as many as asked.</summary>
    public static ActivityDraftDto Activity(State s, Lesson l, string type, string difficulty, int count, int minutes)
    {
        var texts = l.Contents.SelectMany(c => new[] { c.Idea, c.Example, c.BodyAr }.Concat((c.Hints ?? "").Split('|'))).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
        // Count is clamped to 1..20. Even indexes give open questions; odd indexes give true/false
        // questions whose answer is always the first option. Questions cycle through the lesson's
        // texts, so question 4 with three texts reuses the first text.
        var qs = Enumerable.Range(0, Math.Clamp(count, 1, 20)).Select(i =>
        {
            var t = texts.Count == 0 ? l.TitleAr : texts[i % texts.Count]!;
            return new ActivityQuestionDto(Guid.NewGuid(), i % 2 == 0 ? "Open" : "TrueFalse",
                i % 2 == 0 ? $"({i + 1}) اشرح بكلماتك: {t}" : $"({i + 1}) صحيح أم خطأ؟ «{t}»",
                i % 2 == 0 ? new List<string>() : new List<string> { "صحيح", "خطأ" }, i % 2 == 0 ? t : "صحيح",
                $"مأخوذ من درس «{l.TitleAr}».", l.Contents.FirstOrDefault()?.Idea ?? l.TitleAr, difficulty);
        }).ToList();
        var label = type switch { "Homework" => "واجب منزلي", "Quiz" => "تقويم", "Remedial" => "مراجعة", "Support" => "دعم", "Challenge" => "تحدّي", _ => type };
        return new ActivityDraftDto(Guid.NewGuid(), $"{label}: {l.TitleAr}",
            $"نشاط مدته {minutes} دقيقة حول «{l.TitleAr}» ({s.SubjectName(l.Subject)}، السنة {l.Grade}). أجب عن الأسئلة {qs.Count}.",
            new List<string> { l.Contents.FirstOrDefault()?.Idea ?? l.TitleAr }, qs, difficulty, minutes, l.Id,
            l.Contents.Select(c => c.Id).ToList(), true, "Draft", type, "ar", null, $"من درس «{l.TitleAr}»");
    }
}

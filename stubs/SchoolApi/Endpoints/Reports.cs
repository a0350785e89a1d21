// Part of the SchoolApi stand-in (the school's API server): printable HTML reports and the curriculum files (small PDFs made from the lesson).
using System.Net;
using System.Text;
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class ReportEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/reports/classes/{id:guid}/attendance.html", (Guid id, DateOnly? from, DateOnly? to, HttpContext ctx, State s) =>
        {
            if (ctx.Me().Is("Parent") || s.VisibleClass(ctx.Me(), id) is not { } c) return Api.NotFound("القسم غير موجود");
            var f = from ?? new DateOnly(State.Today.Year, State.Today.Month, 1);
            var t = to ?? State.Today;
            var days = Enumerable.Range(0, Math.Max(0, t.DayNumber - f.DayNumber + 1)).Select(f.AddDays).Where(State.SchoolDay).ToList();
            var rows = s.InClass(id).Select(p =>
            {
                var st = days.Select(d => s.AttendanceOn(p.Id, d)?.Status).ToList();
                int n(string x) => st.Count(y => y == x);
                var rate = days.Count == 0 ? 0 : 100.0 * (n("Present") + n("Late")) / days.Count;
                return Row(p.FullName, n("Present"), n("Late"), n("Absent"), $"{rate:0}%");
            });
            return Html($"تقرير الحضور — {c.Name}", $"<p>من {f:yyyy-MM-dd} إلى {t:yyyy-MM-dd} · {days.Count} يوم دراسة</p>" +
                Table(new[] { "التلميذ", "حاضر", "متأخر", "غائب", "نسبة الحضور" }, rows));
        });

        api.MapGet("/reports/classes/{id:guid}/grades.html", (Guid id, string? term, HttpContext ctx, State s) =>
        {
            if (ctx.Me().Is("Parent") || s.VisibleClass(ctx.Me(), id) is not { } c) return Api.NotFound("القسم غير موجود");
            var key = term ?? MinevoApiClient.DefaultTermKey();
            var rows = s.InClass(id).Select(p => s.GradeRow(p, key))
                .Select(r => Row($"{r.FirstName} {r.LastName}", r.ContinuousMark.ToString("0.00"), F(r.QuizScore), F(r.ExamScore), F(r.Average)));
            return Html($"كشف النقاط — {c.Name}", $"<p>الفصل {key}</p>" + Table(new[] { "التلميذ", "مراقبة", "فرض", "اختبار", "معدل" }, rows));
        });

        api.MapGet("/reports/students/{id:guid}/summary.html", (Guid id, HttpContext ctx, State s) =>
        {
            if (s.VisiblePupil(ctx.Me(), id) is not { } p) return Api.NotFound("التلميذ غير موجود");
            var key = MinevoApiClient.DefaultTermKey();
            var m = CommonEndpoints.Month(s, id, State.Today.Year, State.Today.Month);
            var g = s.GradeRow(p, key);
            var items = s.MonitoringItems.Select(i => s.Tallies.FirstOrDefault(x => x.StudentId == id && x.ItemId == i.Id && x.Term == key) is { } t
                ? Row(i.TitleAr, t.Positive, t.Negative, t.Positive - t.Negative) : Row(i.TitleAr, 0, 0, 0));
            return Html($"ملخص التلميذ(ة) {p.FullName}",
                $"<p>{E(s.ClassOf(p)?.Name)} · {E(s.School.NameAr)}</p><h2>الحضور — {m.Month:00}/{m.Year}</h2>" +
                Table(new[] { "أيام الدراسة", "حاضر", "متأخر", "غائب", "نسبة الحضور" }, new[] { Row(m.SchoolDays, m.PresentDays, m.LateDays, m.AbsentDays, $"{m.PresenceRate:0}%") }) +
                $"<h2>النتائج — {key}</h2>" + Table(new[] { "مراقبة", "فرض", "اختبار", "معدل" }, new[] { Row(g.ContinuousMark.ToString("0.00"), F(g.QuizScore), F(g.ExamScore), F(g.Average)) }) +
                "<h2>المراقبة المستمرة</h2>" + Table(new[] { "البند", "إيجابي", "سلبي", "الرصيد" }, items));
        });

        api.MapGet("/curriculum/media/{id:guid}/file", (Guid id, State s) =>
        {
            var hit = s.Lessons.SelectMany(l => l.Contents.Select(c => (l, c))).FirstOrDefault(x => x.c.MediaId == id);
            if (hit.c is null) return Api.NotFound("الملف غير موجود");
            var (l, c) = hit;
            var pdf = Pdf(c.TitleAr, new[]
            {
                "Minevo - curriculum " + l.Year, $"Grade {l.Grade} - {l.Subject} - term {l.Term} - {c.Kind}",
                "File: " + c.File, "Lesson: " + l.Id, $"Sections: {l.Contents.Count}, text length {c.BodyAr.Length}",
            });
            return Results.File(pdf, "application/pdf", c.File ?? "lesson.pdf");
        });
    }

    static string E(object? v) => WebUtility.HtmlEncode(Convert.ToString(v) ?? "");
    static string F(decimal? v) => v?.ToString("0.00") ?? "—";
    static string Row(params object?[] cells) => "<tr>" + string.Concat(cells.Select(c => $"<td>{E(c)}</td>")) + "</tr>";
    static string Table(IEnumerable<string> head, IEnumerable<string> rows) =>
        "<table><thead><tr>" + string.Concat(head.Select(h => $"<th>{E(h)}</th>")) + "</tr></thead><tbody>" + string.Concat(rows) + "</tbody></table>";

    static IResult Html(string title, string body) => Results.Content(
        $"<!DOCTYPE html><html lang=\"ar\" dir=\"rtl\"><head><meta charset=\"utf-8\"><title>{E(title)}</title><style>body{{font-family:sans-serif;margin:24px}}" +
        "table{border-collapse:collapse;width:100%;margin:8px 0}th,td{border:1px solid #999;padding:4px 8px;text-align:right}th{background:#eee}</style></head>" +
        $"<body><h1>{E(title)}</h1>{body}<p><small>أُنشئ في {DateTime.Now:yyyy-MM-dd HH:mm}</small></p></body></html>", "text/html; charset=utf-8");

    /// <summary>A valid one-page PDF: the lines in Helvetica (ASCII), the Arabic title as the document title.</summary>
    static byte[] Pdf(string title, IEnumerable<string> lines)
    {
        static string Esc(string t) => new string(t.Select(ch => ch < 128 ? ch : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var text = string.Join("\n", lines.Select((l, i) => $"BT /F1 {(i == 0 ? 18 : 12)} Tf 56 {780 - i * 28} Td ({Esc(l)}) Tj ET"));
        var objs = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
            $"<< /Title <FEFF{Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(title))}> /Producer (Minevo SchoolApi stand-in) >>",
        };
        var sb = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objs.Length; i++) { offsets.Add(sb.Length); sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n"); }
        var xref = sb.Length;
        sb.Append($"xref\n0 {objs.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
        sb.Append($"trailer\n<< /Size {objs.Length + 1} /Root 1 0 R /Info {objs.Length} 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }
}

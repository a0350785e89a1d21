/*
 * Runs a parent-facing assistant page. On first load it needs an access token and a selected
 * child, and redirects if either is absent. It then loads the child's classroom lesson catalog,
 * and uses a built-in list when the API returns nothing or throws. Picking a subject fills the
 * lesson list, and picking a lesson captures its ids; each choice clears the old answer, resets
 * the hint level and stops speech. AskHint and AskCustom both go through Ask, which sends one AI
 * request with the current selection and stores the reply, which can be spoken automatically or
 * through ToggleSpeak.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.ParentMaui.Components.Pages;

/// <summary>Assistant: Subject → Lesson → specific actions.</summary>
[Route("/assistant")]
public partial class FamilyAssistant : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts true so the page can show a loading state until the catalog load finishes, whichever
    /// way it ends.
    /// </summary>
    private bool _loading = true;
    private bool _busy, _allowFinal;
    private bool _speaking;
    private bool _autoSpeak = true;
    private List<FamilyCatalogSubjectDto> _catalog = [];
    private List<FamilyCatalogLessonDto> _lessons = [];
    private string? _subject, _lessonTitle;
    private string? _answer, _error;
    /// <summary>
    /// Hint level sent with each request: it starts at 1, rises to at most 3 through AskHint, and
    /// returns to 1 whenever the subject or lesson changes.
    /// </summary>
    private int _hint = 1;
    private string? _custom;
    /// <summary>
    /// Ids of the chosen lesson as given by the catalog entry; both are null before a lesson is
    /// picked, or when the entry carries none.
    /// </summary>
    private Guid? _teacherLessonId, _curriculumLessonId;

    protected override async Task OnInitializedAsync()
    {
        var tok = await Tokens.GetAccessTokenAsync();
        if (string.IsNullOrEmpty(tok))
        {
            Nav.NavigateTo("/login", false, false);
            return;
        }

        Child.LoadFromPreferences();
        if (!Child.HasChild)
        {
            Nav.NavigateTo("/select-child", false, false);
            return;
        }

        // Saved auto-speak choice, defaulting to true; Ask writes the current value back after
        // every successful reply.
        _autoSpeak = Preferences.Default.Get("minevo_auto_speak", true);

        try
        {
            // A null result is treated like an empty catalog, so both cases get the same built-in
            // fallback.
            _catalog = await Api.GetFamilyLessonCatalogAsync(Child.ClassRoomId) ?? [];
            if (_catalog.Count == 0)
            {
                _catalog =
                [
                    new("رياضيات",
                    [
                        new("الجمع", "Math"), new("الطرح", "Math"), new("الجداول الصغيرة", "Math"),
                        new("الأشكال الهندسية", "Math"), new("العد حتى 20", "Math"), new("المقارنة", "Math")
                    ]),
                    new("عربية",
                    [
                        new("القراءة", "Reading"), new("الكتابة", "Writing"), new("الإملاء", "Writing"),
                        new("فهم النص", "Reading"), new("الحروف", "Reading")
                    ]),
                    new("فرنسية",
                    [
                        new("Lecture", "Reading"), new("Écriture", "Writing"), new("Vocabulaire", "General"),
                        new("Salutations", "General")
                    ]),
                    new("إسلامية",
                    [
                        new("آداب الإسلام", "General"), new("سور قصيرة", "Reading")
                    ]),
                    new("تربية علمية",
                    [
                        new("الكائنات الحية", "General"), new("الحواس", "General")
                    ])
                ];
            }
        }
        catch
        {
            // A failed request gets a shorter built-in catalog than the empty-result case, so the
            // page still offers subjects to choose.
            _catalog =
            [
                new("رياضيات",
                [
                    new("الجمع", "Math"), new("الطرح", "Math"), new("الجداول الصغيرة", "Math"),
                    new("الأشكال الهندسية", "Math"), new("العد حتى 20", "Math")
                ]),
                new("عربية",
                [
                    new("القراءة", "Reading"), new("الكتابة", "Writing"), new("الإملاء", "Writing"),
                    new("الحروف", "Reading")
                ]),
                new("فرنسية",
                [
                    new("Lecture", "Reading"), new("Vocabulaire", "General")
                ]),
                new("إسلامية",
                [
                    new("آداب الإسلام", "General"), new("سور قصيرة", "Reading")
                ]),
                new("تربية علمية",
                [
                    new("الكائنات الحية", "General")
                ])
            ];
        }
        finally
        {
            // Runs after success or failure, but the redirect paths return before the try, so
            // _loading stays true on them.
            _loading = false;
        }
    }

    /// <summary>
    /// Called after _subject changes; matching is exact string equality, so a subject not in the
    /// catalog leaves _lessons empty.
    /// </summary>
    private void OnSubject()
    {
        var s = _catalog.FirstOrDefault(x => x.Subject == _subject);
        _lessons = s?.Lessons?.ToList() ?? [];
        _lessonTitle = null;
        _teacherLessonId = _curriculumLessonId = null;
        _answer = null;
        _hint = 1;
        Speech.Stop();
        _speaking = false;
    }

    private void OnLesson()
    {
        // Titles are matched by equality, so duplicate titles resolve to the first matching
        // lesson.
        var l = _lessons.FirstOrDefault(x => x.Title == _lessonTitle);
        _teacherLessonId = l?.TeacherLessonId;
        _curriculumLessonId = l?.CurriculumLessonId;
        _answer = null;
        _hint = 1;
        Speech.Stop();
        _speaking = false;
    }

    private async Task AskHint()
    {
        await Ask("HintStep", "Hint", "طفلي لم يفهم — أعطني تلميحاً دون الحل النهائي");
        // Incremented after the request, so the first hint goes out at level 1, the second at 2,
        // and every later one at 3.
        if (_hint < 3)
            _hint++;
    }

    private async Task AskCustom()
    {
        var msg = (_custom ?? "").Trim();
        if (string.IsNullOrWhiteSpace(msg))
        {
            _error = "اكتب سؤالك";
            return;
        }

        // Fills a missing selection from the first catalog entries before the request; Ask then
        // fills anything still empty.
        if (string.IsNullOrEmpty(_subject))
            _subject = _catalog.FirstOrDefault()?.Subject;

        if (string.IsNullOrEmpty(_lessonTitle))
            _lessonTitle = _lessons.FirstOrDefault()?.Title ?? "درس";

        await Ask("ExplainLesson", "Idea", msg);
    }

    private async Task Ask(string action, string phase, string intent)
    {
        if (!Child.ChildId.HasValue)
            return;

        // Ensures the prompt always names a subject and lesson; with an empty catalog both fall
        // back to fixed placeholder strings.
        if (string.IsNullOrEmpty(_subject))
            _subject = _catalog.FirstOrDefault()?.Subject ?? "عام";
        if (string.IsNullOrEmpty(_lessonTitle))
            _lessonTitle = _lessons.FirstOrDefault()?.Title ?? "درس";

        _busy = true;
        _error = null;
        Speech.Stop();
        _speaking = false;
        try
        {
            // The intent is joined with the subject and lesson labels, so the context travels in
            // the question text as well as in the separate fields.
            var q = $"{intent}. المادة {_subject}. الدرس {_lessonTitle}.";
            // allowFinal goes out true only when the toggle is set and the phase is "Final"; the
            // hint level is sent with every action.
            var reply = await Api.ParentAiAsync(
                action, q,
                Child.ChildId,
                Child.ClassRoomId,
                null,
                subject: _subject,
                lessonTitle: _lessonTitle,
                teacherLessonId: _teacherLessonId,
                phase: phase,
                allowFinal: _allowFinal && phase == "Final",
                hintLevel: _hint,
                curriculumLessonId: _curriculumLessonId);
            _answer = reply.Content;
            Preferences.Default.Set("minevo_auto_speak", _autoSpeak);

            if (_autoSpeak && !string.IsNullOrWhiteSpace(_answer))
                await SpeakNow();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task ToggleSpeak()
    {
        if (_speaking)
        {
            Speech.Stop();
            _speaking = false;
            return;
        }

        await SpeakNow();
    }

    private async Task SpeakNow()
    {
        if (string.IsNullOrWhiteSpace(_answer))
            return;

        // Set and rendered before awaiting, so the UI shows playback at once; the finally clears
        // it when speech ends, fails or is stopped.
        _speaking = true;
        StateHasChanged();
        try
        {
            await Speech.SpeakAsync(_answer);
        }
        catch
        {
            _error = "تعذّر تشغيل الصوت. ثبّت صوت العربية من إعدادات الهاتف.";
        }
        finally
        {
            _speaking = false;
        }
    }

    public void Dispose()
    {
        // Stops playback when the page is torn down, so speech does not continue after navigating
        // away.
        Speech.Stop();
    }
}

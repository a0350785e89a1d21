/*
 * Lets a signed-in teacher ask the AI for a draft note, optionally about one student. On load it
 * sends users without an access token to login, then lists students of the selected class plus
 * those with no class. If that filter leaves nobody, it lists every student instead. Draft posts
 * the prompt, the student id and the class id under "notebook-draft", then shows the returned
 * content or an error.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

public partial class Assistant
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    private List<StudentDto> _students = [];
    private string _studentId = "";
    private string _prompt = "ملاحظة إيجابية لولي الأمر عن مشاركة الطفل اليوم";
    private string? _draft, _error;
    private bool _busy;

    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        ClassCtx.Load();
        // Any failure while loading students is swallowed, which leaves the picker empty.
        try
        {
            var all = await Api.GetStudentsAsync() ?? [];
            _students = ClassCtx.HasClass
                ? all.Where(s => s.ClassRoomId == ClassCtx.ClassId || s.ClassRoomId is null).ToList()
                : all;
            if (_students.Count == 0) _students = all;
        }
        catch { }
    }

    private async Task Draft()
    {
        _busy = true;
        _error = null;
        try
        {
            // An empty or unparsable selection sends a null student id, so the draft is not tied
            // to any student.
            Guid? sid = Guid.TryParse(_studentId, out var g) ? g : null;
            var dto = await Api.TeacherAiAsync("notebook-draft", _prompt, sid, ClassCtx.ClassId);
            _draft = dto.Content;
        }
        catch (Exception ex) { _error = string.IsNullOrWhiteSpace(ex.Message) ? "تعذّر توليد المسودة" : ex.Message; }
        finally { _busy = false; }
    }
}

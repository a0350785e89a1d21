/*
 * Lets a signed-in user search for a student, write a categorized note about that student and
 * browse the existing notes. On initialization the page checks for a stored access token and
 * redirects to /login when there is none; otherwise it loads the notes through the API client.
 * Find replaces the picked student with the first search hit, which makes the note editor appear.
 * Save posts the note with the selected kind and follow-up flag, clears the text and checkbox, and
 * reloads the list. Every form input writes back into a private field through a change binder, and
 * those fields drive the next render.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.SupervisorMaui.Components.Pages;

[Route("/notes")]
public class Notes : ComponentBase
{
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] ITokenStore Tokens { get; set; } = default!;
    [Inject] MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Value is the string sent to the API and held in _kind, and Label is the text shown in the
    /// drop-down. The first entry matches the default of _kind, so the select and the field agree
    /// before the user picks anything.
    /// </summary>
    private static readonly (string Value, string Label)[] Kinds =
    {
        ("discipline", "انضباط"),
        ("behavior", "سلوك"),
        ("absence", "غياب"),
        ("late", "تأخر"),
        ("recess", "مشكلة أثناء الفسحة"),
        ("other", "أخرى"),
    };

    private string _q = "";
    /// <summary>
    /// Stays null until a search returns a hit. The editor card renders only while it is set, and
    /// Save needs it for the student Id.
    /// </summary>
    private SupervisorStudentHitDto? _picked;
    private string _kind = "discipline";
    private string _body = "";
    private bool _follow;
    /// <summary>
    /// Status text shown below the form once it is set. It is assigned after a save, and no code
    /// here clears it again.
    /// </summary>
    private string? _msg;
    private List<SupervisorNoteDto> _notes = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">ملاحظات الانضباط</h1>");
        builder.AddMarkupContent(3, "<p class=\"minevo-sub\">داخلية للإدارة/الأستاذ حسب النوع — ليست رسالة عشوائية للأولياء</p>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "minevo-field");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "placeholder", "التلميذ");
        builder.AddAttribute(8, "value", _q);
        // The binder fires on the input's change event (commit or blur), not on each keystroke, so
        // _q holds the last committed text when Find runs. SetUpdatesAttributeName tells the
        // renderer that the browser updates value itself.
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _q = v, _q));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "minevo-btn ghost sm");
        // Creating the callback with this as receiver makes the component re-render after Find
        // completes, which is how a newly picked student appears.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Find));
        builder.AddContent(13, "بحث");
        builder.CloseElement();

        if (_picked is not null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "minevo-card");

            builder.OpenElement(16, "strong");
            builder.AddContent(17, _picked.FirstName);
            builder.AddContent(18, " ");
            builder.AddContent(19, _picked.LastName);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "minevo-field");
            builder.AddMarkupContent(22, "<label>النوع</label>");
            builder.OpenElement(23, "select");
            builder.AddAttribute(24, "value", _kind);
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _kind = v, _kind));
            builder.SetUpdatesAttributeName("value");
            // Every option reuses sequence numbers 26 to 28. Constant sequence numbers inside a
            // loop are what the render-tree diff expects.
            foreach (var kind in Kinds)
            {
                builder.OpenElement(26, "option");
                builder.AddAttribute(27, "value", kind.Value);
                builder.AddContent(28, kind.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "minevo-field");
            builder.OpenElement(31, "textarea");
            builder.AddAttribute(32, "rows", "3");
            builder.AddAttribute(33, "placeholder", "الملاحظة");
            builder.AddAttribute(34, "value", _body);
            builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _body = v, _body));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(36, "label");
            builder.AddAttribute(37, "class", "minevo-sub");
            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "type", "checkbox");
            builder.AddAttribute(40, "checked", _follow);
            builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _follow = v, _follow));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(42, " يحتاج متابعة");
            builder.CloseElement();

            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "minevo-btn");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddContent(46, "حفظ");
            builder.CloseElement();

            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_msg))
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "minevo-ok");
            builder.AddContent(49, _msg);
            builder.CloseElement();
        }

        foreach (var note in _notes)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "minevo-card");

            builder.OpenElement(52, "strong");
            builder.AddContent(53, note.StudentName);
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "minevo-sub");
            builder.AddContent(56, note.Kind);
            builder.AddContent(57, " ");
            // Adds an empty string when no follow-up is needed, so each note card keeps the same
            // frame layout.
            builder.AddContent(58, note.NeedsFollowUp ? "· متابعة" : "");
            builder.CloseElement();

            builder.OpenElement(59, "p");
            builder.AddContent(60, note.Body);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The first render happens before the data arrives, so it shows an empty list. With no token
    /// the method returns right after redirecting and never requests notes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        _notes = await Api.GetSupervisorNotesAsync();
    }

    /// <summary>
    /// Sends _q as it stands, even when empty, and keeps only the first hit. With zero hits,
    /// FirstOrDefault yields null, the editor card disappears and the previous selection is
    /// dropped.
    /// </summary>
    private async Task Find()
    {
        var hits = await Api.SearchSupervisorStudentsAsync(_q);
        _picked = hits.FirstOrDefault();
    }

    private async Task Save()
    {
        // Does nothing, sending no request and setting no message, when no student is picked or
        // the body is empty or whitespace.
        if (_picked is null || string.IsNullOrWhiteSpace(_body)) return;
        await Api.AddSupervisorNoteAsync(_picked.Id, _kind, _body, _follow);
        // Only the text and checkbox are reset. The student and kind stay selected, so another
        // note for the same student can be entered straight away.
        _body = "";
        _follow = false;
        _msg = "حُفظت الملاحظة";
        // Reloads the whole list from the API instead of appending locally, so the new note
        // appears exactly as the server returns it.
        _notes = await Api.GetSupervisorNotesAsync();
    }
}

/*
 * Lists the children linked to the signed-in account and lets the user pick one. On init it
 * requires an access token (else /login) and restores any stored selection so the current child
 * can be marked. It then loads the students. If there is exactly one, it is selected automatically
 * and the app reloads at "/". Otherwise each student becomes a clickable card that calls Pick,
 * which stores the choice through SelectedChildContext and reloads at "/". Logout clears the
 * tokens and the stored child before reloading at /login.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.ParentMaui.Components.Pages;

[Route("/select-child")]
public class SelectChild : ComponentBase
{
    [Inject] private NavigationManager? Nav { get; set; }
    [Inject] private SelectedChildContext Child { get; set; } = null!;
    [Inject] private ITokenStore Tokens { get; set; } = null!;
    [Inject] private MinevoApiClient Api { get; set; } = null!;

    private List<StudentDto> _kids = new();
    private string? _error;
    private bool _loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "minevo-top");
        builder.AddMarkupContent(4, "<div class=\"minevo-brand\">IC</div>");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "minevo-btn ghost sm");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
        builder.AddContent(8, "خروج");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(9, "<h1 class=\"minevo-hello\">مرحباً</h1>");
        builder.AddMarkupContent(10, "<p class=\"minevo-sub\">اختر الطفل لمتابعة يومه</p>");

        if (_loading)
        {
            builder.AddMarkupContent(11, "<div class=\"minevo-empty\">جاري التحميل...</div>");
        }
        else if (_kids.Count == 0)
        {
            builder.AddMarkupContent(12, "<div class=\"minevo-card\"><div class=\"minevo-empty\">لا أطفال مرتبطون بهذا الحساب</div></div>");
        }
        else
        {
            foreach (var s in _kids)
            {
                // ChildId is null when nothing is stored, so no card is marked in that case.
                var selected = Child.ChildId == s.Id;
                // A null first name falls back to a fixed letter for the avatar; otherwise the
                // first character of the name is used.
                var initial = s.FirstName is null ? 'ط' : s.FirstName.FirstOrDefault();
                // The class name wins when it is non-blank; otherwise GradeLevel 3 gives the year
                // text with 3, and a level of 0 or less gives a generic label.
                var label = string.IsNullOrWhiteSpace(s.ClassName)
                    ? (s.GradeLevel > 0 ? $"السنة {s.GradeLevel}" : "تلميذ")
                    : s.ClassName;

                // Sequence numbers 13–27 repeat on every loop iteration, so cards are matched by
                // position when the list re-renders.
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "minevo-child-card " + (selected ? "on" : ""));
                // The foreach variable is fresh on each iteration, so each card's lambda picks its
                // own student.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(s)));

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "av");
                builder.AddContent(18, initial);
                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "meta");
                builder.OpenElement(21, "strong");
                builder.AddContent(22, s.FirstName);
                builder.AddContent(23, " ");
                builder.AddContent(24, s.LastName);
                builder.CloseElement();
                builder.OpenElement(25, "span");
                builder.AddContent(26, label);
                builder.CloseElement();
                builder.CloseElement();

                if (selected)
                {
                    builder.AddMarkupContent(27, "<span class=\"check\">✓</span>");
                }

                builder.CloseElement();
            }

            builder.AddMarkupContent(28, "<p class=\"minevo-sub\" style=\"text-align:center;margin-top:16px\">+ إضافة طفل — عبر إدارة المدرسة</p>");
        }

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "minevo-err");
            builder.AddContent(31, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var at = await Tokens.GetAccessTokenAsync();
        if (string.IsNullOrEmpty(at))
        {
            Nav?.NavigateTo("/login");
            return;
        }

        // Loaded before the fetch so Child.ChildId is set when the cards are rendered.
        Child.LoadFromPreferences();
        try
        {
            // A null response becomes an empty list, which renders the "no children" card instead
            // of failing.
            _kids = await Api.GetStudentsAsync() ?? new List<StudentDto>();
            // Only a single-child account skips the list; with zero or several children the page
            // stays.
            if (_kids.Count == 1)
            {
                Child.Select(_kids[0]);
                // forceLoad requests a full reload instead of an in-app route change.
                Nav?.NavigateTo("/", forceLoad: true);
                return;
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            // Runs even after the early return above, though the page is navigating away by then.
            _loading = false;
        }
    }

    private void Pick(StudentDto s)
    {
        // Select writes the choice to Preferences before the reload, so the next page can restore
        // it with LoadFromPreferences.
        Child.Select(s);
        Nav?.NavigateTo("/", forceLoad: true);
    }

    private async Task Logout()
    {
        // Tokens are removed first, then the stored child, so the reload at /login starts with
        // neither.
        await Tokens.ClearAsync();
        Child.Clear();
        Nav?.NavigateTo("/login", forceLoad: true);
    }
}

/*
 * Lists the classes available to the signed-in account and stores the one picked in
 * SelectedClassContext. OnInitializedAsync checks for a token, loads the stored selection so the
 * current class can be marked, then fetches the list. Pick saves the choice and fully reloads the
 * app at the home page. Logout clears the token and the selection and fully reloads at the login
 * page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
#pragma warning disable BL0005

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/select-class")]
public class SelectClass : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts empty, so a failed fetch shows the "no classes" card together with the error.
    /// </summary>
    private List<ClassRoomDto> _classes = new();
    private bool _loading = true;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "minevo-top");
        builder.AddAttribute(4, "style", "display:flex;justify-content:space-between;align-items:center;margin-bottom:12px");
        builder.AddMarkupContent(5, "<div class=\"minevo-brand\">IC</div>\r\n        ");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "minevo-btn ghost sm");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
        builder.AddMarkupContent(9, "خروج");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n    ");
        builder.AddMarkupContent(11, "<h1 class=\"minevo-hello\">اختر القسم</h1>\r\n    ");
        builder.AddMarkupContent(12, "<p class=\"minevo-sub\">بعد الدخول تعمل على قسم واحد: الحضور، الجلوس، والواجبات</p>");

        if (_loading)
        {
            builder.AddMarkupContent(13, "<div class=\"minevo-empty\">جاري التحميل...</div>");
        }
        else if (_classes.Count == 0)
        {
            builder.AddMarkupContent(14, "<div class=\"minevo-card\"><div class=\"minevo-empty\">لا أقسام معيّنة لحسابك — راجع الإدارة</div></div>");
        }
        else
        {
            foreach (var c in _classes)
            {
                // Compares with the selection loaded in OnInitializedAsync to mark the current
                // class.
                var on = ClassCtx.ClassId == c.Id;
                // Sequence numbers repeat on each pass of the loop, which is allowed for elements
                // built inside a loop.
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "minevo-child-card " + (on ? "on" : ""));
                // The foreach variable is new for each pass, so each card's handler picks its own
                // class.
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(c)));
                builder.AddMarkupContent(18, "<div class=\"av\">ق</div>\r\n                ");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "meta");
                builder.OpenElement(21, "strong");
                builder.AddContent(22, c.Name);
                builder.CloseElement();
                builder.AddMarkupContent(23, "\r\n                    ");
                builder.OpenElement(24, "span");
                builder.AddContent(25, c.TeacherName ?? "فوج");
                builder.AddMarkupContent(26, " · السنة ");
                builder.AddContent(27, c.GradeLevel);
                builder.CloseElement();
                builder.CloseElement();
                if (on)
                    builder.AddMarkupContent(28, "<span class=\"check\">✓</span>");
                builder.CloseElement();
            }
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
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login", false, false);
            return;
        }

        // Must run before rendering the cards, which read ClassId to mark the selected class.
        ClassCtx.Load();

        try
        {
            var list = await Api.GetClassesAsync();
            // A null response is treated as an empty list.
            _classes = list ?? new();
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    private void Pick(ClassRoomDto c)
    {
        ClassCtx.Select(c);
        // forceLoad reloads the app, so every page starts with the newly selected class.
        Nav.NavigateTo("/", true);
    }

    private async Task Logout()
    {
        // The token is cleared before the selection, and the forced reload follows so no page
        // keeps old state.
        await Tokens.ClearAsync();
        ClassCtx.Clear();
        Nav.NavigateTo("/login", true);
    }
}

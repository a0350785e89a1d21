/*
 * Renders the /classes page by hand through a RenderTreeBuilder: today's timetable slots for the
 * selected class, each one opening the lesson page for its subject. OnInitializedAsync sends a
 * user with no access token to /login and loads the selected class context. It then fetches the
 * students, picks one pupil of that class, fetches that pupil's schedule and keeps only today's
 * slots in start order. BuildRenderTree reads only _slots, _error and the class name that this
 * loading fills in.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/classes")]
public class Classes : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts empty, so any render before loading finishes shows the empty state with the
    /// open-lesson button. So does any load that found no matching pupil.
    /// </summary>
    private List<ScheduleSlotDto> _slots = new();
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">حصصي</h1>\r\n    ");

        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "minevo-sub");
        builder.AddContent(5, ClassCtx.ClassName);
        builder.AddMarkupContent(6, " · اليوم");
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n\r\n    ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "minevo-card");
        if (_slots.Count == 0)
        {
            builder.AddMarkupContent(10, "<div class=\"minevo-empty\">لا حصص مجدولة — افتح درساً من المنهاج</div>\r\n            ");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "minevo-btn soft");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/classes/lesson")));
            builder.AddMarkupContent(14, "فتح درس");
            builder.CloseElement();
        }
        else
        {
            foreach (var slot in _slots)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "minevo-row");
                builder.AddAttribute(17, "style", "cursor:pointer");
                // Each iteration captures its own slot, so every row navigates with its own
                // subject. A null subject name is sent as an empty subject parameter.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Nav.NavigateTo("/classes/lesson?subject=" + Uri.EscapeDataString(slot.SubjectName ?? ""))));

                builder.OpenElement(19, "div");
                builder.OpenElement(20, "strong");
                builder.AddContent(21, slot.SubjectName ?? "حصة");
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n                        ");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "minevo-sub");
                // Times are shown as 24-hour hours and minutes, for example 08:30 — 09:25.
                builder.AddContent(25, slot.StartsAt.ToString("HH:mm"));
                builder.AddMarkupContent(26, " — ");
                builder.AddContent(27, slot.EndsAt.ToString("HH:mm"));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(28, "\r\n                    ");
                builder.AddMarkupContent(29, "<span>▶</span>");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        // The error is drawn below the card, so after a failed load the empty state and the
        // message appear together.
        if (_error is not null)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "minevo-err");
            builder.AddContent(37, _error);
            builder.CloseElement();
        }
        builder.AddMarkupContent(30, "\r\n    ");

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "class", "minevo-btn");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/ai/activity")));
        builder.AddMarkupContent(34, "إنشاء نشاط AI");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Redirects and stops before any API call when no token is stored, so _slots stays empty.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        // Loads the selected class before ClassId and HasClass are read below.
        ClassCtx.Load();
        try
        {
            // A null list is treated as no students, which leaves _slots empty.
            var students = await Api.GetStudentsAsync() ?? new();
            // Falls back to the first pupil only when no class is selected, so the schedule shown
            // under a selected class's name is that class's own.
            var s = students.FirstOrDefault(x => x.ClassRoomId == ClassCtx.ClassId) ?? (ClassCtx.HasClass ? null : students.FirstOrDefault());
            if (s != null)
            {
                var sched = await Api.GetChildScheduleAsync(s.Id);
                // DayOfWeek counts from Sunday as 0, so the slots must use the same numbering. On
                // a Tuesday dow is 2, and only slots with DayOfWeek 2 remain.
                var dow = (int)DateTime.Today.DayOfWeek;
                _slots = (sched?.Slots ?? new()).Where(x => x.DayOfWeek == dow).OrderBy(x => x.StartsAt).ToList();
            }
        }
        catch { _slots = new(); _error = "تعذّر تحميل الحصص"; }
    }
}

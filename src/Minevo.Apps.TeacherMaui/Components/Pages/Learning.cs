/*
 * Page at "/learning" that checks for an access token, loads the students, and keeps at most five
 * of them: those in the selected class or with no class, or the first five when no class is
 * selected. It then asks for each one's learning insights in turn, with an eight second limit per
 * student. It lists one row per student that came back with at least one insight.
 * OnInitializedAsync fills _rows, _loading and _error, and BuildRenderTree reads them to pick one
 * of four views: loading, error, empty or the list.
 */
#pragma warning restore 1591
using System.Linq;

namespace Minevo.Apps.TeacherMaui.Components.Pages
{
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/learning")]
    public class Learning : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Outer page div; it stays open across every branch below and is closed at the last
            // CloseElement.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "minevo-page");
            __builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">ذكاء التعلم</h1>\r\n    ");
            __builder.AddMarkupContent(3, "<p class=\"minevo-sub\">اقتراحات للمعلم — القرار لك</p>\r\n\r\n    ");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "minevo-card");
            __builder.AddMarkupContent(6, "<h2>قد يستفيدون من متابعة</h2>\r\n        ");
            __builder.AddMarkupContent(7, "<p class=\"hint\">بدون ترتيب أو وصم</p>");
            // Loading is tested first because _loading starts true, so the first render, made
            // while OnInitializedAsync is still awaiting, shows the loading message.
            if (_loading)
            {
                __builder.AddMarkupContent(8, "<div class=\"minevo-empty\" style=\"padding:12px\">جاري التحميل...</div>");
            }
            else if (_error != null)
            {
                // The error box replaces the whole list, so rows gathered before a failure are not
                // shown.
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "minevo-err");
                __builder.AddContent(35, _error);
                __builder.CloseElement();
            }
            else if (_rows.Count == 0)
            {
                // Reached when no student yielded an insight, including when the student list was
                // empty; the button sends the teacher to "/students".
                __builder.AddMarkupContent(9, "<div class=\"minevo-empty\" style=\"padding:12px\">لا اقتراحات بعد — افتح ملف تلميذ واطلب تحليلاً</div>\r\n            ");
                __builder.OpenElement(10, "button");
                __builder.AddAttribute(11, "class", "minevo-btn soft");
                __builder.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(12, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 17 "C:\Users\Administrator\MINEVO_Complete_2026-03-21\MINEVO_Complete\src\MINEVO.Apps\Minevo.Apps.TeacherMaui\Components\Pages\Learning.razor"
                                                                       () => Nav.NavigateTo("/students")

#line default
#line hidden
#nullable disable
                ));
                __builder.AddMarkupContent(13, "تلاميذي");
                __builder.CloseElement();
            }
            else
            {
                // Each row shows the name and hint and has a button to "/students/{Id}"; the
                // lambda captures the loop variable, which is fresh for every iteration, so each
                // button opens its own student.
                foreach (var r in _rows)
                {
                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", "minevo-row");
                    __builder.OpenElement(16, "div");
                    __builder.OpenElement(17, "strong");
                    __builder.AddContent(18, 
#nullable restore
#line 20 "C:\Users\Administrator\MINEVO_Complete_2026-03-21\MINEVO_Complete\src\MINEVO.Apps\Minevo.Apps.TeacherMaui\Components\Pages\Learning.razor"
                               r.Name

#line default
#line hidden
#nullable disable
                    );
                    __builder.CloseElement();
                    __builder.AddMarkupContent(19, "\r\n                        ");
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "minevo-sub");
                    __builder.AddContent(22, 
#nullable restore
#line 21 "C:\Users\Administrator\MINEVO_Complete_2026-03-21\MINEVO_Complete\src\MINEVO.Apps\Minevo.Apps.TeacherMaui\Components\Pages\Learning.razor"
                         r.Hint

#line default
#line hidden
#nullable disable
                    );
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(23, "\r\n                    ");
                    __builder.OpenElement(24, "button");
                    __builder.AddAttribute(25, "class", "minevo-btn sm");
                    __builder.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(26, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 23 "C:\Users\Administrator\MINEVO_Complete_2026-03-21\MINEVO_Complete\src\MINEVO.Apps\Minevo.Apps.TeacherMaui\Components\Pages\Learning.razor"
                                                              () => Nav.NavigateTo($"/students/{r.Id}")

#line default
#line hidden
#nullable disable
                    ));
                    __builder.AddMarkupContent(27, "عرض");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // A single "/ai/activity" button follows the rows and appears only when there is
                // at least one row.
                __builder.OpenElement(28, "button");
                __builder.AddAttribute(29, "class", "minevo-btn");
                __builder.AddAttribute(30, "style", "margin-top:12px");
                __builder.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(31, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 26 "C:\Users\Administrator\MINEVO_Complete_2026-03-21\MINEVO_Complete\src\MINEVO.Apps\Minevo.Apps.TeacherMaui\Components\Pages\Learning.razor"
                                                            () => Nav.NavigateTo("/ai/activity")

#line default
#line hidden
#nullable disable
                ));
                __builder.AddMarkupContent(32, "إنشاء نشاط دعم");
                __builder.CloseElement();
            }
            // These two calls close the card div and then the page div, matching the two
            // OpenElement calls made before the branches.
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 1 "C:\Users\Administrator\MINEVO_Complete_2026-03-21\MINEVO_Complete\src\MINEVO.Apps\Minevo.Apps.TeacherMaui\Components\Pages\Learning.razor"
 
    /// <summary>
    /// Holds one entry per student with an insight: the id for navigation, the full name, and the
    /// hint text; it is filled only by OnInitializedAsync.
    /// </summary>
    private System.Collections.Generic.List<(System.Guid Id, string Name, string Hint)> _rows = new();
    /// <summary>
    /// Becomes false in the finally block, except after the early return for a missing token.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Stays null unless loading the students throws; a failure for one student never sets it.
    /// </summary>
    private string? _error;

    protected override async System.Threading.Tasks.Task OnInitializedAsync()
    {
        // With no token the page redirects to "/login" and returns, leaving _loading true, so the
        // loading message stays up.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }

        // Called before HasClass and ClassId are read below.
        ClassCtx.Load();
        try
        {
            // A null result counts as an empty list, so it leads to the empty view rather than the
            // error view.
            var students = await Api.GetStudentsAsync() ?? new();
            // Example: with class X selected, students in X or with a null ClassRoomId pass, and
            // the first five in the order the API returned are kept.
            var pick = ClassCtx.HasClass
                ? students.Where(s => s.ClassRoomId == ClassCtx.ClassId || s.ClassRoomId == null).Take(5).ToList()
                : students.Take(5).ToList();

            // Students are queried one after another, so five timeouts can take about 5 × 8 = 40
            // seconds in total.
            foreach (var s in pick)
            {
                try
                {
                    // Each student gets its own eight second token, which is disposed when the
                    // iteration ends.
                    using var cts = new System.Threading.CancellationTokenSource(System.TimeSpan.FromSeconds(8));
                    var list = await Api.GetLearningInsightsAsync(s.Id, cts.Token) ?? new();
                    // Only the first insight is used, and a student with an empty list gets no
                    // row.
                    var first = list.FirstOrDefault();
                    if (first != null)
                        _rows.Add((s.Id, s.FirstName + " " + s.LastName,
                            "قد يستفيد من مراجعة: " + first.ObjectiveTitleAr));
                }
                catch { /* ignore timeouts per student */ }
            }
        }
        catch { _error = "تعذّر تحميل التلاميذ"; }
        finally { _loading = false; }
    }

#line default
#line hidden
#nullable disable
        /// <summary>
        /// These four are set by dependency injection before OnInitializedAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.AspNetCore.Components.NavigationManager Nav { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Minevo.Apps.TeacherMaui.Services.SelectedClassContext ClassCtx { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Minevo.Apps.ApiClient.ITokenStore Tokens { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Minevo.Apps.ApiClient.MinevoApiClient Api { get; set; }
    }
}
#pragma warning restore 1591

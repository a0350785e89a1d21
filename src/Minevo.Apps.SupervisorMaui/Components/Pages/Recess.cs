/*
 * Drives the supervisor's recess-watch screen. On start it checks for a stored access token and
 * sends the user to /login when none exists; otherwise it fetches the current recess state from
 * the API. Rendering branches on whether that state carries a watch id. With one, it shows the
 * active yard, headcount, issue buttons, a note box and any logged issues; without one, it shows a
 * form to start a watch. Each action calls the API and then reloads state through Load, and
 * exception text lands in _err, which is shown under either branch.
 */
using System.Globalization;
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.SupervisorMaui.Components.Pages;

[Route("/recess")]
public class Recess : ComponentBase
{
    /// <summary>
    /// Last result of GetRecessAsync. It is null until the first successful load, and its WatchId
    /// alone decides which half of the page renders.
    /// </summary>
    private RecessStateDto? _state;
    /// <summary>
    /// These are the values Start sends, with this yard name and zero as defaults; starting a watch
    /// does not reset them.
    /// </summary>
    private string _yard = "الساحة أ";
    private int _count;
    /// <summary>
    /// Text attached to the next reported issue. It is cleared only after AddRecessIssueAsync
    /// succeeds, so a failed report keeps it for a retry.
    /// </summary>
    private string _note = "";
    private string? _err;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">الفسحة</h1>");
        builder.AddMarkupContent(3, "<p class=\"minevo-sub\">مراقبة الساحة — ليست كل ملاحظة حادثاً خطيراً</p>");

        // The pattern fails both when _state is null and when WatchId is null, so a failed first
        // load falls through to the start form.
        if (_state?.WatchId is Guid)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "minevo-card");
            builder.OpenElement(6, "strong");
            builder.AddContent(7, "الفسحة الآن: ");
            builder.AddContent(8, _state.YardName);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "minevo-sub");
            builder.AddContent(12, "العدد ");
            builder.AddContent(13, _state.Headcount);
            builder.CloseElement();
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "minevo-btn ghost");
            // Handlers built with this component as receiver make Blazor re-render once the
            // returned task finishes, which is why Start, End and Issue never call
            // StateHasChanged.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, End));
            builder.AddContent(18, "إنهاء المراقبة");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "minevo-actions");
            // Each call needs its own sequence number in this frame; IssueButton then opens a
            // region, so its inner numbering cannot clash. Only the injury button sends serious as
            // true.
            IssueButton(builder, 22, "minevo-btn sm ghost", "غياب", "absence", false);
            IssueButton(builder, 27, "minevo-btn sm ghost", "شجار", "fight", false);
            IssueButton(builder, 32, "minevo-btn sm warn", "إصابة", "injury", true);
            IssueButton(builder, 37, "minevo-btn sm ghost", "سلوك", "behavior", false);
            IssueButton(builder, 42, "minevo-btn sm", "طلب مساعدة", "help", false);
            builder.CloseElement();

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "minevo-field");
            builder.OpenElement(49, "textarea");
            builder.AddAttribute(50, "rows", "2");
            builder.AddAttribute(51, "placeholder", "تفاصيل اختيارية — الشجار/السلوك يبقى داخلياً");
            builder.AddAttribute(52, "value", BindConverter.FormatValue(_note));
            builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _note = v, _note));
            // Marks this onchange as updating value, so the renderer syncs its copy with the
            // element and the next diff does not overwrite typed text.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The property pattern skips the card when Issues is null or empty.
            if (_state.Issues is { Count: > 0 })
            {
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "minevo-card");
                foreach (var issue in _state.Issues)
                {
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "minevo-row");
                    builder.OpenElement(58, "span");
                    builder.AddContent(59, issue.Kind);
                    builder.CloseElement();
                    builder.OpenElement(60, "span");
                    builder.AddAttribute(61, "class", "minevo-sub");
                    builder.AddContent(62, issue.Body);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "minevo-field");
            builder.AddMarkupContent(65, "<label>الساحة</label>");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "value", BindConverter.FormatValue(_yard));
            builder.AddAttribute(68, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _yard = v, _yard));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "minevo-field");
            builder.AddMarkupContent(72, "<label>عدد التلاميذ تقريباً</label>");
            builder.OpenElement(73, "input");
            builder.AddAttribute(74, "type", "number");
            // Invariant culture on both format and parse keeps the value in the number input's
            // plain form, such as 25, whatever the device culture is.
            builder.AddAttribute(75, "value", BindConverter.FormatValue(_count, CultureInfo.InvariantCulture));
            builder.AddAttribute(76, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => _count = v, _count, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "class", "minevo-btn");
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Start));
            builder.AddContent(81, "بدء المراقبة");
            builder.CloseElement();
        }

        // Errors render outside both branches, so a failed Start shows below the form and a failed
        // End shows below the active watch.
        if (!string.IsNullOrEmpty(_err))
        {
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "minevo-err");
            builder.AddContent(84, _err);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void IssueButton(RenderTreeBuilder builder, int sequence, string css, string label, string kind, bool serious)
    {
        // The region gives the button its own sequence space, letting every call reuse 0–3.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", css);
        // The lambda captures this call's kind and serious, so each button reports its own issue
        // type.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Issue(kind, serious)));
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        // A null or empty token means the user is not signed in. Returning early skips Load, so no
        // API call is made without a token.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }

        await Load();
    }

    /// <summary>
    /// Each load clears the last error; failures only set _err. _state keeps whatever it held
    /// before, so the screen keeps showing the last known watch.
    /// </summary>
    private async Task Load()
    {
        _err = null;
        try
        {
            _state = await Api.GetRecessAsync();
        }
        catch (Exception ex)
        {
            _err = ex.Message;
        }
    }

    private async Task Start()
    {
        try
        {
            await Api.StartRecessAsync(_yard, _count);
            // Load runs only after a successful start. It catches its own errors, so a failed
            // reload sets _err without reaching this catch. An older _err is cleared only through
            // Load.
            await Load();
        }
        catch (Exception ex)
        {
            _err = ex.Message;
        }
    }

    private async Task End()
    {
        try
        {
            await Api.EndRecessAsync();
            await Load();
        }
        catch (Exception ex)
        {
            _err = ex.Message;
        }
    }

    private async Task Issue(string kind, bool serious = false)
    {
        try
        {
            await Api.AddRecessIssueAsync(kind, _note, null, serious);
            // The note is cleared before reloading, so the re-render after this handler shows an
            // empty box.
            _note = "";
            await Load();
        }
        catch (Exception ex)
        {
            _err = ex.Message;
        }
    }
}

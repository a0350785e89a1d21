/*
 * Renders one chat thread, chosen by the GUID in the route, as a list of message bubbles followed
 * by a recipient picker, a reply box and a send button. OnParametersSetAsync checks for a stored
 * access token and loads the thread. Send posts the reply through the same API client and then
 * reloads the list. The private fields are the state shared by the loaders and BuildRenderTree.
 * The framework re-renders after each event handler and lifecycle method, so assigning these
 * fields is enough to update the page.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Minevo.Apps.ParentMaui.Components;

namespace Minevo.Apps.ParentMaui.Components.Pages
{
    /// <summary>
    /// The guid constraint means only well-formed GUID segments reach this page, so Id is always
    /// parsed before any load.
    /// </summary>
    [Route("/chat/{Id:guid}")]
    public class ChatThread : ComponentBase
    {
        [Parameter] public Guid Id { get; set; }

        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private ITokenStore Tokens { get; set; } = null!;
        [Inject] private MinevoApiClient Api { get; set; } = null!;

        /// <summary>
        /// Each load replaces this list as a whole, and null results become an empty list, so the
        /// renderer never sees null.
        /// </summary>
        private List<NotebookMessageDto> _notes = [];
        private string _reply = "";
        /// <summary>
        /// The starting value must match one of the option values written below, so the select
        /// opens on an existing choice.
        /// </summary>
        private string _to = "المعلم";
        /// <summary>
        /// Stays true for the whole of Send, including the reload, and keeps the send button
        /// disabled so a second click cannot post a duplicate.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// These two messages are rendered below the button only when they are non-empty, and Send
        /// resets both before each attempt.
        /// </summary>
        private string? _ok;
        private string? _error;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "minevo-page");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "minevo-btn ghost sm");
            builder.AddAttribute(4, "style", "margin-bottom:12px");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/chat")));
            builder.AddMarkupContent(6, "رجوع");
            builder.CloseElement();

            builder.AddMarkupContent(7, "\n    ");
            builder.AddMarkupContent(8, "<h1 class=\"minevo-hello\">المحادثة</h1>\n    ");
            builder.AddMarkupContent(9, "<p class=\"minevo-sub\">رد داخل التطبيق يصل للمعلم والإدارة</p>\n\n    ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "minevo-card");
            if (_notes.Count == 0)
            {
                builder.AddMarkupContent(12, "<div class=\"minevo-empty\" style=\"padding:12px\">لا رسائل بعد</div>");
            }
            else
            {
                // Every note reuses the same sequence numbers and has no key, so on re-render the
                // diff matches bubbles by their position in the list.
                foreach (var note in _notes)
                {
                    // The role match ignores case, so "parent" and "PARENT" count as the user's
                    // own messages. A null or any other role renders as the other side.
                    var mine = string.Equals(note.AuthorRole, "Parent", StringComparison.OrdinalIgnoreCase);
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "bubble " + (mine ? "me" : "them"));

                    builder.OpenElement(15, "strong");
                    // The fallback name applies only when AuthorName is null. An empty name
                    // renders as an empty label.
                    builder.AddContent(16, note.AuthorName ?? (mine ? "أنت" : "المدرسة"));
                    builder.CloseElement();

                    builder.AddMarkupContent(17, "\n                    ");
                    builder.OpenElement(18, "div");
                    builder.AddContent(19, note.Body);
                    builder.CloseElement();

                    builder.AddMarkupContent(20, "\n                    ");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "minevo-sub");
                    // "g" gives the current culture's short date plus short time, after converting
                    // to the device's local time zone.
                    builder.AddContent(23, note.SentAt.ToLocalTime().ToString("g"));
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(24, "\n\n    ");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "minevo-field");
            builder.AddMarkupContent(27, "<label>إلى</label>\n        ");
            builder.OpenElement(28, "select");
            builder.AddAttribute(29, "value", BindConverter.FormatValue(_to));
            // The binder writes the chosen option back to _to on the change event.
            // SetUpdatesAttributeName marks value as changed by that event, so the renderer does
            // not fight the browser's own update.
            builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _to = value, _to));
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(31, "option");
            builder.AddAttribute(32, "value", "المعلم");
            builder.AddMarkupContent(33, "المعلم");
            builder.CloseElement();

            builder.AddMarkupContent(34, "\n            ");
            builder.OpenElement(35, "option");
            builder.AddAttribute(36, "value", "الإدارة");
            builder.AddMarkupContent(37, "الإدارة");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(38, "\n    ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "minevo-field");
            builder.AddMarkupContent(41, "<label>رسالتك</label>\n        ");
            builder.OpenElement(42, "textarea");
            builder.AddAttribute(43, "rows", "3");
            builder.AddAttribute(44, "placeholder", "اكتب رداً مهذباً...");
            builder.AddAttribute(45, "value", BindConverter.FormatValue(_reply));
            builder.AddAttribute(46, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _reply = value, _reply));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(47, "\n    ");
            builder.OpenElement(48, "button");
            builder.AddAttribute(49, "class", "minevo-btn");
            // A false boolean omits the disabled attribute entirely rather than writing
            // disabled="False".
            builder.AddAttribute(50, "disabled", _busy);
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
            builder.AddMarkupContent(52, "إرسال");
            builder.CloseElement();

            if (!string.IsNullOrEmpty(_ok))
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "minevo-ok");
                builder.AddContent(55, _ok);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "minevo-err");
                builder.AddContent(58, _error);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync()
        {
            var t = await Tokens.GetAccessTokenAsync();
            // Without a token the page redirects to login and returns before any fetch, so the
            // list stays at its previous contents.
            if (string.IsNullOrEmpty(t)) { Nav.NavigateTo("/login"); return; }
            try
            {
                _notes = await Api.GetNotebookAsync(Id) ?? new();
            }
            catch (Exception ex)
            {
                _notes = new();
                // The list is emptied, so the empty-state placeholder shows together with the
                // exception message.
                _error = ex.Message;
            }
        }

        private async Task Send()
        {
            // A reply that is empty or only whitespace is ignored silently, with no message and no
            // request.
            if (string.IsNullOrWhiteSpace(_reply)) return;
            _busy = true;
            _ok = _error = null;
            try
            {
                // The subject text and the false flag are fixed. Only the trimmed body and the
                // selected recipient vary per send.
                await Api.SendNotebookAsync(Id, "رد ولي الأمر", _reply.Trim(), false, _to);
                _ok = "أُرسلت";
                // The box is cleared only after a successful send, so after a failure the typed
                // text stays for a retry.
                _reply = "";
                // The reload makes the new reply appear in the list. If the reload throws, the
                // catch sets _error while _ok is already set, so both messages show.
                _notes = await Api.GetNotebookAsync(Id) ?? new();
            }
            catch (Exception ex) { _error = ex.Message; }
            finally { _busy = false; }
        }
    }
}

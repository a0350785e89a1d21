/*
 * Lists the parent's notifications and opens each one on a matching in-app page. Initialization
 * redirects to login when no access token is stored, restores the selected child, then fetches the
 * list, falling back to an empty list and the exception message. Opening a notification first
 * switches the selected child if it belongs to another student, then routes by event key and
 * title.
 */
using Minevo.Apps.ParentMaui.Services;
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
namespace Minevo.Apps.ParentMaui.Components.Pages
{
    public partial class Notifications
    {
        [Inject] protected SelectedChildContext Child { get; set; } = default!;
        [Inject] protected NavigationManager Nav { get; set; } = default!;
        [Inject] protected ITokenStore Tokens { get; set; } = default!;
        [Inject] protected MinevoApiClient Api { get; set; } = default!;
        private List<NotificationDto> _list = new();
        private string? _error;

        protected override async Task OnInitializedAsync()
        {
            // Without a token the fetch is skipped entirely; forceLoad false keeps this an in-app
            // navigation.
            if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync())) { Nav.NavigateTo("/login", forceLoad: false); return; }
            Child.LoadFromPreferences();
            try
            {
                _list = await Api.GetMyNotificationsAsync() ?? new();
            }
            catch (Exception ex) { _list = new(); _error = ex.Message; }
        }

        /// <summary>فاتح الإشعار حسب نوعه داخل التطبيق (بدون Not Found).</summary>
        private async Task OpenAsync(NotificationDto n)
        {
            // الإشعارات من العام قد تكون لطفل آخر — عدّل الطفل قبل التنقل.
            try
            {
                // The pattern skips null and empty ids, and acts only when the id differs from the
                // current child.
                if (n.StudentId is Guid sid && sid != Guid.Empty && Child.ChildId != sid)
                {
                    try
                    {
                        // The full student record is selected when found; if it is missing from
                        // the list or the lookup throws, only the id is selected.
                        var all = await Api.GetStudentsAsync() ?? new();
                        var kid = all.FirstOrDefault(k => k.Id == sid);
                        if (kid != null) Child.Select(kid);
                        else Child.SelectId(sid);
                    }
                    catch { Child.SelectId(sid); }
                }
                // Any exception while switching or routing falls back to the home route.
                Nav.NavigateTo(RouteFor(n), forceLoad: true);
            }
            catch { Nav.NavigateTo("/", forceLoad: true); }
        }

        static string RouteFor(NotificationDto n)
        {
            // Checks run in order and the first match wins, so a key like "homework-meeting"
            // returns /homework before the meeting rule is reached.
            var key = (n.EventKey ?? "").Trim().ToLowerInvariant();
            var title = n.Title ?? "";

            // واجبات + تصحيح القراءة
            if (key.Contains("homework") || title.Contains("واجب")) return "/homework";

            // رسالة عامة أو من دفتر حصة → شات (مع الطفل)
            if (key == "message" || key == "notebook" || key.StartsWith("message"))
                return n.StudentId is Guid g && g != Guid.Empty ? $"/chat/{g}" : "/chat";

            // مواعيد
            if (key.Contains("meeting") || title.Contains("موعد")) return "/appointments";

            // غياب المعلم — يذهب للجدول فقط (ليس نفس صفحة الحضور)
            if (key.Contains("teacher-absent") || key.Contains("teacher_absent")
                || (title.Contains("غياب") && title.Contains("المعلم")))
                return "/schedule";

            // حضور الطالب أو دواء/حادثة → صفحة الحضور، وأحداث الحصص → الرئيسية
            if (IsAttendance(key, title) || key.Contains("medication") || key.Contains("incident") || key.Contains("health"))
                return key.Contains("period") ? "/" : "/presence";

            return "/";
        }

        /// <summary>حضور/غياب الطالب — لا نُطابق «المعلم» هنا (حدث حصة/جدول).</summary>
        static bool IsAttendance(string key, string title)
        {
            // Exact keys match first, then substrings, so a key like "period-start" counts as
            // attendance and RouteFor sends it to / instead of /presence.
            if (key == "entered" || key == "exited" || key == "absent" || key == "late" || key == "meal")
                return true;
            if (key.Contains("period") || key.Contains("attend") || key.Contains("checkin") || key.Contains("checkout"))
                return true;
            // Teacher titles are rejected before the generic title keywords are tried.
            if (title.Contains("المعلم")) return false;
            return title.Contains("حضور") || title.Contains("غياب") || title.Contains("تأخ")
                || title.Contains("دخول") || title.Contains("خروج") || title.Contains("حصة")
                || title.Contains("وجبة");
        }

        private void Back() => Nav.NavigateTo("/", forceLoad: false);
        /// <summary>
        /// Strings over 180 characters are cut to 180 plus an ellipsis; blank input yields an empty
        /// string.
        /// </summary>
        static string Short(string s) => string.IsNullOrWhiteSpace(s) ? "" : (s.Length <= 180 ? s : s[..180] + "…");
    }
}

/*
 * Checks for camera permission and asks for it if needed, then shows a scan page modally on the
 * first window's page. The caller waits until the scan page completes the shared completion
 * source.
 */
using Microsoft.Maui.ApplicationModel;

namespace Minevo.Apps.TeacherMaui.Services;

/// <summary>خدمة الكاميرا — مسح رمز الطالب</summary>
public sealed class QrScannerService : IQrScannerService
{
    public async Task<string> ScanAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
                throw new InvalidOperationException("إذن الكاميرا مرفوض");
        }

        // With no app window or page there is nothing to show the scan page on, so the scan fails
        // with an error.
        var page = Application.Current?.Windows.FirstOrDefault()?.Page;
        if (page == null)
            throw new InvalidOperationException("لا يمكن فتح الكاميرا الآن");

        var tcs = new TaskCompletionSource<string>();
        await page.Navigation.PushModalAsync(new QrScanPage(tcs));
        // The result is whatever value the scan page puts on tcs. If the page never completes it,
        // this await never returns.
        return await tcs.Task;
    }
}

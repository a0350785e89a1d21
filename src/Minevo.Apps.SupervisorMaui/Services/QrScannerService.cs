/*
 * Checks camera permission, pushes a modal scan page and returns the string that page completes.
 */
namespace Minevo.Apps.SupervisorMaui.Services;

/// <summary>خدمة الكاميرا — مسح بطاقة التلميذ في QrScanPage</summary>
public sealed class QrScannerService : IQrScannerService
{
    public async Task<string?> ScanAsync()
    {
        // Requests permission only when it isn't already granted; refusal throws.
        if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted
            && await Permissions.RequestAsync<Permissions.Camera>() != PermissionStatus.Granted)
            throw new InvalidOperationException("إذن الكاميرا مرفوض");
        var page = Application.Current?.Windows.FirstOrDefault()?.Page
            ?? throw new InvalidOperationException("لا يمكن فتح الكاميرا الآن");
        var tcs = new TaskCompletionSource<string?>();
        await page.Navigation.PushModalAsync(new QrScanPage(tcs));
        // Waits until QrScanPage sets the result on the source it was given.
        return await tcs.Task;
    }
}

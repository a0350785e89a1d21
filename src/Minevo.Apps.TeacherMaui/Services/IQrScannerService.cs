/*
 * Declares one asynchronous scan operation whose result is a text value or null.
 */
namespace Minevo.Apps.TeacherMaui.Services;

public interface IQrScannerService
{
    Task<string?> ScanAsync();
}

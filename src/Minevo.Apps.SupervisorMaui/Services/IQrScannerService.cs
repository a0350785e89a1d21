namespace Minevo.Apps.SupervisorMaui.Services;

/// <summary>Returns null when nothing is scanned.</summary>
public interface IQrScannerService
{
    Task<string?> ScanAsync();
}

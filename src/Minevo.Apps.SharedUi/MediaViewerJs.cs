using Microsoft.JSInterop;

namespace Minevo.Apps.SharedUi;

/// <summary>
/// Opens a document in the shared full-screen viewer (wwwroot/minevo.js) and keeps it for the
/// layout's share action.
/// </summary>
public static class MediaViewerJs
{
    public static byte[]? LastBytes { get; private set; }
    public static string? LastName { get; private set; }

    public static async Task OpenAsync(IJSRuntime js, byte[] bytes, string fileName, string? mime)
    {
        LastBytes = bytes;
        LastName = fileName;
        await js.InvokeVoidAsync("MinevoMediaViewer.open", bytes, fileName, mime ?? "application/octet-stream");
    }
}

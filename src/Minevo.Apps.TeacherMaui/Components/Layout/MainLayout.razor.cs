/*
 * Keeps the current route so navigation items can be marked active and the navigation bar hidden
 * on a few pages, and binds a script share hook that calls back into .NET. OnInitialized
 * subscribes to location changes and computes the route once; each change recomputes it and
 * re-renders. After rendering, the layout keeps trying to hand script a reference to itself until
 * one attempt succeeds. Script can then call ShareLastOpened, which writes the bytes held by
 * MediaViewerJs to the cache folder and opens the platform share sheet. Dispose removes the
 * subscription and releases the reference.
 */
using System.IO;
using Minevo.Apps.SharedUi;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace Minevo.Apps.TeacherMaui.Components.Layout;

public partial class MainLayout : LayoutComponentBase, IDisposable, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    private string _path = "/";
    private bool _hideNav;
    /// <summary>
    /// Handed to script so it can call ShareLastOpened; created once and reused across bind
    /// attempts.
    /// </summary>
    private DotNetObjectReference<MainLayout>? _shareRef;
    /// <summary>
    /// Set only after a bind succeeds, so a failed attempt is retried after the next render.
    /// </summary>
    private bool _shareBound;

    protected override void OnInitialized()
    {
        Nav.LocationChanged += OnLocationChanged;
        Update();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_shareBound) return;
        try
        {
            _shareRef ??= DotNetObjectReference.Create(this);
            await Js.InvokeVoidAsync("MinevoMediaViewer.bindNativeShare", _shareRef);
            _shareBound = true;
        }
        catch
        {
            // WebView not ready yet — retries on the next render.
        }
    }

    /// <summary>
    /// Does nothing when no bytes are held. A blank name falls back to a default, invalid file-name
    /// characters become '_', and ".pdf" is added when there is no extension, so "report" becomes
    /// "report.pdf".
    /// </summary>
    [JSInvokable]
    public async Task ShareLastOpened()
    {
        var data = MediaViewerJs.LastBytes;
        if (data is null || data.Length == 0) return;
        var name = string.IsNullOrWhiteSpace(MediaViewerJs.LastName) ? "مستند.pdf" : MediaViewerJs.LastName!;
        foreach (var ch in Path.GetInvalidFileNameChars())
            name = name.Replace(ch, '_');
        if (!Path.HasExtension(name)) name += ".pdf";

        // The same name maps to the same cache file, so a later share overwrites it.
        var path = Path.Combine(FileSystem.CacheDirectory, name);
        await File.WriteAllBytesAsync(path, data);

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = "تنزيل / طباعة",
                File = new ShareFile(path),
            });
        });
    }

    private void OnLocationChanged(object? s, LocationChangedEventArgs e)
    {
        Update();
        // Re-render goes through the component's dispatcher rather than being called directly from
        // the event.
        InvokeAsync(StateHasChanged);
    }

    private void Update()
    {
        // Example: "students/5?tab=2" splits to "students/5", then gets a leading slash and
        // becomes "/students/5".
        _path = Nav.ToBaseRelativePath(Nav.Uri).Split(new[] { '?', '#' })[0];
        if (string.IsNullOrEmpty(_path)) _path = "/"; else if (!_path.StartsWith('/')) _path = "/" + _path;
        _hideNav = _path is "/login" or "/select-class" or "/seating";
    }

    private string On(string route)
    {
        // Root is matched exactly, since every path starts with "/". Other routes use a
        // case-insensitive prefix, so "/students" is "on" for "/students/5".
        if (route == "/") return _path is "/" or "" ? "on" : "";
        return _path.StartsWith(route, StringComparison.OrdinalIgnoreCase) ? "on" : "";
    }

    public void Dispose()
    {
        Nav.LocationChanged -= OnLocationChanged;
        _shareRef?.Dispose();
        _shareRef = null;
    }

    public ValueTask DisposeAsync()
    {
        // All cleanup happens synchronously in Dispose.
        Dispose();
        return ValueTask.CompletedTask;
    }
}

/*
 * Full-screen camera page that reads one two-dimensional barcode and hands its trimmed text to the
 * caller's TaskCompletionSource, or null on cancel or leave. Detection, the cancel button and
 * OnDisappearing all go through the _done flag, so only the first of them completes the source.
 */
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Minevo.Apps.SupervisorMaui;

/// <summary>
/// Dedicated full-screen camera scanner for reading a student ID card QR.
/// Shown separately from the Blazor WebView so the barcode reader view
/// can be a native MAUI control (no JS bridge needed).
/// </summary>
public class QrScanPage : ContentPage
{
    private readonly TaskCompletionSource<string?> _tcs;
    private readonly CameraBarcodeReaderView _camera;
    /// <summary>
    /// Set by whichever of Finish or OnDisappearing runs first; later detections and the disappear
    /// caused by the pop then do nothing.
    /// </summary>
    private bool _done;

    public QrScanPage(TaskCompletionSource<string?> tcs)
    {
        _tcs = tcs;
        Title = "مسح QR";
        BackgroundColor = Colors.Black;

        _camera = new CameraBarcodeReaderView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            IsDetecting = true,
            CameraLocation = ZXing.Net.Maui.CameraLocation.Rear,
            Options = new BarcodeReaderOptions
            {
                Formats = BarcodeFormats.TwoDimensional,
                AutoRotate = true,
                Multiple = false,
                TryHarder = true,
            },
        };
        _camera.BarcodesDetected += OnDetected;

        var cancel = new Button
        {
            Text = "إلغاء",
            BackgroundColor = Color.FromArgb("#ef4444"),
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(16),
            HeightRequest = 48,
        };
        cancel.Clicked += async (_, _) => await Finish(null);

        var hint = new Label
        {
            Text = "وجّه الكاميرا نحو بطاقة التلميذ",
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(16, 48, 16, 0),
        };

        var overlay = new Grid
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
        };
        // Camera and hint share row 0, with the hint drawn over the preview; cancel sits alone in
        // the Auto-height row below.
        overlay.Add(_camera, 0, 0);
        overlay.Add(hint, 0, 0);
        overlay.Add(cancel, 0, 1);

        Content = overlay;
    }

    private async void OnDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        // Only the first result counts; a null or blank value returns early and leaves the reader
        // detecting.
        var value = e.Results?.FirstOrDefault()?.Value;
        if (string.IsNullOrWhiteSpace(value)) return;
        // Detection is raised on the camera's thread; Finish pops the page, so it runs on the UI thread.
        await MainThread.InvokeOnMainThreadAsync(() => Finish(value.Trim()));
    }

    private async Task Finish(string? value)
    {
        if (_done) return;
        _done = true;
        try
        {
            _camera.BarcodesDetected -= OnDetected;
            _camera.IsDetecting = false;
            // The result is set before popping, so the awaiting caller completes even if the pop
            // throws; the catch's TrySetResult does nothing once a result is set.
            _tcs.TrySetResult(value);
            if (Navigation.ModalStack.Count > 0)
                await Navigation.PopModalAsync();
        }
        catch { _tcs.TrySetResult(value); }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // If the page leaves without Finish having run, _done is still false and the caller gets
        // null.
        _camera.IsDetecting = false;
        if (!_done)
        {
            _done = true;
            _tcs.TrySetResult(null);
        }
    }
}

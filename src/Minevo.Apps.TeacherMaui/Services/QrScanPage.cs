/*
 * Full-screen rear-camera page that reads one two-dimensional barcode and reports it through the
 * TaskCompletionSource passed in. The result is the trimmed text, or null when the user cancels or
 * the page disappears first. Detection, the cancel button and OnDisappearing all route into a
 * shared flag, so only the first of them completes the task. The page pops itself when the modal
 * stack is not empty.
 */
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Minevo.Apps.TeacherMaui.Services;

public class QrScanPage : ContentPage
{
    /// <summary>
    /// Completed once with a scanned value or null; TrySetResult makes later attempts no-ops.
    /// </summary>
    private readonly TaskCompletionSource<string?> _tcs;
    private readonly CameraBarcodeReaderView _camera;
    private bool _done;

    public QrScanPage(TaskCompletionSource<string?> tcs)
    {
        _tcs = tcs;
        Title = "مسح QR";
        BackgroundColor = Colors.Black;

        // One result per detection, two-dimensional formats only, with extra effort and rotation
        // enabled.
        _camera = new CameraBarcodeReaderView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            IsDetecting = true,
            CameraLocation = CameraLocation.Rear,
            Options = new BarcodeReaderOptions
            {
                Formats = BarcodeFormats.TwoDimensional,
                AutoRotate = true,
                Multiple = false,
                TryHarder = true,
            },
        };

        _camera.BarcodesDetected += OnDetected;

        var close = new Button
        {
            Text = "إلغاء",
            BackgroundColor = Color.FromArgb("#ef4444"),
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(16),
            HeightRequest = 48,
        };
        // Cancelling completes the task with null.
        close.Clicked += async (_, _) => await Finish(null);

        var hint = new Label
        {
            Text = "وجّه الكاميرا نحو بطاقة التلميذ",
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(16, 48, 16, 0),
        };

        var root = new Grid();
        // The camera and hint share the star row, so the hint overlays the preview; the cancel
        // button sits in the auto row below.
        root.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.Add(_camera, 0, 0);
        root.Add(hint, 0, 0);
        root.Add(close, 0, 1);

        Content = root;
    }

    /// <summary>
    /// Ignores events with no result or a blank value; only the first result's value is used.
    /// </summary>
    private async void OnDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        var value = e.Results?.FirstOrDefault()?.Value;
        if (string.IsNullOrWhiteSpace(value)) return;
        // Finish changes camera state and navigation, so it runs on the main thread.
        await MainThread.InvokeOnMainThreadAsync(() => Finish(value.Trim()));
    }

    private async Task Finish(string? value)
    {
        // Detection events (moved to the main thread), the cancel button and OnDisappearing can
        // all reach here; the flag lets only the first one set the result and pop the page.
        if (_done) return;
        _done = true;
        try
        {
            // Detection is detached and stopped before completing, so no further events arrive.
            _camera.BarcodesDetected -= OnDetected;
            _camera.IsDetecting = false;
            _tcs.TrySetResult(value);
            if (Navigation.ModalStack.Count > 0)
                await Navigation.PopModalAsync();
        }
        catch
        {
            // If stopping the camera or popping the page throws, the task is still completed; this
            // is a no-op when already set.
            _tcs.TrySetResult(value);
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // When the page leaves by another path, such as a back gesture, the task completes with
        // null and the flag blocks any later Finish.
        _camera.IsDetecting = false;
        if (!_done) { _done = true; _tcs.TrySetResult(null); }
    }
}

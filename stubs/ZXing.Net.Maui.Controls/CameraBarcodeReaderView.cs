// Stand-in for ZXing.Net.Maui.Controls (the camera barcode reader), which the registry does not serve.
// A device: the types the apps use, nothing that reads a camera.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
    public enum CameraLocation { Rear, Front }

    [Flags]
    public enum BarcodeFormats { None = 0, OneDimensional = 1, TwoDimensional = 2, All = 3 }

    public class BarcodeReaderOptions
    {
        public BarcodeFormats Formats { get; set; }
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
        public bool TryHarder { get; set; }
    }

    public record BarcodeResult(string Value);

    public class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs
    {
        public BarcodeResult[] Results { get; } = results;
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public bool IsDetecting { get; set; }
        public CameraLocation CameraLocation { get; set; }
        public BarcodeReaderOptions? Options { get; set; }
        public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;
    }

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }
}

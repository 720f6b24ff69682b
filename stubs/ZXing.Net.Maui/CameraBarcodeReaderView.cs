// Stand-in for ZXing.Net.Maui's camera reader: the camera is a device, so a caller hands the view
// a frame of pixels, and decoding is handed on to ZXing.Net.
using ZXing.Common;
using Microsoft.Maui.Controls;

namespace ZXing.Net.Maui.Controls;

public class CameraBarcodeReaderView : View
{
    public BarcodeReaderOptions Options { get; set; } = new();
    public bool IsDetecting { get; set; }
    public bool IsTorchOn { get; set; }

    public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

    /// <summary>The device side: one camera frame, 4 bytes a pixel in B, G, R, A order.</summary>
    public void ReceiveFrame(byte[] bgra32, int width, int height)
    {
        if (!IsDetecting) return;

        var formats = Enum.GetValues<global::ZXing.BarcodeFormat>()
            .Where(f => ((int)Options.Formats & (int)f) != 0 && int.IsPow2((int)f))
            .ToList();
        var reader = new BarcodeReaderGeneric
        {
            AutoRotate = Options.AutoRotate,
            Options = new DecodingOptions { TryHarder = Options.TryHarder, PossibleFormats = formats },
        };
        var source = new RGBLuminanceSource(bgra32, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);

        var found = Options.Multiple
            ? reader.DecodeMultiple(source) ?? []
            : reader.Decode(source) is { } one ? [one] : Array.Empty<Result>();
        if (found.Length == 0) return;

        var results = found
            .Select(r => new BarcodeResult { Value = r.Text, Format = (BarcodeFormat)(int)r.BarcodeFormat })
            .ToArray();
        BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(results));
    }
}

// Stand-in for ZXing.Net.Maui's camera reader: the camera is a device, so a caller hands the view
// a frame of pixels, and decoding is handed on to ZXing.Net.
namespace ZXing.Net.Maui;

/// <summary>Same flag values as ZXing.BarcodeFormat (ZXing.Net 0.16.11), so a cast maps them.</summary>
[Flags]
public enum BarcodeFormat
{
    Aztec = 1,
    Codabar = 2,
    Code39 = 4,
    Code93 = 8,
    Code128 = 16,
    DataMatrix = 32,
    Ean8 = 64,
    Ean13 = 128,
    Itf = 256,
    MaxiCode = 512,
    Pdf417 = 1024,
    QrCode = 2048,
    Rss14 = 4096,
    RssExpanded = 8192,
    UpcA = 16384,
    UpcE = 32768,
    UpcEanExtension = 65536,
}

public class BarcodeReaderOptions
{
    public BarcodeFormat Formats { get; set; }
    public bool AutoRotate { get; set; }
    public bool TryHarder { get; set; }
    public bool Multiple { get; set; }
}

public class BarcodeResult
{
    public string Value { get; set; } = "";
    public BarcodeFormat Format { get; set; }
}

public class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs
{
    public BarcodeResult[] Results { get; } = results;
}

// Stand-in for ZXing.Net.Maui's camera reader: the camera is a device, so a caller hands the view
// a frame of pixels, and decoding is handed on to ZXing.Net.
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui.Controls;

public static class AppHostBuilderExtensions
{
    /// <summary>No platform camera handler exists here, so there is nothing to register.</summary>
    public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
}

/*
 * Fixed format lists for the camera reader: QR codes only, common retail product barcodes, or the
 * two-dimensional codes of excise marks.
 */
using ZXing.Net.Maui;

namespace ElvoNex.Views
{
    /// <summary>
    /// The codes each scanning mode reads.
    /// </summary>
    public static class ScanningFormats
    {
        public static readonly BarcodeFormat[] QrOnly = { BarcodeFormat.QrCode };

        public static readonly BarcodeFormat[] ProductBarcodes =
        {
            BarcodeFormat.Ean13, BarcodeFormat.Ean8, BarcodeFormat.UpcA, BarcodeFormat.UpcE,
            BarcodeFormat.Code128, BarcodeFormat.Code39, BarcodeFormat.Itf
        };

        public static readonly BarcodeFormat[] ExciseMarks = { BarcodeFormat.DataMatrix, BarcodeFormat.Pdf417 };
    }
}

/*
 * Hosts a camera barcode reader, optionally under an overlay whose flash button toggles the torch,
 * and reports decoded values through ScanCompleted. _handled gates results: it is cleared when the
 * page appears and set when the page disappears or after the first result in single mode. Because
 * of this, single mode reports one code per appearance. In continuous mode, detection pauses for
 * 400 ms after each result.
 */
using ZXing.Net.Maui;

namespace ElvoNex.Views;

public class BarcodeScanPage : ContentPage
{
    private readonly ZXing.Net.Maui.Controls.CameraBarcodeReaderView _scanner;
    private readonly ScannerOverlay? _overlay;
    /// <summary>
    /// When true, detections are ignored and the delayed re-enable is skipped.
    /// </summary>
    private bool _handled;

    /// <summary>
    /// Если true — страница не убирается сразу, а принимает следующие сканы
    /// (полезно, когда надо сканировать много ШК подряд). Каждый код
    /// приходит отдельным вызовом события; после каждого скана детекция
    /// выключается и включается снова после короткой паузы.
    /// </summary>
    public bool ContinuousScan { get; set; } = false;

    public BarcodeScanPage(BarcodeFormat[] formats, ScannerOverlay? overlay = null, bool tryHarder = true)
    {
        _overlay = overlay;

        // Formats are flags, so they are OR-ed into one value, for example {QrCode, Ean13} becomes
        // QrCode | Ean13. The array must hold at least one element, or index 0 throws.
        var anyFormats = formats[0];
        for (var i = 1; i < formats.Length; i++)
            anyFormats |= formats[i];

        _scanner = new ZXing.Net.Maui.Controls.CameraBarcodeReaderView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Options = new BarcodeReaderOptions
            {
                Formats = anyFormats,
                AutoRotate = false,
                TryHarder = tryHarder,
                Multiple = false
            }
        };
        _scanner.BarcodesDetected += OnBarcodesDetected;

        if (_overlay != null)
        {
            _overlay.FlashButtonClicked += (_, _) =>
            {
                _scanner.IsTorchOn = !_scanner.IsTorchOn;
            };

            var grid = new Grid();
            grid.Children.Add(_scanner);
            grid.Children.Add(_overlay);
            Content = grid;
        }
        else
        {
            Content = _scanner;
        }
    }

    private void OnBarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        if (_handled)
            return;

        // Only the first result is used. A null or empty value returns without changing any state.
        var result = e.Results?.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(result))
            return;

        // Subscribers run before detection is switched off.
        ScanCompleted?.Invoke(result);

        if (ContinuousScan)
        {
            // Выключаем детекцию на короткую паузу, но
            // страница остаётся живой и готова сканировать дальше.
            _scanner.IsDetecting = false;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(400);
                // If the page disappeared during the pause, detection stays off.
                if (!_handled)
                    _scanner.IsDetecting = true;
            });
        }
        else
        {
            _handled = true;
            _scanner.IsDetecting = false;
        }
    }

    public bool IsTorchOn
    {
        get => _scanner.IsTorchOn;
        set => _scanner.IsTorchOn = value;
    }

    public event Action<string>? ScanCompleted;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Resetting here lets the same page instance scan again after it is shown again.
        _handled = false;
        _scanner.IsDetecting = true;
    }

    protected override void OnDisappearing()
    {
        _handled = true;
        _scanner.IsDetecting = false;
        base.OnDisappearing();
    }
}

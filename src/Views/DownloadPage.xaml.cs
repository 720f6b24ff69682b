using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.ViewModels;
using ZXing.Net.Maui;

namespace ElvoNex.Views;

public partial class DownloadPage : ContentPage
{
    private readonly DownloadViewModel _viewModel;

    public DownloadPage()
    {
        InitializeComponent();

        // Errors from the download are reported through the default messenger, so the view model
        // only sends a DownloadCommandErrorMessage and this page shows the alert.
        WeakReferenceMessenger.Default.Register<DownloadPage, DownloadCommandErrorMessage>(
            this, async (_, _) => { await DisplayAlert("Загрузка", "Ошибка при загрузке товаров", "OK"); });

        BindingContext = _viewModel = new DownloadViewModel();
    }

    private async void DownloadButtonClicked(object sender, EventArgs e)
    {
        var overlay = new ScannerOverlay { TopText = "Отсканируйте QR код сформированный обработкой выгрузки данных в мобильный терминал" };
        // The overlay is its own binding source, so its bindings read TopText from itself.
        overlay.BindingContext = overlay;
        var page = new BarcodeScanPage(ScanningFormats.QrOnly, overlay, true);
        page.ScanCompleted += async (id) =>
        {
            // Navigation and the command are dispatched to the main thread, and the scanner page
            // is popped before the download starts.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync();
                _viewModel.Id = id;
                // Id is assigned first; the null-conditional skips execution when no command
                // exists.
                _viewModel.DownloadGoodsCommand?.Execute(null);
            });
        };

        await Navigation.PushAsync(page);
    }
}

/*
 * Code-behind for a page listing a duty set's goods, where excise marks are matched to goods
 * either through a camera scan page or through hardware scanner messages. Both paths go through
 * FindGoodAndCheckMark, which asks the view model to find and check the mark, then, on the main
 * thread, shows an alert and selects and scrolls to the matched good. OnAppearing registers for
 * scanner messages and opens the Honeywell reader, and OnDisappearing undoes both, so the two must
 * stay paired. A second button opens a QR scan whose result is passed to the view model's Upload.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Models;
using ElvoNex.Services;
using ElvoNex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using ZXing.Net.Maui.Controls;

namespace ElvoNex.Views;

public partial class DutySetDetailPage : ContentPage
{
    /// <summary>
    /// Kept as a field as well as the BindingContext so the event handlers can call
    /// FindAndCheckMark and Upload on it.
    /// </summary>
    private DutySetDetailViewModel _model;
    public DutySetDetailPage(DutySetDetailViewModel model)
    {
        InitializeComponent();
        BindingContext = _model = model;
    }

    private async void GoodsListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
    }

    private async void ScanClicked(object sender, EventArgs e)
    {
        ScannerOverlay overlay = new ScannerOverlay()
        {
            TopText = "Режим сканирования акцизных марок"
        };
        overlay.BindingContext = overlay;
        // Відкриваємо сторінку сканування
        BarcodeScanPage scanPage = new BarcodeScanPage(ScanningFormats.ExciseMarks, overlay, true);
        scanPage.ContinuousScan = true;

        // In continuous mode the same mark can be reported again and again while the camera stays
        // on it. This captured variable drops a scan equal to the previous one, so scanning A, A,
        // B, A checks A, then B, then A.
        string lastMark = string.Empty;
        // Підписуємося на подію завершення сканування
        scanPage.ScanCompleted += async (mark) =>
        {
            if (mark == lastMark)
            {
                return;
            }
            // Set before the await so a repeat that arrives while the check is still running is
            // dropped too.
            lastMark = mark;
            DutyGood good = await FindGoodAndCheckMark(mark);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A null result from the check shows the not-found text on the overlay; otherwise
                // the overlay shows the good's name.
                overlay.BottomText = good == null?"Марка не найдена":good.Name;
            });
        };
    
        await Navigation.PushAsync(scanPage);
    }
    private async Task<DutyGood?> FindGoodAndCheckMark(string mark)
    {
        DutyGood? good = await _model.FindAndCheckMark(mark);
        // The alert and list selection are posted to the main thread, so the method returns the
        // good without waiting for the alert to be closed.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (good == null)
            {
                await DisplayAlert("Сканирование", $"Марка не найдена", "OK");
                return;
            }
            await DisplayAlert("Сканирование", $"Марка для товара '{good.Name}' отмечена", "OK");
            GoodsListView.SelectedItem = good;
            GoodsListView.ScrollTo(good, ScrollToPosition.Center, true);
        });
        return good;
    }

    private async void SendClicked(object sender, EventArgs e)
    {
        ScannerOverlay overlay = new ScannerOverlay()
        {
            TopText = "Отсканируйте QR код для выгрузки данных"
        };
        overlay.BindingContext = overlay;
        // Відкриваємо сторінку сканування
        BarcodeScanPage scanPage = new BarcodeScanPage(ScanningFormats.QrOnly, overlay, true);
        // The scan page is popped first, so Upload runs with this page back on top.
        scanPage.ScanCompleted += async (qrCode) =>
        {
            // Повернення на головний потік
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Переходимо назад перед викликом Upload
                await Navigation.PopAsync();

                // Викликаємо метод вивантаження
                await _model.Upload(qrCode);
            });
        };

        // Переходимо на сторінку сканування
        await Navigation.PushAsync(scanPage);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // WeakReferenceMessenger throws if a recipient registers twice for the same message type,
        // so each registration here depends on the matching Unregister in OnDisappearing. Both
        // handlers send non-empty scanned values to the same mark check.
        WeakReferenceMessenger.Default.Register<DutySetDetailPage, BarCodeReadMessage>(
            this,
            (_, message) =>
            {
                // Обработка номера сканера
                if (!string.IsNullOrEmpty(message.Value))
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await FindGoodAndCheckMark(message.Value);
                    });
                }
            });
        WeakReferenceMessenger.Default.Register<DutySetDetailPage, HoneywellBarcodeReadMessage>(
            this,
            (_, message) =>
            {
                // Обработка событий сканера
                if (!string.IsNullOrEmpty(message.Value))
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await FindGoodAndCheckMark(message.Value);
                    });
                }
            });
        // Opened here and closed in OnDisappearing, so the reader is active only while this page
        // is shown.
        HoneywellUtils.Instance.OpenBarcodeReader();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        WeakReferenceMessenger.Default.Unregister<BarCodeReadMessage>(this);
        WeakReferenceMessenger.Default.Unregister<HoneywellBarcodeReadMessage>(this);
        HoneywellUtils.Instance.CloseBarcodeReader();
    }
}

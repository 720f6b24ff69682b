/*
 * Code-behind for the page that edits one goods set. It adds goods by camera scan, hardware
 * scanner message or list pick, sets each good's quantity, deletes or clears goods, and uploads
 * the set after a QR code scan. Every add path ends by selecting the new good in GoodsListView
 * with _editMode false, so the selection handler opens the quantity page in non-edit mode.
 * Quantity, delete and clear actions then call UpdateTotal and Save on the shared view model.
 * Messenger handlers and the Honeywell reader are set up in OnAppearing and released in
 * OnDisappearing, so they are active only while the page is shown.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Models;
using ElvoNex.Services;
using ElvoNex.ViewModels;
using Microsoft.Maui.ApplicationModel;

namespace ElvoNex.Views
{
    public partial class ItemDetailPage
    {
        /// <summary>
        /// Passed to the next GoodQuantityViewModel. Add paths set it false just before selecting
        /// the good, and ShowQuantityPage resets it to true, so only the page opened right after an
        /// add gets false.
        /// </summary>
        private bool _editMode = true;
        /// <summary>
        /// Torch state read from the scanner page when a scan completes, so the next camera scan
        /// starts with the same torch setting.
        /// </summary>
        private bool _lastTorch;
        private readonly ItemDetailViewModel _viewModel;

        public ItemDetailPage()
        {
            InitializeComponent();
            // With no view model given, the page starts on a new, empty set that has a default
            // name.
            var goodsSet = new GoodsSet() { Name = "Новый набор" };
            BindingContext = _viewModel = new ItemDetailViewModel(goodsSet);
        }

        public ItemDetailPage(ItemDetailViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }

        private async void Clear_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Очистить", "Очистить набор?", "Да", "Нет"))
            {
                // Goods are cleared and saved, and the totals refreshed as delete does.
                _viewModel.Item.Goods.Clear();
                _viewModel.UpdateTotal();
                _viewModel.Save();
            }
        }

        private async void ScanClicked(object sender, EventArgs e)
        {
            var bottomBar = new ScannerOverlay { TopText = "Режим сканирования товара", ShowFlashButton = true };
            // The overlay is its own binding context, so bindings inside it resolve against its
            // own properties such as TopText and ShowFlashButton.
            bottomBar.BindingContext = bottomBar;
            var scanPage = new BarcodeScanPage(ScanningFormats.ProductBarcodes, bottomBar, tryHarder: true);
            scanPage.ScanCompleted += async barcode =>
            {
                // Navigation and UI updates must run on the main thread, so they are marshalled
                // there. The scanner is popped before the barcode is handled so the list is
                // visible when the good gets selected.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    _lastTorch = scanPage.IsTorchOn;
                    await Navigation.PopAsync();
                    await BarCodeRead(barcode);
                });
            };

            await Navigation.PushAsync(scanPage);
            // Restores the torch state that the last scan ended with on the new scanner page.
            if (_lastTorch)
            {
                scanPage.IsTorchOn = _lastTorch;
            }
        }

        private async Task BarCodeRead(string barcode)
        {
            try
            {
                // A null result means no good matched the barcode, and the user sees an alert that
                // names the barcode.
                var good = await _viewModel.TryAddBarcodeAsync(barcode);

                MainThread.BeginInvokeOnMainThread(async void () =>
                {
                    if (good == null)
                    {
                        await DisplayAlert("Сканирование", $"Штрих-код '{barcode}' не найден", "OK");
                    }
                    else
                    {
                        _editMode = false;
                        // Setting SelectedItem raises GoodsListView_OnItemSelected, which opens
                        // the quantity page for this good with _editMode false.
                        GoodsListView.SelectedItem = good;
                        GoodsListView.ScrollTo(good, ScrollToPosition.Center, true);
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void ByNameClicked(object sender, EventArgs e)
        {
            var list = new GoodsListPage(true);
            list.OnSelect += (dto, text) =>
            {
                // The list page is popped and the picked dto is added with null as the second
                // argument, while ByBarcodeClicked passes the text from the selection event.
                Navigation.PopAsync();
                var g = _viewModel.TryAddGood(dto, null);
                _editMode = false;
                GoodsListView.SelectedItem = g;
                GoodsListView.ScrollTo(g, ScrollToPosition.Center, true);
            };
            await Navigation.PushAsync(list);
        }

        private async void ByBarcodeClicked(object sender, EventArgs e)
        {
            var list = new GoodsListPage(false);
            list.OnSelect += (dto, text) =>
            {
                Navigation.PopAsync();
                var g = _viewModel.TryAddGood(dto, text);
                _editMode = false;
                GoodsListView.SelectedItem = g;
                GoodsListView.ScrollTo(g, ScrollToPosition.Center, true);
            };
            await Navigation.PushAsync(list);
        }

        private async void SendClicked(object sender, EventArgs e)
        {    
            var bottomBar = new ScannerOverlay { TopText = "Отсканируйте QR код для выгрузки данных" };
            bottomBar.BindingContext = bottomBar;
            // Only QR codes are accepted here, because the scanned code is handed to Upload as its
            // target.
            var scanPage = new BarcodeScanPage(ScanningFormats.QrOnly, bottomBar, tryHarder: true);
            scanPage.ScanCompleted += async qrCode =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    // No result is shown here. Success and error alerts come from the
                    // UploadCompleteMessage and UploadErrorMessage handlers registered in
                    // Subscribe.
                    await _viewModel.Upload(qrCode);
                });
            };

            await Navigation.PushAsync(scanPage);
        }

        private async void ShowQuantityPage(Good good)
        {
            var page = new GoodQuantityPage(new GoodQuantityViewModel(good, _editMode));
            _editMode = true;
            // OK saves before refreshing totals, while Cancel calls TryCancelAdd instead of Save,
            // so a dismissed quantity entry is not saved here.
            page.OkClicked += () =>
            {
                _viewModel.Save();
                _viewModel.UpdateTotal();
            };
            page.CancelClicked += () =>
            {
                _viewModel.TryCancelAdd();
                _viewModel.UpdateTotal();
            };
            await Navigation.PushModalAsync(page);
        }

        public async void OnAddQuantity(object sender, EventArgs e)
        {
            // The good comes from the menu item's CommandParameter. Setting _editMode false opens
            // the quantity page in the same mode it uses after an add.
            var g = (Good)((MenuItem)sender).CommandParameter;
            _editMode = false;
            ShowQuantityPage(g);
        }

        public async void OnDelete(object sender, EventArgs e)
        {
            var item = (MenuItem)sender;
            var good = (Good)item.CommandParameter;
            
            // Nothing is removed unless the user confirms. After removal the totals are refreshed
            // before the set is saved, the same order Clear_Clicked uses.
            if (await DisplayAlert("Удаление", $"Удалить '{good.Name}' из набора?", "Да", "Нет"))
            {
                _viewModel.Item.Goods.Remove(good);
                _viewModel.UpdateTotal();
                _viewModel.Save();
            }
        }

        private async void GoodsListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with null, which returns
            // here. Clearing it also lets the same good be tapped again later.
            if (e.SelectedItem is not Good good)
            {
                return;
            }
 
            ((ListView)sender).SelectedItem = null;
            ShowQuantityPage(good);
        }

        /// <summary>
        /// Listens for upload results and for barcodes from device scanners. Empty or null barcode
        /// values are ignored. Each message is registered against this page while it is shown, and
        /// Unsubscribe removes exactly these four types when it is hidden.
        /// </summary>
        private void Subscribe()
        {
            WeakReferenceMessenger.Default.Register<ItemDetailPage, UploadErrorMessage>(this,
                (_, message) => MainThread.BeginInvokeOnMainThread(() => 
                    DisplayAlert("Выгрузка", $"Ошибка при отправке набора данных\n{message.Value}",
                        "OK")));
            WeakReferenceMessenger.Default.Register<ItemDetailPage, UploadCompleteMessage>(this,
                (_, _) => MainThread.BeginInvokeOnMainThread(() => DisplayAlert("Выгрузка", "Выгрузка данных завершена", 
                    "OK")));
            // Barcodes from device scanners go through the same BarCodeRead path as camera scans,
            // so they select the good or show the not-found alert.
            WeakReferenceMessenger.Default.Register<ItemDetailPage, BarCodeReadMessage>(this, async (_, message) =>
            {
                if (!string.IsNullOrEmpty(message.Value))
                {
                    await BarCodeRead(message.Value);
                }
            });
            WeakReferenceMessenger.Default.Register<ItemDetailPage, HoneywellBarcodeReadMessage>(this, async (_, message) =>
            {
                if (!string.IsNullOrEmpty(message.Value))
                {
                    await BarCodeRead(message.Value);
                }
            });
        }

        private void Unsubscribe()
        {
            // Without these calls, the page would keep receiving scanner and upload messages while
            // it is hidden.
            WeakReferenceMessenger.Default.Unregister<UploadErrorMessage>(this);
            WeakReferenceMessenger.Default.Unregister<UploadCompleteMessage>(this);
            WeakReferenceMessenger.Default.Unregister<BarCodeReadMessage>(this);
            WeakReferenceMessenger.Default.Unregister<HoneywellBarcodeReadMessage>(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Subscribe();
            // Pushing the scanner, list or quantity page hides this page, so the hardware reader
            // is closed during those pages and opened again on return.
            HoneywellUtils.Instance.OpenBarcodeReader();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Unsubscribe();
            HoneywellUtils.Instance.CloseBarcodeReader();
        }
    }
}

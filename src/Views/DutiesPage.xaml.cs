/*
 * Code-behind for a page that lists duty sets: it reloads the list each time it appears and opens
 * a detail page for a tapped item. Loading pushes a QR scan page; on a scan it pops back,
 * downloads by the scanned id, then reloads. Download errors arrive through the messenger only
 * while the page is visible.
 */
using ElvoNex.Models;
using ElvoNex.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using Microsoft.Maui.ApplicationModel;

namespace ElvoNex.Views
{
    public partial class DutiesPage
    {
        DutiesViewModel _viewModel;

        public DutiesPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new DutiesViewModel();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as DutySet;
            if (item == null)
                return;
            
            // Clearing the selection lets the same item be tapped again; the resulting null
            // selection re-enters this handler and stops at the check above.
            DutiesListView.SelectedItem = null;

            await Navigation.PushAsync(new DutySetDetailPage(new DutySetDetailViewModel(item)));
        }

        async void Load_Clicked(object sender, EventArgs e)
        {
            var overlay = new ScannerOverlay{ TopText = "Отсканируйте QR код сформированный обработкой выгрузки данных в мобильный терминал" };
            // The overlay binds to itself so its own properties, such as TopText, reach its
            // bindings.
            overlay.BindingContext = overlay;
            var page = new BarcodeScanPage(ScanningFormats.QrOnly, overlay,true);
            page.ScanCompleted += async(id) =>
            {
                // Wrapping the handler here runs navigation and the reload on the main thread,
                // whatever thread raises the event.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    // The reload waits for the download so the new set appears in the list.
                    await _viewModel.DownloadDuty(id);
                    _viewModel.LoadDutiesCommand.Execute(null);
                });
            };
            await Navigation.PushAsync(page);
        }

        private void ClearAll_Clicked(object sender, EventArgs e)
        {
            _viewModel.DeleteAll();
        }

        public async void OnDelete(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            if (await DisplayAlert("Удаление", $"Удалить накладную?", "Да", "Нет"))
            {
                // The cast needs a DutySet as the menu item's CommandParameter, or it throws.
                var duty = (DutySet)mi.CommandParameter;
                _viewModel.Delete(duty);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.LoadDutiesCommand.Execute(null);
            // Each register is paired with the Unregister in OnDisappearing, since the messenger
            // throws when the same recipient registers twice for one message type.
            WeakReferenceMessenger.Default.Register<DownloadErrorMessage>(this, (_, message) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                                       
                    // A duty set missing from the storage gets its own text. Any other value shows
                    // the generic error.
                    if(message.Value == "Данные не найдены")
                    {
                        await DisplayAlert("Загрузка", $"Накладная не найдена", "OK");
                    }                    
                    else
                    {
                        await DisplayAlert("Загрузка", $"Произошла ошибка во время загрузки", "OK");
                    }
                    
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            WeakReferenceMessenger.Default.Unregister<DownloadErrorMessage>(this);
        }
    }
}

/*
 * Lists goods from the data store, filtered by the search text. Matching is either by name or
 * code, or by barcode, as chosen at construction. Each change to Filter stores a fresh request
 * token and starts a one-shot one-second timer, which loads only if no newer change replaced the
 * token. The load runs on a background task. It compares its token again before filling the list
 * and before clearing IsBusy, so a stale search neither overwrites newer results nor ends the busy
 * state of a newer search.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Helpers;
using ElvoNex.Messaging;
using ElvoNex.Models;
using ElvoNex.Services.Db;
using ElvoNex.Views;
using Microsoft.Maui.Dispatching;

namespace ElvoNex.ViewModels
{
    public class GoodsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the token of the latest filter change; a load compares against it to tell whether
        /// it was superseded.
        /// </summary>
        private Guid _lastRequest = Guid.Empty;
        private bool _filterByName;

        public ObservableRangeCollection<GoodDb> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        private string _filter;
        public string Filter {
            get { return _filter; }
            set { SetProperty(ref _filter, value); }
        }

        private string _filterBy;

        public string FilterBy
        {
            get { return _filterBy; }
            set { SetProperty(ref _filterBy, value); }
        }

        public GoodsListViewModel(bool filterByName)
        {
            Title = "Товары";
            _filterByName = filterByName;
            FilterBy = filterByName ? "Поиск по товару или коду" : "Поиск по штрих-коду";
            Items = new ObservableRangeCollection<GoodDb>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            this.PropertyChanged +=
                (sender, args) =>
                {
                    if (args.PropertyName == nameof(Filter))
                    {
                        var lastRequest = Guid.NewGuid();
                        _lastRequest = lastRequest;
                        Application.Current.Dispatcher.StartTimer(TimeSpan.FromSeconds(1),
                            () =>
                            {
                                if (lastRequest == _lastRequest)
                                {
                                    Task.Run(ExecuteLoadItemsCommand);
                                }

                                // Returning false stops the timer after its single tick.
                                return false;
                            });
                    }
                };
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            // The token is captured at the start, because typing can replace _lastRequest while
            // this query runs.
            var currentRequest = _lastRequest;
            try
            {
                // The search runs off the UI thread, but the bound list changes only on it.
                await MainThread.InvokeOnMainThreadAsync(Items.Clear);
                var items = _filterByName ? 
                    DataStore.GetAllGoods(Filter) 
                    : DataStore.GetAllGoodsByBarcode(Filter);
                
                // If the filter changed during the query, these results are dropped and the newer
                // load fills the list.
                if (currentRequest == _lastRequest)
                {
                    await MainThread.InvokeOnMainThreadAsync(() => Items.ReplaceRange(items));
                }
            }
            catch (Exception)
            {
                WeakReferenceMessenger.Default.Send(new AlertMessage
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                });
            }
            finally
            {
                if (currentRequest == _lastRequest)
                {
                    IsBusy = false;
                }
            }
        }
    }
}

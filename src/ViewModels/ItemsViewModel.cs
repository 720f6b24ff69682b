/*
 * Lists stored goods sets and deletes them singly or all at once. A load is skipped while another
 * runs, and a failure is shown as an alert message instead of being thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Helpers;
using ElvoNex.Messaging;
using ElvoNex.Models;
using ElvoNex.Views;

namespace ElvoNex.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableRangeCollection<GoodsSet> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ItemsViewModel()
        {
            Title = "Наборы товаров";
            Items = new ObservableRangeCollection<GoodsSet>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                Items.ReplaceRange(items);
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
                IsBusy = false;
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and the set leaves the list only after
        /// the store deletion finishes.
        /// </summary>
        public async void Delete(GoodsSet item)
        {
            await DataStore.DeleteGoodsSetAsync(item);
            Items.Remove(item);
        }

        public async void DeleteAll()
        {
            // The loop runs over a snapshot because sets are removed from Items inside it. Each
            // set is deleted from the store before the next one.
            foreach (var item in Items.ToArray())
            {
                await DataStore.DeleteGoodsSetAsync(item);
                Items.Remove(item);
            }
        }
    }
}

/*
 * Keeps the duty set list of its page. The load command fetches sets from the store and swaps them
 * in with a single Reset. It won't start while a load runs, and it turns a failure into an alert
 * message for the app. Delete and DeleteAll remove each set from the store before dropping it from
 * the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Helpers;
using ElvoNex.Messaging;
using ElvoNex.Models;

namespace ElvoNex.ViewModels
{
    /// <summary>
    /// Lists the downloaded duty sets, newest first, downloads new ones and deletes them.
    /// </summary>
    public class DutiesViewModel : BaseViewModel
    {
        public ObservableRangeCollection<DutySet> Items { get; set; }
        public Command LoadDutiesCommand { get; set; }

        public DutiesViewModel()
        {
            Title = "Сверка акцизов";
            Items = new ObservableRangeCollection<DutySet>();
            LoadDutiesCommand = new Command(async () => await ExecuteLoadDutiesCommand());
        }

        async Task ExecuteLoadDutiesCommand()
        {
            // A second tap during a load does nothing.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.ReplaceRange(await DataStore.GetDutySetsAsync(true));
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

        public async Task DownloadDuty(string id)
        {
            await DataStore.DownloadDuty(id);
        }

        public async void Delete(DutySet item)
        {
            await DataStore.DeleteDutySetAsync(item);
            Items.Remove(item);
        }

        public async void DeleteAll()
        {
            // Iterates a copy because the loop removes from Items; if one delete fails, the sets
            // not yet reached stay in place.
            foreach (var item in Items.ToArray())
            {
                await DataStore.DeleteDutySetAsync(item);
                Items.Remove(item);
            }
        }
    }
}

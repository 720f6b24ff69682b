/*
 * Runs a goods download and turns the store's broadcast messages into a progress display. The
 * command sets IsBusy and starts the store's download. The registered handlers then rename the
 * current step, size the bar and move it. Either "fullComplete" ends the run, or an error ends it
 * and passes the text on as a DownloadCommandErrorMessage.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;

namespace ElvoNex.ViewModels
{
    /// <summary>
    /// Downloads the goods catalogue and shows its progress. Only a model whose download is
    /// running takes the store's messages, so a duty download does not move this page's bar.
    /// </summary>
    public class DownloadViewModel : BaseViewModel
    {
        /// <summary>
        /// Russian captions for the store's step keys; a key missing here is shown as the key
        /// itself.
        /// </summary>
        private static readonly Dictionary<string, string> ActionNames = new Dictionary<string, string>
        {
            ["httpPreRequest"] = "Запрос данных",
            ["httpDownloaded"] = "Данные получены",
            ["deleteOldData"] = "Удаление старых данных",
            ["insertGoods"] = "Запись товаров",
            ["insertBarcodes"] = "Запись штрих-кодов",
            ["fullComplete"] = "Загрузка завершена"
        };

        /// <summary>
        /// Step count from the latest maximum message; each progress message is divided by it.
        /// </summary>
        private int _maximum;

        /// <summary>
        /// The scanned session: a GUID or a session JSON.
        /// </summary>
        public string Id { get; set; }

        public DownloadProgress Progress { get; } = new DownloadProgress();

        public Command DownloadGoodsCommand { get; set; }

        public DownloadViewModel()
        {
            Title = "Загрузка справочников";
            DownloadGoodsCommand = new Command(() =>
            {
                IsBusy = true;
                // Reset before the call, so a bar left full by an earlier run starts empty.
                Progress.Progress = 0;
                DataStore.DownloadGoods(Id);
            });

            WeakReferenceMessenger.Default.Register<DownloadViewModel, DownloadStateChangedMessage>(this, (r, m) =>
            {
                if (!r.IsBusy)
                    return;
                r.Progress.ActionName = ActionNames.GetValueOrDefault(m.Value, m.Value);
                if (m.Value == "fullComplete")
                {
                    // Progress is a fraction from 0 to 1, so 1 fills the bar.
                    r.Progress.Progress = 1;
                    r.IsBusy = false;
                }
            });
            WeakReferenceMessenger.Default.Register<DownloadViewModel, DownloadProgressMaximumMessage>(this, (r, m) =>
            {
                if (!r.IsBusy)
                    return;
                r._maximum = m.Value;
                // Each new maximum starts a new phase, so the bar goes back to empty.
                r.Progress.Progress = 0;
            });
            WeakReferenceMessenger.Default.Register<DownloadViewModel, DownloadProgressMessage>(this, (r, m) =>
            {
                // Waits for a positive maximum to avoid dividing by zero; e.g. 250 of 1000 gives
                // 0.25.
                if (r.IsBusy && r._maximum > 0)
                    r.Progress.Progress = (double)m.Value / r._maximum;
            });
            WeakReferenceMessenger.Default.Register<DownloadViewModel, DownloadErrorMessage>(this, (r, m) =>
            {
                if (!r.IsBusy)
                    return;
                // Clearing IsBusy first means later messages of this failed run are dropped.
                r.IsBusy = false;
                r.Progress.ActionName = m.Value;
                WeakReferenceMessenger.Default.Send(new DownloadCommandErrorMessage(m.Value));
            });
        }
    }

    /// <summary>
    /// The bound state of the progress display: a step caption and a fraction.
    /// </summary>
    public class DownloadProgress : ObservableObject
    {
        private string _actionName;
        private double _progress;

        public string ActionName
        {
            get => _actionName;
            set => SetProperty(ref _actionName, value);
        }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }
    }
}

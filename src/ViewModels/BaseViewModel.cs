/*
 * Gives every view model the shared data store, a title and a busy flag. IsNotBusy is derived, so
 * a change to IsBusy also raises it, letting bindings enable controls only while nothing runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ElvoNex.Services;

namespace ElvoNex.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        public MainDataStore DataStore => MainDataStore.Instance;

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (SetProperty(ref _isBusy, value))
                {
                    OnPropertyChanged(nameof(IsNotBusy));
                }
            }
        }

        public bool IsNotBusy => !IsBusy;

        private string _title = string.Empty;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
    }
}

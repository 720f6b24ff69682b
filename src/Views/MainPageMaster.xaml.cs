/*
 * Supplies the flyout's menu: the page binds to a nested view model whose MenuItems collection is
 * rebuilt from application settings, and it exposes the menu ListView so MainPage can handle
 * selections. The view model registers with the default messenger, so each settings update
 * triggers a rebuild on the main thread, letting the Duties entry appear or vanish with the
 * ShowDuties setting.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Models;
using Microsoft.Maui.Controls.Xaml;

namespace ElvoNex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainPageMaster : ContentPage
{
    public ListView ListView;

    public MainPageMaster()
    {
        InitializeComponent();

        BindingContext = new MainPageMasterViewModel();
        // MainPage reads this field to subscribe to selection changes.
        ListView = MenuItemsListView;
    }

    class MainPageMasterViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<MainPageMenuItem> MenuItems { get; set; }

        public MainPageMasterViewModel()
        {
            MenuItems = new ObservableCollection<MainPageMenuItem>();
            FillMenuItems();

            // The messenger holds the recipient weakly, and the handler uses neither r nor m.
            // Messages may arrive off the UI thread, so the rebuild is marshalled to it.
            WeakReferenceMessenger.Default.Register<MainPageMasterViewModel, SettingsUpdateMessage>(this, (r, m) =>
            {
                MainThread.BeginInvokeOnMainThread(FillMenuItems);
            });
        }

        private void FillMenuItems()
        {
            // Clearing first keeps repeated rebuilds from duplicating entries, and the Ids set
            // here must match the switch in MainPage.
            MenuItems.Clear();

            // Первый пункт меню
            MenuItems.Add(new MainPageMenuItem
            {
                Id = "Sets",
                Title = "Наборы товаров",
                Image = ImageSource.FromFile("lists.png")
            });

            // Дополнительные пункты меню
            if(ApplicationSettings.Instance.ShowDuties)
            {
                MenuItems.Add(new MainPageMenuItem
                {
                    Id = "Duties",
                    Title = "Сверка акцизов",
                    Image = ImageSource.FromFile("tag_horizontal.png")
                });
            }

            // Остальные пункты
            MenuItems.Add(new MainPageMenuItem
            {
                Id = "Download",
                Title = "Загрузка справочников",
                Image = ImageSource.FromFile("cloud_download.png")
            });

            MenuItems.Add(new MainPageMenuItem
            {
                Id = "Settings",
                Title = "Настройки",
                Image = ImageSource.FromFile("settings.png")
            });

            MenuItems.Add(new MainPageMenuItem
            {
                Id = "About",
                Title = "О программе",
                Image = ImageSource.FromFile("info.png")
            });
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Lists goods sets through ItemsViewModel and reloads them each time the page appears. Tapping a
 * set opens its detail page, Add opens an empty one, and each delete asks for confirmation first.
 */
using ElvoNex.Models;
using ElvoNex.ViewModels;

namespace ElvoNex.Views
{
    public partial class ItemsPage
    {
        ItemsViewModel _viewModel;

        public ItemsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ItemsViewModel();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as GoodsSet;
            if (item == null)
                return;

            // Clearing the selection lets the same set be tapped again; the null check above skips
            // the event that this clearing raises.
            ItemsListView.SelectedItem = null;

            await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel(item)));
        }

        async void Add_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ItemDetailPage());
        }

        async void DeleteAll_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Удаление", "Удалить все наборы?", "Да", "Нет"))
            {
                _viewModel.DeleteAll();
            }
        }

        public async void OnDelete(object sender, EventArgs e)
        {
            // The menu item's CommandParameter carries the set it was shown for.
            var mi = (MenuItem)sender;
            if (await DisplayAlert("Удаление", "Удалить набор?", "Да", "Нет"))
            {
                _viewModel.Delete((GoodsSet)mi.CommandParameter);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.LoadItemsCommand.Execute(null);
        }
    }
}

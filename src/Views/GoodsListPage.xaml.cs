/*
 * Shows goods from a view model, loads them on first appearance, and reports a picked good
 * together with the current filter text through OnSelect.
 */
using ElvoNex.Services.Db;
using ElvoNex.ViewModels;

namespace ElvoNex.Views;

public partial class GoodsListPage
{
    private readonly GoodsListViewModel _viewModel;

    public event Action<GoodDb, string> OnSelect;

    public GoodsListPage(bool searchByName)
    {
        InitializeComponent();
        BindingContext = _viewModel = new GoodsListViewModel(searchByName);

        // Numeric keyboard when searchByName is false, matching code search.
        ExSearchBar.Keyboard = searchByName ? Keyboard.Text : Keyboard.Numeric;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Loads only while the list is empty, so returning to the page keeps existing items;
        // Task.Run keeps OnAppearing from waiting for the load.
        if (_viewModel.Items.Count == 0)
            Task.Run(() => { _viewModel.LoadItemsCommand.Execute(null); });

        ExSearchBar.Focus();
    }

    private void ItemsListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Этот обработчик сработает при выборе товара из списка
        if (e.SelectedItem is not GoodDb item)
            return;

        // If no handler is attached, the selection is ignored.
        OnSelect?.Invoke(item, _viewModel.Filter);
    }
}

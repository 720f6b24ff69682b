/*
 * Turns flyout menu selections into detail pages: the constructor hooks the master list's
 * selection event, and the handler builds a page for the item's Id, shows it inside a
 * NavigationPage as Detail, closes the flyout and clears the selection.
 */
using ElvoNex.Models;
using Microsoft.Maui.Controls.Xaml;

namespace ElvoNex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainPage : FlyoutPage
{
    public MainPage()
    {
        InitializeComponent();

        MasterPage.ListView.ItemSelected += ListView_ItemSelected;
    }

    private void ListView_ItemSelected(object? sender, SelectedItemChangedEventArgs e)
    {
        // Clearing the selection at the end raises this event again with a null item, which this
        // check ignores.
        if(e.SelectedItem is not MainPageMenuItem selectedItem)
        {
            return;
        }

        Page page = null;
        switch (selectedItem.Id)
        {
            case "About":
                page = new AboutPage();
                break;

            case "CreateSet":
                page = new ItemDetailPage();
                break;

            case "Sets":
                page = new ItemsPage();
                break;

            case "Duties":
                page = new DutiesPage();
                break;

            case "Settings":
                page = new SettingsPage();
                break;

            case "Download":
                page = new DownloadPage();
                break;

            default:
                // Any other Id instantiates TargetType, which needs a parameterless Page
                // constructor.
                page = (Page)Activator.CreateInstance(selectedItem.TargetType);
                break;
        }

        page.Title = selectedItem.Title;

        // Set the Detail to the new page inside a NavigationPage
        Detail = new NavigationPage(page);

        IsPresented = false;

        MasterPage.ListView.SelectedItem = null;
    }
}

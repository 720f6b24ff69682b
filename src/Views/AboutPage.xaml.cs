/*
 * Binds the page to the app version provider resolved from the service container.
 */
using ElvoNex.Services;

namespace ElvoNex.Views;

public partial class AboutPage : ContentPage
{
    public AboutPage()
    {
        InitializeComponent();
        BindingContext = IPlatformApplication.Current.Services.GetService<IAppVersionProvider>();
    }
}

/*
 * Settings screen whose data bindings read from the application-wide settings object.
 */
namespace ElvoNex.Views
{
    using ElvoNex.Models;

    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            // XAML bindings without their own source resolve against this instance.
            BindingContext = ApplicationSettings.Instance;
        }
    }
}

using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Views;

namespace ElvoNex;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        // Lists that fail to load ask for an alert, which the main page shows.
        WeakReferenceMessenger.Default.Register<App, AlertMessage>(this, (r, m) =>
            MainThread.BeginInvokeOnMainThread(() => r.Windows[0].Page?.DisplayAlert(m.Title, m.Message, m.Cancel)));
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new MainPage());
    }
}

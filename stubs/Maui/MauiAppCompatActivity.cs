// Stand-in for MAUI's Android activity (no Android workload exists here): OnCreate opens the app's
// window in the host stand-in, and the life-cycle calls reach the window as on Android.
using Android.OS;
using StandIn;

namespace Microsoft.Maui;

public class MauiAppCompatActivity : Android.App.Activity
{
    private IWindow? _window;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        _window = Host.OpenWindow(IPlatformApplication.Current!);
    }

    protected override void OnResume()
    {
        base.OnResume();
        _window?.Activated();
    }

    protected override void OnPause()
    {
        base.OnPause();
        _window?.Deactivated();
    }
}

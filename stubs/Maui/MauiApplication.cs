// Stand-in for MAUI's Android application class (no Android workload exists here): on the system's
// OnCreate it builds the app through CreateMauiApp and serves it as IPlatformApplication.Current.
using Android.Runtime;

namespace Microsoft.Maui;

public abstract class MauiApplication(IntPtr handle, JniHandleOwnership ownership)
    : Android.App.Application(handle, ownership), IPlatformApplication
{
    protected abstract MauiApp CreateMauiApp();

    public IServiceProvider Services { get; private set; } = null!;

    public IApplication Application { get; private set; } = null!;

    public override void OnCreate()
    {
        IPlatformApplication.Current = this;
        Services = CreateMauiApp().Services;
        Application = Services.GetRequiredService<IApplication>();
        base.OnCreate();
    }
}

/*
 * Builds the MAUI app by registering App, the ZXing barcode reader, the handlers for the two
 * custom controls and a singleton app version provider. It then initializes MainDataStore before
 * calling Build.
 */
using ElvoNex.Components;
using ElvoNex.Platforms.Android.Handlers;
using ElvoNex.Services;
using ZXing.Net.Maui.Controls;

namespace ElvoNex;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseBarcodeReader()
            .AddPlatformHandlers();
        builder.Services.AddSingleton<IAppVersionProvider, AppVersionProvider>();
        
        // This runs once per CreateMauiApp call, after services are registered and before the app
        // is built.
        MainDataStore.Instance.Initialize();

        return builder.Build();
    }
    
    /// <summary>
    /// Maps each custom control to its platform handler and returns the same builder so the call
    /// can be chained.
    /// </summary>
    private static MauiAppBuilder AddPlatformHandlers(this MauiAppBuilder builder)
    {
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<ExtendedSearchBar, ExtendedSearchBarHandler>();
            handlers.AddHandler<SelectableEntry, SelectableEntryHandler>();
        });

        return builder;
    }
}

// Stand-in for the Android host's platform services (no Android workload exists here): the main
// thread, the app data folder, a plain handler on the window and on each page that appears, and
// alerts, which are kept for the caller to read and answered with the button it chooses.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;

namespace StandIn;

public record Alert(string Title, string Message, string? Accept, string Cancel);

public static class Host
{
    private static MainLoop _loop = null!;

    /// <summary>Every alert the app has shown, oldest first.</summary>
    public static ConcurrentQueue<Alert> Alerts { get; } = new();

    /// <summary>What the main loop threw, as Android would report a crash.</summary>
    public static ConcurrentBag<Exception> Errors { get; } = new();

    /// <summary>The button a user presses on each alert; until set, the cancel button.</summary>
    public static string? AnswerWith { get; set; }

    public static event Action<Alert>? AlertShown;

    /// <summary>Starts the main thread and points the app data at dataDirectory.</summary>
    public static void Start(string dataDirectory)
    {
        Directory.CreateDirectory(dataDirectory);
        _loop = new MainLoop();
        DispatcherProvider.SetCurrent(_loop);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedSizes());
        typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new AppData(dataDirectory)]);
    }

    public static void Run(Action action) => Run(() => { action(); return 0; });

    /// <summary>Runs func on the main thread and waits for its result.</summary>
    public static T Run<T>(Func<T> func)
    {
        if (!_loop.IsDispatchRequired)
            return func();
        var result = new TaskCompletionSource<T>();
        _loop.Dispatch(() =>
        {
            try { result.SetResult(func()); }
            catch (Exception e) { result.SetException(e); }
        });
        return result.Task.GetAwaiter().GetResult();
    }

    /// <summary>Waits until condition, checked on the main thread, holds.</summary>
    public static void WaitFor(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!Run(condition))
        {
            if (DateTime.Now > end)
                throw new TimeoutException("The app did not get there in time");
            Thread.Sleep(20);
        }
    }

    /// <summary>Waits until the main thread has had nothing to do for a while.</summary>
    public static void Settle(int quietMilliseconds = 300)
    {
        var quietSince = DateTime.Now;
        while (DateTime.Now - quietSince < TimeSpan.FromMilliseconds(quietMilliseconds))
        {
            Thread.Sleep(20);
            if (!_loop.IsIdle)
                quietSince = DateTime.Now;
        }
    }

    /// <summary>A user's tap on view, delivered to its tap recognizers.</summary>
    public static void Tap(View view)
    {
        var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!;
        Run(() =>
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                sendTapped.Invoke(tap, [view, null]);
        });
    }

    /// <summary>Opens the app's window, as the activity does on Android.</summary>
    internal static IWindow OpenWindow(IPlatformApplication platformApplication)
    {
        IMauiContext context = new HostContext(new HostServices(platformApplication.Services));
        var application = (Application)platformApplication.Application;
        application.PageAppearing += (_, page) => Attach(page, context);
        var window = ((IApplication)application).CreateWindow(new ActivationState(context));
        Attach(window, context);
        // The root page appeared, and got its handler, before the window had one: attaching it
        // again lets the window take its alerts.
        var root = ((Window)window).Page!;
        root.Handler = null;
        Attach(root, context);
        window.Created();
        return window;
    }

    private static void Attach(IElement element, IMauiContext context)
    {
        // A navigation page without a handler runs its stack itself, as a platform's would.
        if (element.Handler != null || element is NavigationPage)
            return;
        IElementHandler handler = element is IWindow ? new PlainWindowHandler() : new PlainViewHandler();
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    private static Task<bool> ShowAlert(Page page, AlertArguments arguments)
    {
        var alert = new Alert(arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel);
        Alerts.Enqueue(alert);
        AlertShown?.Invoke(alert);
        return Task.FromResult(AnswerWith != null && AnswerWith == arguments.Accept);
    }

    private sealed class HostContext(IServiceProvider services) : IMauiContext
    {
        public IServiceProvider Services => services;

        public IMauiHandlersFactory Handlers => services.GetRequiredService<IMauiHandlersFactory>();
    }

    private sealed class HostServices(IServiceProvider app) : IKeyedServiceProvider
    {
        private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

        public object? GetService(Type serviceType) => app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) && AlertKey.Equals(serviceKey)
                ? (Func<Page, AlertArguments, Task<bool>>)ShowAlert
                : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType}");
    }

    private sealed class PlainViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView>())
    {
        protected override object CreatePlatformView() => new();
    }

    private sealed class PlainWindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow>())
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>Font sizes by name, in Android's scaled pixels.</summary>
    private sealed class NamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Header => 14,
            NamedSize.Caption => 12,
            NamedSize.Medium or NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            _ => 14
        };
    }

    private sealed class AppData(string directory) : IFileSystem
    {
        public string CacheDirectory => Path.Combine(directory, "cache");

        public string AppDataDirectory => directory;

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}

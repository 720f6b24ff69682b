using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Android.Runtime;
using Android.Views;
using ElvoNex;
using ElvoNex.Models;
using ElvoNex.Services.Db;
using ElvoNex.Services.Exchange;
using ElvoNex.Views;
using FluentStorage;
using FluentStorage.Blobs;
using SQLite;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElvoNex.Tests;

/// <summary>
/// Every class marked [Collection("App")] gets the same AppFixture, built before the first of them
/// runs and disposed after the last.
/// </summary>
[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>;

/// <summary>
/// The app started once in the host stand-in, as start/ does, with s3rver on 127.0.0.1.
/// </summary>
public sealed class AppFixture : IDisposable
{
    /// <summary>
    /// s3rver creates this bucket at start through --configure-bucket; Storage, UseS3 and Session
    /// all name it.
    /// </summary>
    public const string Bucket = "terminal";
    public static readonly string Root = FindRoot();
    /// <summary>
    /// A new temporary folder for each run holds both the app's data folder and s3rver's files
    /// under "s3".
    /// </summary>
    public readonly string DataDirectory = Directory.CreateTempSubdirectory("elvonex").FullName;
    public readonly string S3Url;
    public readonly MainActivity Activity;
    public readonly MainPage MainPage;
    private readonly Process _s3rver;

    public AppFixture()
    {
        // Binding to port 0 makes the system pick a free port; the listener is stopped at once so
        // that s3rver can bind the same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        S3Url = $"http://127.0.0.1:{port}";
        _s3rver = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs/s3rver/node_modules/.bin/s3rver"),
            ["-d", Path.Combine(DataDirectory, "s3"), "-a", "127.0.0.1", "-p", port.ToString(), "--configure-bucket", Bucket, "--silent"])
            { RedirectStandardOutput = true })!;
        // Blocks until the server prints its first line or closes its output, before anything
        // talks to it.
        _s3rver.StandardOutput.ReadLine();

        // Must come before any Host.Run: it creates the main loop that Run dispatches to and
        // points FileSystem at DataDirectory.
        Host.Start(DataDirectory);
        Activity = Host.Run(() =>
        {
            // The application's OnCreate has to run first: it sets IPlatformApplication.Current,
            // which the activity's OnCreate reads to open the window.
            new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
            var activity = new MainActivity();
            activity.PerformCreate(null);
            activity.PerformResume();
            return activity;
        });
        // Assumes the window's root page is MainPage; the cast throws otherwise.
        MainPage = Host.Run(() => (MainPage)Application.Current!.Windows[0].Page!);
        // Lets the work that startup queued on the loop finish before any test starts.
        Host.Settle();
    }

    public void Dispose()
    {
        // The server is stopped before the assertion, so a failing check still leaves no server
        // process behind.
        _s3rver.Kill();
        _s3rver.WaitForExit();
        // Exceptions the main loop caught at any time during the collection fail the run here,
        // once, at the end.
        Assert.Empty(Host.Errors);
    }

    private static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        // Walks up from the test binaries to the first folder that holds "stubs", where s3rver's
        // script lives.
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
            dir = Path.GetDirectoryName(dir)!;
        return dir;
    }

    /// <summary>Forgets the alerts shown so far; alerts are cancelled until a test answers.</summary>
    public void Fresh()
    {
        // After this, Alerted and Single checks see only the current test's alerts, and each alert
        // is answered with its cancel button until a test sets AnswerWith.
        Host.Alerts.Clear();
        Host.AnswerWith = null;
    }

    /// <summary>Runs the start program on dataDirectory with input, and returns what it printed.</summary>
    public static string RunStart(string dataDirectory, string input)
    {
        var start = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Start.dll"), dataDirectory])
            { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        start.StandardInput.Write(input);
        // Closing the input gives the program end of input after the given text.
        start.StandardInput.Close();
        // All output is read before WaitForExit, so a full output pipe cannot keep the program
        // from exiting.
        var output = start.StandardOutput.ReadToEnd();
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
        return output;
    }

    /// <summary>
    /// Opens a new connection to the app's database file with dates as ticks; the caller disposes
    /// it.
    /// </summary>
    public SQLiteConnection Db() => new(Path.Combine(DataDirectory, "PrisanixTerminal.db"), storeDateTimeAsTicks: true);

    /// <summary>
    /// An empty session token gives basic credentials, and the non-empty service URL gives
    /// path-style requests to the tests' server.
    /// </summary>
    public AwsS3BlobStorage Storage() => StorageFactory.Blobs.AwsS3("S3RVER", "S3RVER", "", Bucket, "us-east-1", S3Url);

    /// <summary>Points the settings at the tests' S3 server.</summary>
    public void UseS3()
    {
        (Settings.S3Url, Settings.S3AccessKey, Settings.S3SecretKey, Settings.S3Token) = (S3Url, "S3RVER", "S3RVER", "");
        (Settings.S3BacketName, Settings.S3Region) = (Bucket, "us-east-1");
    }

    /// <summary>Stores an exchange blob of type under a new GUID key and returns the key.</summary>
    public string Put(string type, object data)
    {
        // The key and the blob's Id are the same GUID.
        var id = Guid.NewGuid().ToString();
        using var storage = Storage();
        // Data is serialized twice: the object becomes a JSON string that is stored in the Data
        // field of the ExchangeData JSON.
        storage.WriteTextAsync(id, Newtonsoft.Json.JsonConvert.SerializeObject(new ExchangeData
            { Id = id, Type = type, Version = "1", Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), System.Text.Encoding.UTF8).Wait();
        return id;
    }

    /// <summary>Reads the data of the exchange blob under id, which must be of type.</summary>
    public T Get<T>(string id, string type, T shape)
    {
        using var storage = Storage();
        // The key must exist; ReadTextAsync gives null for a missing key.
        var exchange = Newtonsoft.Json.JsonConvert.DeserializeObject<ExchangeData>(storage.ReadTextAsync(id, System.Text.Encoding.UTF8).Result!)!;
        Assert.Equal(type, exchange.Type);
        // Only the type of shape is used, as an anonymous-type template for reading Data.
        return Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(exchange.Data, shape)!;
    }

    /// <summary>The session JSON that a QR code carries.</summary>
    public string Session(string id) => Newtonsoft.Json.JsonConvert.SerializeObject(new
    {
        Id = id, S3Url, S3AccessKey = "S3RVER", S3SecretKey = "S3RVER", S3Token = "token", S3Region = "us-east-1", S3BacketName = Bucket
    });

    /// <summary>Replaces the catalogue: milk (barcode 4600000000015), kefir (4600000000022) and
    /// weighed cheese 20777 (barcode 2012345).</summary>
    public void SeedCatalogue()
    {
        using var db = Db();
        // Both tables are emptied first, so each test starts from the same three goods whatever
        // earlier tests added.
        db.DeleteAll<GoodDb>();
        db.DeleteAll<BarCodeDb>();
        db.InsertAll(new[]
        {
            new GoodDb { Code = 101, Name = "Молоко 1л свежее", SearchName = "молоко 1л свежее", Price = 80, Rest = 5 },
            new GoodDb { Code = 102, Name = "Кефир 1л", SearchName = "кефир 1л", Price = 90, Rest = 3 },
            new GoodDb { Code = 20777, Name = "Сыр весовой", SearchName = "сыр весовой", Price = 700, Rest = 10 }
        });
        // Each barcode row points at its good through GoodCode.
        db.InsertAll(new[]
        {
            new BarCodeDb { Code = 1, Name = "4600000000015", GoodCode = 101 },
            new BarCodeDb { Code = 2, Name = "4600000000022", GoodCode = 102 },
            new BarCodeDb { Code = 3, Name = "2012345", GoodCode = 20777 }
        });
    }

    /// <summary>Chooses a flyout menu entry, as a user's tap does, and returns the page it opens.</summary>
    public Page Open(string id)
    {
        Host.Run(() =>
        {
            var list = MainPage.Flyout.FindByName<ListView>("MenuItemsListView");
            // Selecting the entry stands in for a tap on it; Single throws when no entry, or more
            // than one, has this id.
            list.SelectedItem = ((IEnumerable<MainPageMenuItem>)list.ItemsSource).Single(m => m.Id == id);
        });
        Host.Settle();
        return OnScreen();
    }

    public Page OnScreen() => Host.Run(() =>
    {
        var navigation = MainPage.Detail.Navigation;
        // A modal page covers the navigation stack, so it counts as on screen ahead of the stack's
        // top page.
        return navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last();
    });

    /// <summary>Types a code on the terminal's keyboard scanner.</summary>
    public void Type(string code)
    {
        Host.Run(() =>
        {
            // Each character is sent as a key press with Keycode.Unknown, and Enter closes the
            // code, as from a keyboard scanner.
            foreach (var key in code)
                Activity.OnKeyDown(Keycode.Unknown, new KeyEvent(Keycode.Unknown, key));
            Activity.OnKeyDown(Keycode.Enter, new KeyEvent(Keycode.Enter, '\n'));
        });
        Host.Settle();
    }

    public static ApplicationSettings Settings => ApplicationSettings.Instance;

    /// <summary>
    /// With no match this gives the first descendant of type T; First throws when none is found.
    /// </summary>
    public static T Find<T>(Element root, Func<T, bool>? match = null) where T : Element =>
        Host.Run(() => root.GetVisualTreeDescendants().OfType<T>().First(v => match?.Invoke(v) ?? true));

    /// <summary>Taps the action whose label reads text.</summary>
    public void Tap(Page page, string text)
    {
        var label = Find<Label>(page, l => l.Text == text);
        // The label's parent is tapped, and Host.Tap fires every tap recognizer on that view.
        Host.Tap(Host.Run(() => (View)label.Parent));
        Host.Settle();
    }

    public void Click(Page page, string text)
    {
        var button = Find<Button>(page, b => b.Text == text);
        Host.Run(button.SendClicked);
        Host.Settle();
    }

    public void Toolbar(Page page, string text)
    {
        // Activate raises the item's Clicked event and command, as a user's press does.
        Host.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == text)).Activate());
        Host.Settle();
    }

    /// <summary>Chooses a row's context action, on the cell its list makes for item.</summary>
    public void ContextAction(ListView list, object item, string text)
    {
        Host.Run(() =>
        {
            // A new cell is made from the template, not the one on screen; its BindingContext is
            // set to item so that the action's bindings reach that row.
            var cell = (Cell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            ((IMenuItemController)cell.ContextActions.Single(a => a.Text == text)).Activate();
        });
        Host.Settle();
    }

    public void Select(ListView list, object item)
    {
        Host.Run(() => list.SelectedItem = item);
        Host.Settle();
    }

    /// <summary>Shows the camera of the scan page on screen a code.</summary>
    public void Camera(string text, ZXing.BarcodeFormat format)
    {
        // Renders text as pixels: 400 by 150 for EAN-13, 400 by 400 for other formats.
        var data = new ZXing.BarcodeWriterPixelData
        {
            Format = format, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = format == ZXing.BarcodeFormat.EAN_13 ? 150 : 400 }
        }.Write(text);
        // Uses the camera view of whichever page is on top now.
        var camera = Find<ZXing.Net.Maui.Controls.CameraBarcodeReaderView>(OnScreen());
        Host.Run(() => camera.ReceiveFrame(data.Pixels, data.Width, data.Height));
        Host.Settle();
    }

    /// <summary>
    /// Waits up to 10 seconds for an alert with exactly this message since the last Fresh.
    /// </summary>
    public void Alerted(string message) => Host.WaitFor(() => Host.Alerts.Any(a => a.Message == message));
}

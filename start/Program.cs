// Does what Android does to start the app and no more: creates the application and the main
// activity in the host stand-in, types each line of standard input on the terminal's keyboard
// scanner (its keys, then Enter), prints the page on screen and each alert, and pauses at the end.
using Android.Runtime;
using Android.Views;
using ElvoNex;
using ElvoNex.Views;
using StandIn;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: Start DATA_FOLDER");
    return 2;
}

Host.Start(Path.GetFullPath(args[0]));
Host.AlertShown += alert => Console.WriteLine($"Alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");

var activity = Host.Run(() =>
{
    new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
    var mainActivity = new MainActivity();
    mainActivity.PerformCreate(null);
    mainActivity.PerformResume();
    return mainActivity;
});
Host.Settle();

var mainPage = Host.Run(() => (MainPage)Application.Current!.Windows[0].Page!);
Console.WriteLine("Menu: " + string.Join(", ", Host.Run(() =>
    ((IEnumerable<MainPageMenuItem>)mainPage.Flyout.FindByName<ListView>("MenuItemsListView").ItemsSource).Select(m => m.Title).ToList())));

string? shown = null;
void PrintPage()
{
    var title = Host.Run(() =>
    {
        var navigation = mainPage.Detail.Navigation;
        return (navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last()).Title;
    });
    if (title != shown)
        Console.WriteLine($"Page: {shown = title}");
}

PrintPage();
while (Console.ReadLine() is { } line)
{
    Host.Run(() =>
    {
        foreach (var key in line)
            activity.OnKeyDown(Keycode.Unknown, new KeyEvent(Keycode.Unknown, key));
        activity.OnKeyDown(Keycode.Enter, new KeyEvent(Keycode.Enter, '\n'));
    });
    Host.Settle();
    PrintPage();
}

Host.Run(activity.PerformPause);
return 0;

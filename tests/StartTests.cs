/*
 * Checks start-up and app-wide messaging. A separate start prints its menu and first page and
 * reads typed lines, and each menu id opens its page. Messages sent through the default messenger
 * reach barcode listeners and the alert display.
 */
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Services;
using ElvoNex.Views;
using StandIn;
using Xunit;

namespace ElvoNex.Tests;

[Collection("App")]
public class StartTests(AppFixture app)
{
    [Fact]
    public void StartPrintsTheSetsPageAndTheMenuAndTakesTypedLines()
    {
        // A new temporary directory gives a start with nothing stored beforehand, and the expected
        // menu has no duties entry.
        var output = AppFixture.RunStart(Directory.CreateTempSubdirectory("start").FullName, "4600000000015\n");

        Assert.Contains("Menu: Наборы товаров, Загрузка справочников, Настройки, О программе", output);
        Assert.Contains("Page: Наборы товаров", output);
    }

    [Fact]
    public void EachMenuEntryOpensItsPage()
    {
        foreach (var (id, type) in new[] { ("Download", typeof(DownloadPage)), ("Settings", typeof(SettingsPage)), ("About", typeof(AboutPage)), ("Sets", typeof(ItemsPage)) })
            Assert.IsType(type, app.Open(id));
    }

    [Fact]
    public void AboutShowsTheVersionFromTheManifest()
    {
        var about = app.Open("About");
        Assert.Equal("Версия 1.0.1", Host.Run(() => about.FindByName<Label>("VersionLabel").Text));
    }

    [Fact]
    public void ALineTypedOnTheKeyboardScannerReachesThePageAsOneCode()
    {
        var received = new List<string>();
        var recipient = new object();
        // A throwaway recipient collects every barcode message and is unregistered before the
        // assert, so later tests are unaffected.
        WeakReferenceMessenger.Default.Register<BarCodeReadMessage>(recipient, (_, m) => received.Add(m.Value));
        app.Type("4600000000015");
        WeakReferenceMessenger.Default.UnregisterAll(recipient);
        // The whole typed line arrives as one code, not one message per character.
        Assert.Equal(["4600000000015"], received);
    }

    [Fact]
    public void AnAlertMessageIsShownAsAnAlert()
    {
        WeakReferenceMessenger.Default.Send(new AlertMessage { Title = "Error", Message = "Unable to load items.", Cancel = "OK" });
        Host.WaitFor(() => Host.Alerts.Any(a => a.Message == "Unable to load items."));
    }
}

/*
 * Tests the duties screen through AppFixture. A duty set is put to S3 as an exchange blob and
 * downloaded by showing its key to the page's camera as a QR code. Its marks are then checked by
 * camera, keyboard scanner and the Honeywell trigger, and the set is uploaded to a new key that
 * the test reads back from S3. The second test covers a repeat download resetting checks, a
 * missing key, deleting one set and clearing all. Before each test the constructor clears alerts,
 * reseeds the catalogue, points settings at S3 and turns on ShowDuties.
 */
using ElvoNex.Models;
using ElvoNex.Services;
using ElvoNex.Services.Db;
using ElvoNex.ViewModels;
using ElvoNex.Views;
using Honeywell.Aidc;
using StandIn;
using Xunit;
using static ZXing.BarcodeFormat;

namespace ElvoNex.Tests;

[Collection("App")]
public class DutiesTests
{
    private readonly AppFixture _app;

    public DutiesTests(AppFixture app)
    {
        _app = app;
        app.Fresh();
        app.SeedCatalogue();
        app.UseS3();
        AppFixture.Settings.ShowDuties = true;
    }

    /// <summary>
    /// Good 101 is milk in the seeded catalogue and has two marks. Good 555 is in no catalogue and
    /// has one mark, so it shows as "&lt;Не найден&gt;" with quantity 1.
    /// </summary>
    private string PutDutySet(string id) => _app.Put("DutySet", new
    {
        Id = id, Name = "Накладная " + id,
        Goods = new[] { new { Id = 101, Marks = new[] { "MARK-A", "MARK-B" } }, new { Id = 555, Marks = new[] { "MARK-C" } } }
    });

    /// <summary>Downloads the blob under key from the duties page and returns the page.</summary>
    private (Page, DutiesViewModel) Download(string key)
    {
        var page = _app.Open("Duties");
        _app.Toolbar(page, "Загрузить");
        _app.Camera(key, QR_CODE);
        return (page, (DutiesViewModel)page.BindingContext);
    }

    [Fact]
    public void ADutySetIsDownloadedCheckedByCameraKeysAndTriggerAndUploaded()
    {
        var (list, model) = Download(PutDutySet("d1"));
        // The download ends after Settle returns, so the test waits for the set to appear.
        Host.WaitFor(() => model.Items.Any(s => s.Id == "d1"));
        _app.Select(AppFixture.Find<ListView>(list), model.Items.Single(s => s.Id == "d1"));
        var page = Assert.IsType<DutySetDetailPage>(_app.OnScreen());
        var set = ((DutySetDetailViewModel)page.BindingContext).DutySet;
        // Each good's quantity equals its number of marks: 2 for milk and 1 for the unknown good,
        // none checked yet.
        Assert.Equal([("Молоко 1л свежее", 2, 0), ("<Не найден>", 1, 0)], set.Goods.Select(g => (g.Name, g.Quantity, g.CheckedQuantity)));

        _app.Tap(page, "Сканировать");
        _app.Camera("MARK-A", DATA_MATRIX);
        Thread.Sleep(500);
        // The same mark scanned a second time gives no second "marked" alert: the Single check
        // below finds exactly one.
        _app.Camera("MARK-A", DATA_MATRIX);
        Assert.Single(Host.Alerts, a => a.Message == "Марка для товара 'Молоко 1л свежее' отмечена");
        Assert.Equal("Молоко 1л свежее", AppFixture.Find<ScannerOverlay>(_app.OnScreen()).BottomText);
        Host.Run(() => page.Navigation.PopAsync());
        Host.Settle();
        // One of milk's two marks is checked, so the good is not yet Checked.
        Assert.Equal((1, false), (set.Goods[0].CheckedQuantity, set.Goods[0].Checked));

        _app.Type("MARK-B");
        Assert.True(set.Goods[0].Checked);
        Assert.False(set.AllChecked);
        // Trigger returns true only while the reader is open, so this also checks that the app
        // opened the Honeywell reader.
        Assert.True(BarcodeReader.Default.Trigger("MARK-C"));
        // MARK-C is the last mark, on good 555. The check is awaited with WaitFor rather than
        // Settle.
        Host.WaitFor(() => set.AllChecked);
        using (var db = _app.Db())
        {
            // The checks are also saved to the database, for each mark row and for the set.
            Assert.All(db.Table<DutySetMarkRowDb>().Where(m => m.DutySetId == "d1"), m => Assert.True(m.Checked));
            Assert.True(db.Find<DutySetDb>("d1").AllChecked);
        }
        // A mark that is in no good of the set gives the "not found" alert.
        _app.Type("MARK-X");
        _app.Alerted("Марка не найдена");

        var key = Guid.NewGuid().ToString();
        _app.Tap(page, "Выгрузить");
        _app.Camera(key, QR_CODE);
        // Template only: it tells Get the anonymous type to read the uploaded Data into.
        var shape = new { Id = "", Goods = new[] { new { Id = 0, Marks = new[] { new { Mark = "", Checked = false } } } } };
        Host.Settle();
        // All three marks come back checked, in the set's order.
        Assert.Equal(["MARK-A", "MARK-B", "MARK-C"], _app.Get(key, "DutySet", shape).Goods.SelectMany(g => g.Marks).Where(m => m.Checked).Select(m => m.Mark));
    }

    [Fact]
    public async Task ADutySetDownloadedAgainStartsUncheckedAMissingOneIsReportedAndSetsAreDeleted()
    {
        var key = PutDutySet("d2");
        // The set is downloaded and MARK-C is checked through the data store and view model,
        // without the screens.
        await MainDataStore.Instance.DownloadDuty(key);
        var set = (await MainDataStore.Instance.GetDutySetsAsync()).Single(s => s.Id == "d2");
        await new DutySetDetailViewModel(set).FindAndCheckMark("MARK-C");

        var (list, model) = Download(key);
        Host.WaitFor(() => model.Items.Any(s => s.Id == "d2") && model.IsNotBusy);
        // Downloading the same key again through the page resets every good to 0 checked.
        Assert.All(model.Items.Single(s => s.Id == "d2").Goods, g => Assert.Equal(0, g.CheckedQuantity));

        (list, model) = Download(Guid.NewGuid().ToString());
        _app.Alerted("Накладная не найдена");
        Host.WaitFor(() => model.Items.Any(s => s.Id == "d2") && model.IsNotBusy);

        // The delete confirmation now returns true.
        Host.AnswerWith = "Да";
        _app.ContextAction(AppFixture.Find<ListView>(list), model.Items.Single(s => s.Id == "d2"), "Удалить");
        Assert.DoesNotContain(model.Items, s => s.Id == "d2");
        await MainDataStore.Instance.DownloadDuty(PutDutySet("d3"));
        Host.Run(() => model.LoadDutiesCommand.Execute(null));
        Host.WaitFor(() => model.Items.Any() && model.IsNotBusy);
        _app.Toolbar(list, "Очистить накладные");
        Assert.Empty(model.Items);
        using var db = _app.Db();
        // Clearing leaves no mark rows for any set, including sets from other tests in the
        // collection.
        Assert.Equal(0, db.Table<DutySetMarkRowDb>().Count());
    }
}

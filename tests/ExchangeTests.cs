/*
 * Tests catalogue download and set upload end to end through the app fixture. Each test opens a
 * page and presses a button, then feeds a QR payload to the camera and reads the result back from
 * the view model, the alerts and the local database. Payloads are stored with Put and read back
 * with Get. As the first test checks, a code built by Session also carries connection settings.
 * AppFixture.Settings is static and shared, so a test that points S3Url at an unreachable address
 * relies on Fresh in the constructor or on UseS3 to restore it.
 */
using ElvoNex.Services;
using ElvoNex.Services.Db;
using ElvoNex.ViewModels;
using ElvoNex.Views;
using StandIn;
using Xunit;
using static ZXing.BarcodeFormat;

namespace ElvoNex.Tests;

[Collection("App")]
public class ExchangeTests
{
    private readonly AppFixture _app;

    public ExchangeTests(AppFixture app)
    {
        _app = app;
        app.Fresh();
    }

    /// <summary>
    /// Builds a catalogue payload with goods numbered from code to code + goods − 1, each named
    /// after name and its number. It adds one barcode, "2" followed by code, tied to the first
    /// good, so Catalogue(700, "Соль") gives good 700 "Соль 700" with barcode "2700".
    /// </summary>
    private static object Catalogue(int code, string name, int goods = 1) => new
    {
        Goods = Enumerable.Range(code, goods).Select(c => new { Id = c, Name = $"{name} {c}", Unit = "шт", Price = 10m, Rest = 2m }),
        Barcodes = new[] { new { Id = 1, Name = $"2{code}", GoodId = code } }
    };

    /// <summary>
    /// Runs a whole download for one scanned text and returns the page's model once IsNotBusy
    /// holds, so callers can assert on the finished progress.
    /// </summary>
    private DownloadViewModel Download(string qr)
    {
        var page = _app.Open("Download");
        _app.Click(page, "Загрузить товары");
        _app.Camera(qr, QR_CODE);
        var model = (DownloadViewModel)page.BindingContext;
        Host.WaitFor(() => model.IsNotBusy);
        return model;
    }

    /// <summary>
    /// Reads the stored goods codes in ascending order, so asserts can compare them with a range.
    /// </summary>
    private int[] Catalogue()
    {
        using var db = _app.Db();
        return db.Table<GoodDb>().Select(g => g.Code).OrderBy(c => c).ToArray();
    }

    [Fact]
    public void ACatalogueIsDownloadedByASessionQrCodeAndThenByABareGuid()
    {
        // The address is made unreachable first, so the download can only succeed if the session
        // code brings its own connection settings; the last assert checks that they were saved.
        AppFixture.Settings.S3Url = "http://127.0.0.1:1";
        var model = Download(_app.Session(_app.Put("Goods", Catalogue(500, "Хлеб", 120))));
        // 120 goods starting at 500 give codes 500 to 619.
        Assert.Equal(Enumerable.Range(500, 120), Catalogue());
        Assert.Equal(("Загрузка завершена", 1.0), (model.Progress.ActionName, model.Progress.Progress));
        Assert.Equal((_app.S3Url, AppFixture.Bucket, "token"), (AppFixture.Settings.S3Url, AppFixture.Settings.S3BacketName, AppFixture.Settings.S3Token));

        // A bare id now works with the settings the session left, and the new catalogue replaces
        // the old one entirely, leaving only 700.
        Download(_app.Put("Goods", Catalogue(700, "Соль")));
        Assert.Equal([700], Catalogue());
        Assert.Equal("Соль 700", MainDataStore.Instance.GetAllGoodsByBarcode("2700").Single().Name);
    }

    [Fact]
    public void AWrongTypeAMissingKeyOrAnUnreadableSessionLeavesTheCatalogueAndShowsTheDownloadAlert()
    {
        _app.SeedCatalogue();
        _app.UseS3();
        // Each case pairs a scanned text with the progress text it must end with: first a payload
        // stored under the wrong key, then an id with nothing stored.
        foreach (var (id, error) in new[] { (_app.Put("Set", Catalogue(900, "Чай")), "Неверный тип данных"), (Guid.NewGuid().ToString(), "Данные не найдены") })
        {
            // Alerts are cleared each round so the alert check sees only this download's alert.
            Host.Alerts.Clear();
            Assert.Equal(error, Download(id).Progress.ActionName);
            _app.Alerted("Ошибка при загрузке товаров");
            // The seeded catalogue must survive each failed download unchanged.
            Assert.Equal([101, 102, 20777], Catalogue());
        }

        // Text that is neither a GUID nor a session is reported as a failed download.
        Host.Alerts.Clear();
        Download("не сессия");
        _app.Alerted("Ошибка при загрузке товаров");
    }

    [Fact]
    public void ASetIsUploadedByAQrCodeAndMarkedSentOrTheUploadErrorIsShown()
    {
        _app.SeedCatalogue();
        _app.UseS3();
        _app.Toolbar(_app.Open("Sets"), "Добавить");
        var page = _app.OnScreen();
        // The set model is taken before scanning so its Id can be looked up in the database after
        // the upload.
        var set = ((ItemDetailViewModel)page.BindingContext).Item;
        _app.Type("4600000000015");
        _app.Click(_app.OnScreen(), "ОК");

        var id = Guid.NewGuid().ToString();
        _app.Tap(page, "Выгрузить");
        _app.Camera(id, QR_CODE);
        _app.Alerted("Выгрузка данных завершена");
        // The anonymous template only gives Get the shape to read the stored payload into.
        var uploaded = _app.Get(id, "Set", new { Goods = new[] { new { Id = 0, Quantity = 0m } } });
        // The typed barcode belongs to seeded good 101, and the quantity page adds 1 unless
        // changed.
        Assert.Equal([new { Id = 101, Quantity = 1m }], uploaded.Goods);
        using (var db = _app.Db())
            Assert.True(db.Find<GoodsSetDb>(set.Id).Sent);

        // With the address unreachable, the same upload must end in the send-error alert; UseS3
        // then restores the address for the last case.
        AppFixture.Settings.S3Url = "http://127.0.0.1:1";
        _app.Tap(page, "Выгрузить");
        _app.Camera(id, QR_CODE);
        Host.WaitFor(() => Host.Alerts.Any(a => a.Message.StartsWith("Ошибка при отправке набора данных")));
        _app.UseS3();

        Host.Alerts.Clear();
        _app.Tap(page, "Выгрузить");
        _app.Camera("не сессия", QR_CODE);
        Host.WaitFor(() => Host.Alerts.Any(a => a.Message.StartsWith("Ошибка при отправке набора данных")));
    }
}

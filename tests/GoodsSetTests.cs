/*
 * Drives the goods-set editor as a user would. A new set is opened from the sets list, and
 * barcodes arrive by camera, by typed lines or by the hardware trigger; each one passes through
 * the quantity page before it lands in the set. The constructor resets the app, seeds a small
 * catalogue and fixes the static weight settings, so every test starts with prefix "20" and with
 * the good code not read from barcodes. The helpers read the set from the editor's model and the
 * quantity model from the page on screen. They read the set's rows straight from the database, so
 * asserts can compare screen state with stored state.
 */
using ElvoNex.Models;
using ElvoNex.Services.Db;
using ElvoNex.ViewModels;
using ElvoNex.Views;
using Honeywell.Aidc;
using StandIn;
using Xunit;
using static ZXing.BarcodeFormat;

namespace ElvoNex.Tests;

[Collection("App")]
public class GoodsSetTests
{
    private readonly AppFixture _app;

    public GoodsSetTests(AppFixture app)
    {
        _app = app;
        app.Fresh();
        app.SeedCatalogue();
        AppFixture.Settings.WeightCodePrefix = "20";
        AppFixture.Settings.GoodCodeInBarCode = false;
    }

    /// <summary>
    /// Presses the add button on the sets list toolbar and checks that the editor is what opened.
    /// </summary>
    private ItemDetailPage NewSet()
    {
        _app.Toolbar(_app.Open("Sets"), "Добавить");
        return Assert.IsType<ItemDetailPage>(_app.OnScreen());
    }

    private static GoodsSet Set(ItemDetailPage page) => ((ItemDetailViewModel)page.BindingContext).Item;

    private GoodQuantityViewModel QuantityPage() =>
        (GoodQuantityViewModel)Assert.IsType<GoodQuantityPage>(_app.OnScreen()).BindingContext;

    /// <summary>
    /// Reads this set's rows directly from the database, so asserts see what was saved rather than
    /// the in-memory list.
    /// </summary>
    private static GoodsSetRowDb[] Rows(AppFixture app, GoodsSet set)
    {
        using var db = app.Db();
        return db.Table<GoodsSetRowDb>().Where(r => r.GoodsSetId == set.Id).ToArray();
    }

    [Fact]
    public void ANewSetTakesGoodsByCameraKeysAndTriggerThroughTheQuantityPage()
    {
        var page = NewSet();
        _app.Tap(page, "Сканировать");
        // The torch is switched on here and checked again on the next scan page.
        _app.Click(_app.OnScreen(), "Фонарик");
        _app.Camera("4600000000015", EAN_13);
        Assert.True(QuantityPage().AddMode);
        Assert.Equal(1m, QuantityPage().AddQuantity);
        _app.Click(_app.OnScreen(), "ОК");

        _app.Type("4600000000022");
        _app.Click(_app.OnScreen(), "ОК");
        // A third scan of good 101 reaches the set through the reader's trigger; Settle lets the
        // resulting navigation finish before the quantity page is read.
        Assert.True(BarcodeReader.Default.Trigger("4600000000015"));
        Host.Settle();
        // The total is the 1 already in the set plus the 1 being added.
        Assert.Equal(2m, QuantityPage().TotalQuantity);
        _app.Click(_app.OnScreen(), "ОК");

        // Rows are sorted by code so their stored order does not matter. Three scans giving two
        // rows and a total of 3 show that a repeat scan adds to the existing row instead of
        // creating a second one.
        Assert.Equal([(101, 2m), (102, 1m)], Rows(_app, Set(page)).Select(r => (r.GoodCode, r.Quantity)).OrderBy(r => r.GoodCode));
        Assert.Equal((2, 3m), (Set(page).Count, Set(page).Total));

        // The next scan page opens with the torch the last one ended with.
        _app.Tap(page, "Сканировать");
        Assert.True(Host.Run(() => ((BarcodeScanPage)_app.OnScreen()).IsTorchOn));
        // The first pop closes the scan page and the second closes the editor, leaving the sets
        // list, where the new set must be first.
        Host.Run(() => page.Navigation.PopAsync());
        Host.Run(() => page.Navigation.PopAsync());
        Host.Settle();
        var list = ((ItemsViewModel)_app.OnScreen().BindingContext).Items;
        Assert.Equal(Set(page).Id, Host.Run(() => list[0].Id));
    }

    [Fact]
    public void CancelRemovesAGoodJustAddedAndAScanReachesOnlyTheSetOnScreen()
    {
        // A set is opened and left first, so a scan that reached every open editor would show up
        // in it.
        var left = NewSet();
        Host.Run(() => left.Navigation.PopAsync());
        var page = NewSet();
        _app.Type("4600000000022");
        // Cancel on the quantity page must undo the good that the scan put in.
        _app.Click(_app.OnScreen(), "Отмена");
        Assert.Empty(Set(page).Goods);
        Assert.Empty(Set(left).Goods);
    }

    [Fact]
    public void AWeightBarcodeAddsItsWeightFoundByItsItemOrByTheGoodCodeInIt()
    {
        var page = NewSet();
        // With the good code not read from the barcode, the good is found by the barcode itself.
        // The asserted weight matches the five digits before the check digit read as thousandths:
        // 01250 gives 1.25.
        _app.Type("2012345012503");
        Assert.Equal((20777, 1.25m), (QuantityPage().Item.Code, QuantityPage().AddQuantity));
        _app.Click(_app.OnScreen(), "Отмена");

        AppFixture.Settings.GoodCodeInBarCode = true;
        // Now the five digits after the prefix, 20777, name the good, and 00750 gives 0.75; the
        // set keeps the full scanned barcode.
        _app.Type("2020777007508");
        Assert.Equal((20777, 0.75m), (QuantityPage().Item.Code, QuantityPage().AddQuantity));
        _app.Click(_app.OnScreen(), "ОК");
        Assert.Equal("2020777007508", Set(page).Goods.Single().BarCode);
    }

    [Fact]
    public void AnUnknownBarcodeIsReportedAsNotFound()
    {
        NewSet();
        _app.Type("4600000000999");
        // The alert names the scanned code in full.
        _app.Alerted("Штрих-код '4600000000999' не найден");
    }

    [Fact]
    public void SearchByNameOrCodeAndByBarcodeFillsTheListOnTheMainThreadAndAddsTheChosenGood()
    {
        var page = NewSet();
        foreach (var (action, filter, code) in new[] { ("По названию или коду", "молоко свежее", 101), ("По штрих-коду", "4600000000022", 102) })
        {
            _app.Tap(page, action);
            var list = Assert.IsType<GoodsListPage>(_app.OnScreen());
            var model = (GoodsListViewModel)list.BindingContext;
            var offMainThread = false;
            // The handler is attached on the main thread and records whether any list change
            // arrived while dispatch was required, that is, off the main thread.
            Host.Run(() => model.Items.CollectionChanged += (_, _) => offMainThread |= Application.Current!.Dispatcher.IsDispatchRequired);
            Host.Run(() => AppFixture.Find<SearchBar>(list).Text = filter);
            // Waits until exactly one match is listed and the search has finished.
            Host.WaitFor(() => model.Items.Count == 1 && !model.IsBusy);
            Assert.False(offMainThread);
            _app.Select(AppFixture.Find<ListView>(list), model.Items[0]);
            Assert.Equal(code, QuantityPage().Item.Code);
            _app.Click(_app.OnScreen(), "ОК");
        }
        // A good picked by name carries an empty barcode and one picked by barcode carries the
        // searched code; one of each gives a total of 2.
        Assert.Equal(["", "4600000000022"], Set(page).Goods.Select(g => g.BarCode));
        Assert.Equal(2m, Set(page).Total);
    }

    [Fact]
    public void GoodsAreEditedDeletedClearedAndTheSetRenamedAndDeleted()
    {
        // Confirmation prompts in this test are answered with this text.
        Host.AnswerWith = "Да";
        var page = NewSet();
        _app.Type("4600000000015");
        _app.Click(_app.OnScreen(), "ОК");
        _app.Type("4600000000022");
        _app.Click(_app.OnScreen(), "ОК");
        var goods = AppFixture.Find<ListView>(page);
        var milk = Set(page).Goods[0];

        // The context action reopens the quantity page for the existing good, and "+" raises its
        // quantity from 1 to 2.
        _app.ContextAction(goods, milk, "Добавить");
        _app.Click(_app.OnScreen(), "+");
        _app.Click(_app.OnScreen(), "ОК");
        Assert.Equal(2m, milk.Quantity);
        _app.ContextAction(goods, milk, "Удалить");
        Assert.Equal((1, 1m), (Set(page).Count, Set(page).Total));
        // Clearing must empty both the model and the stored rows.
        _app.Toolbar(page, "Очистить");
        Assert.Equal((0, 0m), (Set(page).Count, Set(page).Total));
        Assert.Empty(Rows(_app, Set(page)));

        Host.Run(() => AppFixture.Find<Entry>(page).Text = "Витрина");
        using (var db = _app.Db())
            Host.WaitFor(() => db.Find<GoodsSetDb>(Set(page).Id).Name == "Витрина");

        Host.Run(() => page.Navigation.PopAsync());
        Host.Settle();
        var sets = _app.OnScreen();
        var model = (ItemsViewModel)sets.BindingContext;
        _app.ContextAction(AppFixture.Find<ListView>(sets), model.Items.Single(s => s.Name == "Витрина"), "Удалить");
        Assert.DoesNotContain(model.Items, s => s.Name == "Витрина");
        // Deleting all sets must empty both the table and the list on screen.
        _app.Toolbar(sets, "Удалить все");
        using (var db = _app.Db())
            Assert.Equal(0, db.Table<GoodsSetDb>().Count());
        Assert.Empty(model.Items);
    }
}

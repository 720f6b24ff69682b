/*
 * Covers three areas: the settings page, which writes each field to the parameter table; the
 * duties menu switch; and MainDataStore, the singleton reached through Store. The store tests
 * cover set creation times, goods search and duty sets. Menu reads the flyout's titles on the
 * host. The restart check runs a separate start over the same data directory, so stored settings
 * must come back from the database.
 */
using ElvoNex.Models;
using ElvoNex.Services;
using ElvoNex.Services.Db;
using ElvoNex.Views;
using StandIn;
using Xunit;

namespace ElvoNex.Tests;

[Collection("App")]
public class SettingsAndStoreTests
{
    private readonly AppFixture _app;
    private static MainDataStore Store => MainDataStore.Instance;

    public SettingsAndStoreTests(AppFixture app)
    {
        _app = app;
        app.Fresh();
    }

    /// <summary>
    /// Reads the titles bound to the flyout list inside Host.Run, so the control is touched on its
    /// own thread.
    /// </summary>
    private string[] Menu() => Host.Run(() =>
        ((IEnumerable<MainPageMenuItem>)_app.MainPage.Flyout.FindByName<ListView>("MenuItemsListView").ItemsSource).Select(m => m.Title).ToArray());

    [Fact]
    public void TheSettingsPageEditsEachFieldIntoTheParameterTableAndTheyComeBackAfterARestart()
    {
        var page = _app.Open("Settings");
        // Entries are taken in visual-tree order, and the names list below must follow that same
        // order, since entry i gets the text v{i}.
        var entries = Host.Run(() => page.GetVisualTreeDescendants().OfType<Entry>().ToArray());
        Host.Run(() =>
        {
            for (var i = 0; i < entries.Length; i++)
                entries[i].Text = $"v{i}";
            foreach (var toggle in page.GetVisualTreeDescendants().OfType<Switch>())
                toggle.IsToggled = true;
        });

        using (var db = _app.Db())
        {
            var stored = db.Table<ParameterDb>().ToDictionary(p => p.Name, p => p.Value);
            string[] names = ["WeightCodePrefix", "S3Url", "S3AccessKey", "S3SecretKey", "S3BacketName", "S3Region", "S3Token"];
            for (var i = 0; i < names.Length; i++)
                Assert.Equal($"v{i}", stored[names[i]]);
            // Switches are stored as the text of a bool.
            Assert.Equal("True", stored["GoodCodeInBarCode"]);
            Assert.Equal("True", stored["ShowDuties"]);
        }

        // A new start over the same data directory shows the duties entry, so ShowDuties was read
        // back from the table.
        Assert.Contains("Menu: Наборы товаров, Сверка акцизов, Загрузка", AppFixture.RunStart(_app.DataDirectory, ""));
    }

    [Fact]
    public void TheDutiesSwitchShowsAndHidesTheDutiesMenuEntry()
    {
        var page = _app.Open("Settings");
        // The duties switch is picked out by its grid row, 2.
        var duties = AppFixture.Find<Switch>(page, s => Grid.GetRow(s) == 2);
        Host.Run(() => duties.IsToggled = true);
        Host.WaitFor(() => Menu().Contains("Сверка акцизов"));
        Host.Run(() => duties.IsToggled = false);
        Host.WaitFor(() => !Menu().Contains("Сверка акцизов"));
    }

    [Fact]
    public async Task ASetSavedListedAndSavedAgainKeepsItsCreationTime()
    {
        // A fixed time makes the comparison exact after the round trip through listing and
        // updating.
        var created = new DateTime(2024, 5, 1, 10, 30, 0);
        var set = new GoodsSet { Name = "Кладовая", Created = created };
        await Store.AddItemAsync(set);

        var listed = (await Store.GetItemsAsync()).Single(s => s.Id == set.Id);
        Assert.Equal(created, listed.Created);
        // Saving the listed copy again must not reset the creation time.
        await Store.UpdateGoodsSetAsync(listed);
        using var db = _app.Db();
        Assert.Equal(created, db.Find<GoodsSetDb>(set.Id).Created);
    }

    [Fact]
    public void SearchByNameOrCodeAndByBarcodeFollowItsRules()
    {
        _app.SeedCatalogue();
        string[] Names(GoodDb[] goods) => goods.Select(g => g.Name).ToArray();

        // An all-digit filter finds a code, or digits in a name, at any length.
        Assert.Equal(["Кефир 1л", "Молоко 1л свежее"], Names(Store.GetAllGoods("1")));
        Assert.Equal(["Сыр весовой"], Names(Store.GetAllGoods("20777")));
        // A text filter needs four characters, and every word of it in the name.
        Assert.Empty(Store.GetAllGoods("сыр"));
        Assert.Equal(["Молоко 1л свежее"], Names(Store.GetAllGoods("Свежее МОЛОКО")));
        Assert.Empty(Store.GetAllGoods("молоко кефир"));
        // A barcode is looked up whole, from four digits on.
        Assert.Equal(["Кефир 1л"], Names(Store.GetAllGoodsByBarcode("4600000000022")));
        // Dropping the last digit of a known barcode finds nothing, so a prefix is never matched.
        Assert.Empty(Store.GetAllGoodsByBarcode("460000000002"));
        Assert.Empty(Store.GetAllGoodsByBarcode("201"));
        // A letter among the digits finds nothing.
        Assert.Empty(Store.GetAllGoodsByBarcode("20123a5"));
    }

    [Fact]
    public async Task ADutyGoodWithNoMarksCountsAsChecked()
    {
        using (var db = _app.Db())
        {
            // A duty set with one good row, code 4242, and no marks rows; the catalogue is not
            // seeded here, so that good has no name.
            db.Insert(new DutySetDb { Id = "empty-goods", Name = "Без марок", Updated = DateTime.Now });
            db.Insert(new DutySetGoodRowDb { Id = "row", DutySetId = "empty-goods", GoodCode = 4242 });
        }

        var set = (await Store.GetDutySetsAsync()).Single(s => s.Id == "empty-goods");
        // The goods already loaded into the set object stay readable after the set is deleted.
        await Store.DeleteDutySetAsync(set);
        var good = Assert.Single(set.Goods);
        // With no marks to check, zero of zero counts as checked.
        Assert.True(good.Checked);
        Assert.Equal(0, good.Quantity);
        Assert.Equal("<Не найден>", good.Name);
    }
}

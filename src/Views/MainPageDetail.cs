namespace ElvoNex.Views
{
    /// <summary>
    /// The page a menu item opens when its Id picks none in MainPage.
    /// </summary>
    public class MainPageDetail : ContentPage
    {
    }
}

/*
 * Describes one flyout menu entry, and TargetType defaults to MainPageDetail, which MainPage
 * instantiates for unrecognized Ids.
 */
namespace ElvoNex.Views
{
    public class MainPageMenuItem
    {
        public MainPageMenuItem()
        {
            TargetType = typeof(MainPageDetail);
        }
        public string Id { get; set; }
        public string Title { get; set; }
        public ImageSource Image { get; set; }
        public Type TargetType { get; set; }
    }
}

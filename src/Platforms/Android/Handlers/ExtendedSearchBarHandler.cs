using ElvoNex.Components;
using Microsoft.Maui.Handlers;

namespace ElvoNex.Platforms.Android.Handlers
{
    /// <summary>
    /// Carries ExtendedSearchBar's own Keyboard and ShowCancel, which hide SearchBar's, to the
    /// native search view.
    /// </summary>
    public class ExtendedSearchBarHandler : SearchBarHandler
    {
        public static readonly IPropertyMapper<ExtendedSearchBar, ExtendedSearchBarHandler> ExtendedMapper =
            new PropertyMapper<ExtendedSearchBar, ExtendedSearchBarHandler>(Mapper)
            {
                [nameof(ExtendedSearchBar.Keyboard)] = MapExtendedKeyboard,
                [nameof(ExtendedSearchBar.ShowCancel)] = MapShowCancel
            };

        public ExtendedSearchBarHandler() : base(ExtendedMapper)
        {
        }

        static void MapExtendedKeyboard(ExtendedSearchBarHandler handler, ExtendedSearchBar searchBar)
        {
#if ANDROID
            handler.PlatformView.SetInputType(searchBar.Keyboard.ToInputType());
#endif
        }

        static void MapShowCancel(ExtendedSearchBarHandler handler, ExtendedSearchBar searchBar)
        {
#if ANDROID
            var id = handler.PlatformView.Context!.Resources!.GetIdentifier("android:id/search_close_btn", null, null);
            handler.PlatformView.FindViewById(id)!.Visibility =
                searchBar.ShowCancel ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
#endif
        }
    }
}

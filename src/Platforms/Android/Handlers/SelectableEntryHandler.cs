using ElvoNex.Components;
using Microsoft.Maui.Handlers;

namespace ElvoNex.Platforms.Android.Handlers
{
    /// <summary>
    /// Selects all of a SelectableEntry's text when it gets the focus, so typing replaces it.
    /// </summary>
    public class SelectableEntryHandler : EntryHandler
    {
#if ANDROID
        protected override void ConnectHandler(AndroidX.AppCompat.Widget.AppCompatEditText platformView)
        {
            base.ConnectHandler(platformView);
            platformView.SetSelectAllOnFocus(true);
        }
#endif
    }
}

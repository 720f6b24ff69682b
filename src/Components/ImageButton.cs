using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace ElvoNex.Components
{
    /// <summary>
    /// Derives from Image, so taps arrive only through the recognizer added below.
    /// </summary>
    public class ImageButton : Image
    {
        public ImageButton()
        {
            // Set default layout options
            VerticalOptions = LayoutOptions.Fill;
            HorizontalOptions = LayoutOptions.Fill;
            // Add a tap gesture recognizer to trigger the Clicked event
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() => OnClick(null))
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        // Custom event that fires when the button is clicked
        public event EventHandler Clicked;

        // Method to trigger the Clicked event
        protected void OnClick(EventArgs e)
        {
            // The tap path passes null, so handlers must not assume e is set.
            Clicked?.Invoke(this, e);
        }
    }
}

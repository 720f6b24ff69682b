/*
 * Extends the MAUI SearchBar with three bindable properties: whether to show a cancel control, a
 * keyboard, and a keyboard appearance. Each is backed by a static BindableProperty and exposed
 * through a CLR wrapper that reads and writes it with GetValue and SetValue.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace ElvoNex.Components
{
    public class ExtendedSearchBar : SearchBar
    {
        /// <summary>
        /// Uses a default binding mode of TwoWay, so a binding that sets no mode also writes
        /// control changes back to its source.
        /// </summary>
        public static readonly BindableProperty KeyboardAppearanceProperty = BindableProperty.Create("KeyboardAppearance", typeof(KeyboardEnum), typeof(ExtendedSearchBar), KeyboardEnum.Default, BindingMode.TwoWay);

        /// <summary>
        /// Registered under the name "Keyboard", matching the wrapper property rather than this
        /// field's name.
        /// </summary>
        public static readonly BindableProperty KeyboardTypeProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(ExtendedSearchBar), Keyboard.Default, BindingMode.TwoWay);

        public static readonly BindableProperty ShowCancelProperty = BindableProperty.Create("ShowCancel", typeof(bool), typeof(ExtendedSearchBar), false, BindingMode.TwoWay);

        public enum KeyboardEnum
        {
            Default = 0,
            Light = 1,
            Dark = 2,
            Alert = 3
        }

        public bool ShowCancel
        {
            get { return (bool)GetValue(ShowCancelProperty); }
            set { SetValue(ShowCancelProperty, value); }
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardTypeProperty);
            set => SetValue(KeyboardTypeProperty, value);
        }

        public KeyboardEnum KeyboardAppearance
        {
            get => (KeyboardEnum)GetValue(KeyboardAppearanceProperty);
            set => SetValue(KeyboardAppearanceProperty, value);
        }
    }
}

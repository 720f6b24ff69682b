/*
 * Negates a bound bool in both directions, so true shows as false and back; a null or non-bool
 * value throws at the cast.
 */
using System;
using System.Globalization;

namespace ElvoNex.Helpers
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}

/*
 * Converts a boolean binding value to a visibility that is the reverse of the value; any value
 * that is not a boolean throws, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UIAudioFX
{
    public class AutoCalibBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (!(value is bool))
                throw new InvalidOperationException("The target must be a boolean");

            bool state = (bool)value;

            // True maps to Hidden, which keeps the element's layout space, and false maps to
            // Visible.
            return state ? Visibility.Hidden : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}

/*
 * Maps a boolean to a visibility and back again, so a two-way binding can keep a flag and an
 * element's visibility in step.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UIAudioFX
{
    class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A non-boolean value makes this cast throw.
            bool state = (bool)value;

            if (state)
                return Visibility.Visible;

            // Collapsed removes the element from layout.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            Visibility visibility = (Visibility)value;

            if (visibility == Visibility.Visible)
                return true;

            // Both Hidden and Collapsed convert back to false.
            return false;
        }
    }

}

/*
 * WPF value converter that inverts a boolean into visibility. True hides the element (Collapsed)
 * and false shows it, and ConvertBack returns true for any visibility other than Visible,
 * including Hidden.
 */
namespace Braroren.Selneren.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class InvertBooleanToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Visibility)value != Visibility.Visible;
        }
    }
}

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Braroren.Selneren.UI.Converters
{
    /// <summary>
    /// Convert bool to visibility values Hidden (if false) or Visible (if true)
    /// </summary>
    public class BoolToVisibilityHidden : IValueConverter
    {
        /// <summary>
        /// Convert Bool to Visibility
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden keeps the element's layout space, so nearby controls do not move. A null or
            // non-bool value makes the cast throw.
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Convert Visibility to Bool
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true. Hidden and Collapsed both give false.
            return ((Visibility)value) == Visibility.Visible;
        }
    }
}

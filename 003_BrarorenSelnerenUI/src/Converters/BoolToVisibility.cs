using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Braroren.Selneren.UI.Converters
{
    /// <summary>
    /// Convert bool to visibility values Collapsed (if false) or Visible (if true)
    /// </summary>
    public class BoolToVisibility : IValueConverter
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
            // Collapsed frees the element's layout space, so surrounding controls shift. A null or
            // non-bool value makes the cast throw.
            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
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
            // Only Visible maps back to true. Hidden gives false as well as Collapsed.
            return ((Visibility)value) == Visibility.Visible;
        }
    }
}

/*
 * Shows an element only when the bound TestStepStatusEnum's integer value equals the number given
 * as the converter parameter; in every other case it collapses the element.
 */
namespace Braroren.Selneren.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using Braroren.Selneren.UI.DTOs;

    public class TestStepStatusEnumVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TestStepStatusEnum curType))
            {
                return Visibility.Collapsed;
            }

            if (parameter == null)
            {
                return Visibility.Collapsed;
            }

            // The parameter is cast to string, so a non-string parameter throws. For example,
            // parameter "2" with a status whose integer value is 2 gives Visible, and "abc" fails
            // to parse and gives Collapsed.
            if (!int.TryParse((string)parameter, NumberStyles.Any, CultureInfo.InvariantCulture, out var status))
            {
                return Visibility.Collapsed;
            }

            return (int)curType == status ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Visibility.Visible;
        }
    }
}

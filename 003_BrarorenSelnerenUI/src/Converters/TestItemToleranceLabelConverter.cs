/*
 * Formats a TestItem's tolerance range as a bracketed label, or an empty string for any other
 * value.
 */
namespace Braroren.Selneren.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Braroren.Selneren.Common.DTOs.Testing;

    public class TestItemToleranceLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (!(value is TestItem testItem))
                return string.Empty;

            // Both bounds use MaxValueUnit; for example, MinValue 1, MaxValue 5 and unit "A" give
            // "[1A ; 5A]".
            return $"[{testItem.MinValue}{testItem.MaxValueUnit} ; {testItem.MaxValue}{testItem.MaxValueUnit}]";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}

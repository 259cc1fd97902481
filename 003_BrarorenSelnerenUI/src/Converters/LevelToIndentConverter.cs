/*
 * WPF converter that turns an integer tree level into a left margin; a non-integer value makes the
 * casts throw.
 */
namespace Braroren.Selneren.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class LevelToIndentConverter : IValueConverter
    {
        private const double c_IndentSize = 13.0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Level 1 always gets no indent. Without a parameter, level 2 gives 2 × 13 = 26. With
            // any parameter, level 0 gives 3 and level 2 gives 2 × 17 = 34.
            if ((int)value == 1)
            {
                return new Thickness(0, 0, 0, 0);
            }

            if (parameter != null)
            {
                if ((int)value == 0)
                {
                    return new Thickness(3, 0, 0, 0);
                }

                return new Thickness((int)value * 17, 0, 0, 0);
            }

            return new Thickness((int)value * c_IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Converts between DateTime values and day-first date text for WPF bindings. Convert renders
 * dd/MM/yyyy, with the slash replaced by the binding culture's date separator. ConvertBack parses
 * text against fixed day-month-year patterns that use slash, dot or dash.
 */
using System;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace Braroren.Selneren.App.Converters
{
    public class CustomDateConverter : IValueConverter
    {
        private readonly string[] formats = new string[] { "d/M/yy", "d/M/yyyy", "dd/MM/yyyy", "dd/MM/yy", "d.M.yy", "d.M.yyyy", "dd.MM.yyyy", "dd.MM.yy", "d-M-yy", "d-M-yyyy", "dd-MM-yyyy", "dd-MM-yy" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                DateTime dt = (DateTime)value;
                return dt.ToString("dd/MM/yyyy", culture);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dt;
            // Text is read in the invariant culture, and text matching none of the patterns comes
            // back as null rather than a date.
            if (DateTime.TryParseExact((string)value, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return dt;
            } else
            {
                return null;
            }
        }
    }
}

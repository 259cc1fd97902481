namespace Braroren.Selneren.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using Braroren.Selneren.Common.DTOs;

    /// <summary>
    /// Converter from boolean to ON_OFF_CYCLE.
    /// </summary>
    public class OnOffConverter : IValueConverter
    {
        /// <summary>
        /// Convert a bool or not to ON/OFF string or not.
        /// </summary>
        /// <param name="value">The bool to be converted.</param>
        /// <param name="targetType">target type to convert to.</param>
        /// <param name="parameter">Optional flag; false shows a dash instead of ON/OFF.</param>
        /// <param name="culture">The culture information.</param>
        /// <returns>Returns the converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool value, including null, gives null, so the binding shows nothing.
            if (value is bool logic)
            {
                // A missing or non-bool parameter counts as allowed, and only a boxed false shows
                // the dash. A XAML string such as "False" is not a bool, so it still shows ON/OFF.
                if (!(parameter is bool allowOption) || allowOption)
                {
                    // Labels are upper-cased using the current culture.
                    return logic ? Application.Current.FindResource("OnCycle").ToString().ToUpper() : Application.Current.FindResource("OffCycle").ToString().ToUpper();
                }

                return "-";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

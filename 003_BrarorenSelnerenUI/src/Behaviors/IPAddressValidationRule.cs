/*
 * Accepts a value only when it is a non-empty string that IPAddress.TryParse accepts as an
 * address; any other input fails with the IncorrectFormat application resource text.
 */
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Behaviors
{
    public class IPAddressValidationRule : ValidationRule
    {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string rule = (string)value;

            if (!string.IsNullOrEmpty(rule) && IPAddress.TryParse(rule, out _))
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, (Application.Current.FindResource("IncorrectFormat")).ToString());

        }
    }
}

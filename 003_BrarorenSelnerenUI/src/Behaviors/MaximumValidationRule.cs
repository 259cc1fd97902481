/*
 * Checks text input against an upper bound taken from a MaxValueWrapper. The text is normalized by
 * Utils and parsed as a decimal in the current thread culture. Parse failures report
 * IncorrectFormat, and values above the bound report MaximumValidationError formatted with the
 * bound.
 */
using Braroren.Selneren.Common;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Behaviors
{
    public class MaximumValidationRule : ValidationRule
    {
        public MaxValueWrapper Wrapper { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string s = (string)value;
            decimal val = default;

            try
            {
                // Empty text skips parsing and leaves val at 0, so it is then compared as 0
                // against the bound.
                if (s.Length > 0)
                {
                    // A leading separator, as in ",5", is thrown into the catch below and reported
                    // as a format error.
                    if (s.StartsWith(',') || s.StartsWith('.'))
                    {
                        throw new Exception();
                    }

                    var strCultInfo = Thread.CurrentThread.CurrentCulture;
                    s = Utils.ReplaceCurrentSeparatorWithCultureSeparator(s);
                    val = decimal.Parse(s, NumberStyles.Any, strCultInfo);
                }
            }
            catch (Exception)
            {
                return new ValidationResult(false, (Application.Current.FindResource("IncorrectFormat")).ToString());
            }

            if (val > Wrapper.Max)
            {
                var message = (Application.Current.FindResource("MaximumValidationError")).ToString();
                return new ValidationResult(false, string.Format(message, Wrapper.Max));
            }

            return ValidationResult.ValidResult;
        }
    }
}

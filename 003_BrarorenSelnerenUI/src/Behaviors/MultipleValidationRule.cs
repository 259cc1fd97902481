/*
 * Checks that text input is a whole multiple of a step taken from a MultipleValueWrapper. The text
 * is normalized and parsed the same way as in the minimum and maximum rules. Parse failures report
 * IncorrectFormat, and values with a nonzero remainder report MultipleValidationError formatted
 * with the step.
 */
using Braroren.Selneren.Common;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Behaviors
{
    public class MultipleValidationRule : ValidationRule
    {
        public MultipleValueWrapper Wrapper { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string s = (string)value;
            decimal val = default;

            try
            {
                // Empty text leaves val at 0, whose remainder is 0, so it passes this check.
                if (s.Length > 0)
                {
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

            // With Multiple 0.5, 2.5 % 0.5 is 0 and passes, while 2.3 % 0.5 is 0.3 and fails.
            if (val % Wrapper.Multiple != 0)
            {
                var message = (Application.Current.FindResource("MultipleValidationError")).ToString();
                return new ValidationResult(false, string.Format(message, Wrapper.Multiple));
            }

            return ValidationResult.ValidResult;
        }
    }
}

/*
 * Validates a typed threshold against a pickup value and a dropout value held in wrapper objects,
 * with the check chosen by the Option2 string. The text is parsed as a decimal using the thread
 * culture. The typed value stands in for whichever wrapper still holds DefaultNotSet and is
 * compared with the other wrapper's value. In over mode the pickup side must not be below the
 * dropout side; in under, leading and lagging modes it must not be above it. Error messages are
 * looked up in application resources.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Braroren.Selneren.Common;
using NLog;

namespace Braroren.Selneren.UI.Behaviors
{
    public class PickupDropoutValidationRule : ValidationRule
    {
        /// <summary>
        /// PickupValueWrapper registers this same value as its default, so an untouched Pickup
        /// counts as not set.
        /// </summary>
        private const decimal DefaultNotSet = decimal.MaxValue;

        public PickupValueWrapper PickupWrapper { get; set; }
        public DropoutValueWrapper DropoutWrapper { get; set; }
        public Option2ValueWrapper Option2Wrapper { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Option2 is lower-cased before the compare, so Over and OVER also select this branch.
            if (Option2Wrapper.Option2.ToLower().Equals("over"))
            {
                // Example: with Dropout 10 and Pickup unset, 12 passes (12 >= 10), while 8 and
                // empty text both give ErrorCustomAlarmOver.
                if (PickupWrapper.Pickup == DefaultNotSet)
                {
                    if (!string.IsNullOrEmpty((string)value))
                    {
                        CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentCulture;
                        // Separators are normalised, then parsed with the thread culture.
                        // NumberStyles.Any also accepts signs, currency symbols and group
                        // separators. Text that still fails to parse is rejected as a format error.
                        decimal localNumberAsDecimalValue;
                        if (!decimal.TryParse(Utils.ReplaceCurrentSeparatorWithCultureSeparator((string)value), System.Globalization.NumberStyles.Any, currentCultureInfo, out localNumberAsDecimalValue))
                        {
                            return new ValidationResult(false, Application.Current.FindResource("IncorrectFormat").ToString());
                        }
                        if (localNumberAsDecimalValue >= DropoutWrapper.Dropout)
                        {
                            return ValidationResult.ValidResult;
                        }
                    }
                    return new ValidationResult(false, Application.Current.FindResource("ErrorCustomAlarmOver").ToString());
                }
                // Example: with Pickup 10 and Dropout unset, 8 passes (10 >= 8) and 12 fails; when
                // both wrappers are unset, the branch above runs and only decimal.MaxValue itself
                // passes.
                if (DropoutWrapper.Dropout == DefaultNotSet)
                {
                    if (!string.IsNullOrEmpty((string)value))
                    {
                        CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentCulture;
                        decimal localNumberAsDecimalValue;
                        if (!decimal.TryParse(Utils.ReplaceCurrentSeparatorWithCultureSeparator((string)value), System.Globalization.NumberStyles.Any, currentCultureInfo, out localNumberAsDecimalValue))
                        {
                            return new ValidationResult(false, Application.Current.FindResource("IncorrectFormat").ToString());
                        }
                        if (PickupWrapper.Pickup >= localNumberAsDecimalValue)
                        {
                            return ValidationResult.ValidResult;
                        }
                    }
                    return new ValidationResult(false, Application.Current.FindResource("ErrorCustomAlarmOver").ToString());
                }

                // With both wrappers set, this logs a message and the method falls through to a
                // valid result.
                LogManager.GetCurrentClassLogger().Info("This case should never happen (PickupDropoutValidationRule - Validate)");
            } else
            {
                // Outside over mode, empty text and unparsable text are both format errors, raised
                // before Option2 is checked.
                if (!string.IsNullOrEmpty((string) value))
                {
                    CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentCulture;
                    decimal localNumberAsDecimalValue;
                    if (!decimal.TryParse(Utils.ReplaceCurrentSeparatorWithCultureSeparator((string)value), System.Globalization.NumberStyles.Any, currentCultureInfo, out localNumberAsDecimalValue))
                    {
                        return new ValidationResult(false, Application.Current.FindResource("IncorrectFormat").ToString());
                    }

                    // Any other Option2 value accepts every number that parses.
                    if (Option2Wrapper.Option2.ToLower().Equals("under") ||
                        Option2Wrapper.Option2.ToLower().Equals("leading") ||
                        Option2Wrapper.Option2.ToLower().Equals("lagging"))
                    {
                        // Example: with Dropout 10 and Pickup unset, 8 passes and 12 gives
                        // ErrorCustomAlarmUnder; with Pickup 5 and Dropout unset, 7 passes and 3
                        // fails.
                        if (PickupWrapper.Pickup == DefaultNotSet)
                        {
                            if (localNumberAsDecimalValue <= DropoutWrapper.Dropout)
                            {
                                return ValidationResult.ValidResult;
                            }
                            return new ValidationResult(false, Application.Current.FindResource("ErrorCustomAlarmUnder").ToString());
                        }
                        if (DropoutWrapper.Dropout == DefaultNotSet)
                        {
                            if (PickupWrapper.Pickup <= localNumberAsDecimalValue)
                            {
                                return ValidationResult.ValidResult;
                            }
                            return new ValidationResult(false, Application.Current.FindResource("ErrorCustomAlarmUnder").ToString());
                        }

                        // With both wrappers set, this is logged and the valid result at the end
                        // is returned.
                        LogManager.GetCurrentClassLogger().Info("This case should never happen (PickupDropoutValidationRule - Validate)");
                    }
                }
                else
                {
                    return new ValidationResult(false, Application.Current.FindResource("IncorrectFormat").ToString());
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}

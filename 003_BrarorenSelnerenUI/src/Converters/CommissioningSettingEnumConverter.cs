/*
 * Turns a setting value into a short display label for a WPF binding by matching the value's
 * string form against the member names of DeviceSettingEnum. Anything unmatched, including null,
 * becomes an empty string. Only the forward direction does any work, since ConvertBack returns
 * null for every input.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braroren.Selneren.UI.Converters
{
    /// <summary>
    /// Format the device setting enumerator
    /// </summary>
    public class CommissioningSettingEnumConverter : IValueConverter
    {

        /// <summary>
        /// Matching goes through value.ToString() rather than a cast, so a bound enum value and a
        /// plain string holding the same member name give the same label: DeviceSettingEnum.TSD and
        /// "TSD" both give "tsd". The switch compares case-sensitively, so an input of "tsd"
        /// matches no case.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Each case label is built with nameof, so renaming an enum member renames its
                // case as well, but the returned label text stays as written.
                switch (value.ToString())
                {
                    case nameof(DeviceSettingEnum.IR):
                        {
                            return "Ir";
                        }
                    case nameof(DeviceSettingEnum.IR1):
                        {
                            return "Ir1";
                        }
                    case nameof(DeviceSettingEnum.IR2):
                        {
                            return "Ir2";
                        }
                    case nameof(DeviceSettingEnum.TR):
                        {
                            // Each label's casing is kept exactly as returned, so tr, tsd and tg
                            // start lowercase while the I-based labels start with a capital.
                            return "tr";
                        }
                    case nameof(DeviceSettingEnum.ISD):
                        {
                            return "Isd";
                        }
                    case nameof(DeviceSettingEnum.TSD):
                        {
                            return "tsd";
                        }
                    case nameof(DeviceSettingEnum.II):
                        {
                            return "Ii";
                        }
                    case nameof(DeviceSettingEnum.IG):
                        {
                            return "Ig";
                        }
                    case nameof(DeviceSettingEnum.TG):
                        {
                            return "tg";
                        }
                    case nameof(DeviceSettingEnum.IN):
                        {
                            return "IN";
                        }
                    case nameof(DeviceSettingEnum.ZSISTD):
                        {
                            return "ZSI STD";
                        }
                    case nameof(DeviceSettingEnum.ZSIG):
                        {
                            return "ZSI G";
                        }
                    case nameof(DeviceSettingEnum.LCURVE):
                        {
                            return "L curve type";
                        }
                    // The protection members return the same short labels as other members with "
                    // (A)" appended; for example, SHORTPROTECTION gives "Isd (A)" while ISD gives
                    // "Isd".
                    case nameof(DeviceSettingEnum.SHORTPROTECTION):
                        {
                            return "Isd (A)";
                        }
                    case nameof(DeviceSettingEnum.INSTANTANEOUSPROTECTION):
                        {
                            return "Ii (A)";
                        }
                    case nameof(DeviceSettingEnum.GROUNDPROTECTION):
                        {
                            return "Ig (A)";
                        }
                    case nameof(DeviceSettingEnum.NEUTRALPROTECTION):
                        {
                            return "IN (A)";
                        }
                    case nameof(DeviceSettingEnum.IRINFO):
                        {
                            return "Ir (A)";
                        }
                    // The FIXED members reuse the IG and TG labels with " (Fixed)" appended.
                    case nameof(DeviceSettingEnum.IGFIXED):
                        {
                            return "Ig (Fixed)";
                        }
                    case nameof(DeviceSettingEnum.TGFIXED):
                        {
                            return "tg (Fixed)";
                        }
                }
            }

            // Reached for null input and for any member without a case, so an enum member added
            // later shows as blank until it gets a case here.
            return string.Empty;
        }

        /// <summary>
        /// Converting a label back is not supported; a TwoWay binding would write null to its
        /// source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * One-way WPF converter that turns a setting name into its display label, matching the value's
 * ToString text against a fixed table. Names are returned with their usual casing, such as "IR" as
 * "Ir" and "TSD" as "tsd". The protection groups get longer labels such as "S short time".
 * ConvertBack always returns null, so bindings using it should be one-way.
 */
namespace Braroren.Selneren.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Braroren.Selneren.Bll;

    public class SettingEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The match is exact and case-sensitive, so an enum value or string like "ir"
                // finds no case and ends in the empty string below.
                switch (value.ToString())
                {
                    case "IR":
                        {
                            return "Ir";
                        }

                    case "IR1":
                        {
                            return "Ir1";
                        }

                    case "IR2":
                        {
                            return "Ir2";
                        }

                    case "TR":
                        {
                            return "tr";
                        }

                    case "ISD":
                        {
                            return "Isd";
                        }

                    case "TSD":
                        {
                            return "tsd";
                        }

                    case "II":
                        {
                            return "Ii";
                        }

                    case "IG":
                        {
                            return "Ig";
                        }

                    case "TG":
                        {
                            return "tg";
                        }

                    case "IN":
                        {
                            return "IN";
                        }

                    // Both ZSISTD and ZSIG display as "ZSI", so the label alone cannot tell them
                    // apart.
                    case "ZSISTD":
                        {
                            return "ZSI";
                        }

                    case "ZSIG":
                        {
                            return "ZSI";
                        }

                    case "LCURVE":
                        {
                            return "L curve type";
                        }

                    case "SHORTPROTECTION":
                        {
                            return "S short time";
                        }

                    case "INSTANTANEOUSPROTECTION":
                        {
                            return "I Instantaneous";
                        }

                    case "GROUNDPROTECTION":
                        {
                            return "G Ground";
                        }

                    case "NEUTRALPROTECTION":
                        {
                            return "Neutral";
                        }

                    case "IRMAX":
                        {
                            return "Ir Max";
                        }
                }
            }

            // Reached both for a null value and for any text missing from the table; an empty
            // label is shown in either case.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

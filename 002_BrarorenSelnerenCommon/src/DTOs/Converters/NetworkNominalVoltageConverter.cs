/*
 * Translates nominal network voltages between their numeric text (22 values, from 208 to 690) and
 * NetworkNominalVoltageEnum. Each value has one static string field that both methods read.
 * ConvertToEnum walks an if/else chain, comparing the ToString result of the argument against the
 * fields in ascending order. ConvertToString switches on the member and returns the matching
 * field. Because both directions share the fields, converting any listed member to text and back
 * yields the same member. Anything not in the list throws ArgumentOutOfRangeException in either
 * direction.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class NetworkNominalVoltageConverter
    {
        /// <summary>
        /// These are plain static fields, not readonly, and both methods read them on every call,
        /// so assigning one at run time would change parsing and formatting of that voltage
        /// together. Adding a voltage needs a field, an else-if branch and a switch case; if one is
        /// missing, that value converts in only one direction.
        /// </summary>
        private static string NetworkNominalVoltage_208 = "208";
        private static string NetworkNominalVoltage_220 = "220";
        private static string NetworkNominalVoltage_230 = "230";
        private static string NetworkNominalVoltage_240 = "240";
        private static string NetworkNominalVoltage_250 = "250";
        /// <summary>
        /// "254" matches only Voltage254, never Voltage250, because matching is by whole string,
        /// not by prefix or range.
        /// </summary>
        private static string NetworkNominalVoltage_254 = "254";
        /// <summary>
        /// The list jumps from 254 to 380; values in between have no field and no enum mapping
        /// here.
        /// </summary>
        private static string NetworkNominalVoltage_380 = "380";
        private static string NetworkNominalVoltage_400 = "400";
        private static string NetworkNominalVoltage_415 = "415";
        private static string NetworkNominalVoltage_440 = "440";
        private static string NetworkNominalVoltage_450 = "450";
        private static string NetworkNominalVoltage_460 = "460";
        private static string NetworkNominalVoltage_480 = "480";
        private static string NetworkNominalVoltage_500 = "500";
        private static string NetworkNominalVoltage_508 = "508";
        private static string NetworkNominalVoltage_525 = "525";
        private static string NetworkNominalVoltage_550 = "550";
        private static string NetworkNominalVoltage_575 = "575";
        private static string NetworkNominalVoltage_600 = "600";
        private static string NetworkNominalVoltage_635 = "635";
        private static string NetworkNominalVoltage_660 = "660";
        private static string NetworkNominalVoltage_690 = "690";

        /// <summary>
        /// The comparison is ordinal and exact. "230" and an int 230 both match Voltage230, while
        /// "230V", " 230" or a decimal 230.0m (which prints as "230.0") fall through to the throw.
        /// A null argument fails with NullReferenceException on the first ToString.
        /// </summary>
        public static NetworkNominalVoltageEnum ConvertToEnum(object nominalVoltage)
        {
            // ToString is called again in every branch, so an input matching 690 is converted 22
            // times. The branch order does not affect the result, since all the texts are
            // distinct.
            if (nominalVoltage.ToString() == NetworkNominalVoltage_208)
            {
                return NetworkNominalVoltageEnum.Voltage208;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_220)
            {
                return NetworkNominalVoltageEnum.Voltage220;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_230)
            {
                return NetworkNominalVoltageEnum.Voltage230;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_240)
            {
                return NetworkNominalVoltageEnum.Voltage240;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_250)
            {
                return NetworkNominalVoltageEnum.Voltage250;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_254)
            {
                return NetworkNominalVoltageEnum.Voltage254;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_380)
            {
                return NetworkNominalVoltageEnum.Voltage380;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_400)
            {
                return NetworkNominalVoltageEnum.Voltage400;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_415)
            {
                return NetworkNominalVoltageEnum.Voltage415;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_440)
            {
                return NetworkNominalVoltageEnum.Voltage440;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_450)
            {
                return NetworkNominalVoltageEnum.Voltage450;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_460)
            {
                return NetworkNominalVoltageEnum.Voltage460;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_480)
            {
                return NetworkNominalVoltageEnum.Voltage480;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_500)
            {
                return NetworkNominalVoltageEnum.Voltage500;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_508)
            {
                return NetworkNominalVoltageEnum.Voltage508;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_525)
            {
                return NetworkNominalVoltageEnum.Voltage525;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_550)
            {
                return NetworkNominalVoltageEnum.Voltage550;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_575)
            {
                return NetworkNominalVoltageEnum.Voltage575;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_600)
            {
                return NetworkNominalVoltageEnum.Voltage600;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_635)
            {
                return NetworkNominalVoltageEnum.Voltage635;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_660)
            {
                return NetworkNominalVoltageEnum.Voltage660;
            }
            else if (nominalVoltage.ToString() == NetworkNominalVoltage_690)
            {
                // This is the last recognised value; nothing above 690 maps to a member.
                return NetworkNominalVoltageEnum.Voltage690;
            }
            else
            {
                // Reached by any text not among the 22 values, including near neighbours such as
                // "231". The exception carries only the parameter name, not the rejected value.
                throw new ArgumentOutOfRangeException(nameof(nominalVoltage));
            }
        }

        /// <summary>
        /// Each case returns the same field that ConvertToEnum matches. For example, Voltage400
        /// returns "400", which ConvertToEnum maps back to Voltage400.
        /// </summary>
        public static string ConvertToString(NetworkNominalVoltageEnum nominalVoltage)
        {
            switch (nominalVoltage)
            {
                // The case order mirrors the field order but has no effect; a switch on an enum
                // picks the case by value.
                case NetworkNominalVoltageEnum.Voltage208:
                    return NetworkNominalVoltage_208;
                case NetworkNominalVoltageEnum.Voltage220:
                    return NetworkNominalVoltage_220;
                case NetworkNominalVoltageEnum.Voltage230:
                    return NetworkNominalVoltage_230;
                case NetworkNominalVoltageEnum.Voltage240:
                    return NetworkNominalVoltage_240;
                case NetworkNominalVoltageEnum.Voltage250:
                    return NetworkNominalVoltage_250;
                case NetworkNominalVoltageEnum.Voltage254:
                    return NetworkNominalVoltage_254;
                case NetworkNominalVoltageEnum.Voltage380:
                    return NetworkNominalVoltage_380;
                case NetworkNominalVoltageEnum.Voltage400:
                    return NetworkNominalVoltage_400;
                case NetworkNominalVoltageEnum.Voltage415:
                    return NetworkNominalVoltage_415;
                case NetworkNominalVoltageEnum.Voltage440:
                    return NetworkNominalVoltage_440;
                case NetworkNominalVoltageEnum.Voltage450:
                    return NetworkNominalVoltage_450;
                case NetworkNominalVoltageEnum.Voltage460:
                    return NetworkNominalVoltage_460;
                case NetworkNominalVoltageEnum.Voltage480:
                    return NetworkNominalVoltage_480;
                case NetworkNominalVoltageEnum.Voltage500:
                    return NetworkNominalVoltage_500;
                case NetworkNominalVoltageEnum.Voltage508:
                    return NetworkNominalVoltage_508;
                case NetworkNominalVoltageEnum.Voltage525:
                    return NetworkNominalVoltage_525;
                case NetworkNominalVoltageEnum.Voltage550:
                    return NetworkNominalVoltage_550;
                case NetworkNominalVoltageEnum.Voltage575:
                    return NetworkNominalVoltage_575;
                case NetworkNominalVoltageEnum.Voltage600:
                    return NetworkNominalVoltage_600;
                case NetworkNominalVoltageEnum.Voltage635:
                    return NetworkNominalVoltage_635;
                case NetworkNominalVoltageEnum.Voltage660:
                    return NetworkNominalVoltage_660;
                case NetworkNominalVoltageEnum.Voltage690:
                    return NetworkNominalVoltage_690;
                // Reached by integers cast to NetworkNominalVoltageEnum that name none of the 22
                // members. Unlike in ConvertToEnum, this exception also records the offending
                // value.
                default:
                    throw new ArgumentOutOfRangeException(nameof(nominalVoltage),
                        nominalVoltage, null);
            }
        }
    }
}

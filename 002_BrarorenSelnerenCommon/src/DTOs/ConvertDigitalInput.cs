/*
 * Translates digital-input types between three forms: integer codes, display strings and
 * DigitalInputEnum. The four string constants are used both by the string parser and by the enum
 * formatter, so an enum turned into text parses back to the same enum. Unknown codes or strings
 * give Invalid, and Invalid gives an empty string.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System.Globalization;

namespace Braroren.Selneren.Common.DTOs
{
    public static class ConvertDigitalInput
    {
        public const string RemoteReset = "Remote reset";
        public const string Tariff = "Tariff";
        public const string Inhibit = "Inhibit";
        public const string DualSettings = "Dual settings";

        /// <summary>
        /// Codes map as 0 RemoteReset, 1 Tariff, 2 Inhibit and 3 DualSettings; any other code, such
        /// as 4 or -1, stays Invalid.
        /// </summary>
        public static DigitalInputEnum GetDigitalInputTypeFromInt(int type)
        {
            DigitalInputEnum digType = DigitalInputEnum.Invalid;
            switch (type)
            {
                case 0:
                    digType = DigitalInputEnum.RemoteReset;
                    break;
                case 1:
                    digType = DigitalInputEnum.Tariff;
                    break;
                case 2:
                    digType = DigitalInputEnum.Inhibit;
                    break;
                case 3:
                    digType = DigitalInputEnum.DualSettings;
                    break;
            }

            return digType;
        }

        public static DigitalInputEnum GetDigitalInputTypeFromString(string stype)
        {
            DigitalInputEnum digType = DigitalInputEnum.Invalid;

            // The comparison ignores case under the current culture, so "tariff" gives Tariff.
            // Null matches nothing and gives Invalid, and surrounding spaces are not trimmed, so "
            // Tariff" also gives Invalid.
            if (string.Compare(stype, RemoteReset, true, CultureInfo.CurrentCulture) == 0)
            {
                digType = DigitalInputEnum.RemoteReset;
            }
            else if (string.Compare(stype, Tariff, true, CultureInfo.CurrentCulture) == 0)
            {
                digType = DigitalInputEnum.Tariff;
            }
            else if (string.Compare(stype, Inhibit, true, CultureInfo.CurrentCulture) == 0)
            {
                digType = DigitalInputEnum.Inhibit;
            }
            else if (string.Compare(stype, DualSettings, true, CultureInfo.CurrentCulture) == 0)
            {
                digType = DigitalInputEnum.DualSettings;
            }

            return digType;
        }

        public static string GetDigitalInputTypeFromEnum(DigitalInputEnum type)
        {
            // The string stays empty for Invalid and for any enum value not listed below.
            string digType = "";
            switch (type)
            {
                case DigitalInputEnum.RemoteReset:
                    digType = RemoteReset;
                    break;
                case DigitalInputEnum.Tariff:
                    digType = Tariff;
                    break;
                case DigitalInputEnum.Inhibit:
                    digType = Inhibit;
                    break;
                case DigitalInputEnum.DualSettings:
                    digType = DualSettings;
                    break;
            }

            return digType;
        }
    }
}

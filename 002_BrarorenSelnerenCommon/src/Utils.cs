/*
 * Static helpers shared across the application: resource and per-user log paths, culture-aware
 * number parsing and formatting, tolerance-based comparison of doubles, conversion between binary
 * strings and BigInteger, and rendering of response dictionaries as text. Every parsing helper
 * first passes its input through ReplaceCurrentSeparatorWithCultureSeparator and then parses with
 * the current culture, so "1.5" and "1,5" read the same. FormatGetDataRes delegates each entry to
 * the private FormatObject.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using System.Threading;

namespace Braroren.Selneren.Common
{
    public static class Utils
    {
        private const string ComaSeparator = ",";
        private const string DotSeparator = ".";
        /// <summary>
        /// CompareDouble and IsDoubleEquals share this tolerance, so IsDoubleEquals is true exactly
        /// when CompareDouble returns 0 for finite values.
        /// </summary>
        private const double DoubleTolerance = 0.000001;
        private const int DoubleDigitsTolerance = 6;
        /// <summary>
        /// Bundled resource files are resolved beside the application binaries.
        /// </summary>
        public static string RessourcesFolder
        {
            get
            { return Path.Join(AppContext.BaseDirectory, "Resources"); }
        }
        /// <summary>
        /// Per-user writable data, including both log folders below, lives under
        /// LocalApplicationData rather than the install folder.
        /// </summary>
        public static string RessourcesLocalApplicationDataFolder
        {
            get
            {
                return Path.Join(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Braroren",
                    "Braroren Power setup");
            }
        }

        public static string DictFile
        {
            get
            { return Path.Join(RessourcesFolder, "dictionary.txt"); }
        }

        public static string RefinmentBasicFile
        {
            get
            { return Path.Join(RessourcesFolder, "refinement_p5plusBASIC.txt"); }
        }

        public static string RefinmentEnergyFile
        {
            get
            { return Path.Join(RessourcesFolder, "refinement_p5plusENERGY.txt"); }
        }

        public static string RefinmentMCCBFile
        {
            get
            { return Path.Join(RessourcesFolder, "refinement_MCCB.txt"); }
        }

        public static string LogsFolder
        {
            get
            { return Path.Join(RessourcesLocalApplicationDataFolder, "Logs"); }
        }

        public static string DeletedDeviceLogsFolder
        {
            get
            { return Path.Join(RessourcesLocalApplicationDataFolder, "Deleted device logs"); }
        }

        /// <summary>
        /// data must be a Dictionary&lt;string, object&gt;. Any other type, or any exception thrown
        /// while formatting, falls back to data.ToString().
        /// </summary>
        public static string FormatGetDataRes(object data)
        {
            try
            {
                var list = (Dictionary<string, object>)data;
                var sb = new StringBuilder();
                var sb2 = new StringBuilder();

                sb.Append("[\n");

                // Each pair becomes its own {...} object, separated by ",\n". Example: {a: 1, b:
                // "x"} gives "[\n{"a" : 1},\n{"b" : "x"}\n]".
                foreach (var item in list)
                {
                    if (sb2.Length > 0)
                    {
                        sb2.Append(",\n");
                    }
                    sb2.Append("{");
                    sb2.Append(FormatObject(item, "\""));
                    sb2.Append("}");
                }

                sb.Append(sb2.ToString());
                sb.Append("\n]");
                return sb.ToString();
            }
            catch
            {
                return data.ToString();
            }
        }

        /// <summary>
        /// Null, unparsable, NaN and infinite input all return 0, so a real zero can't be told
        /// apart from a failure; TryConvertToDouble reports that difference. Because both ',' and
        /// '.' become the decimal separator, "1,234.5" fails to parse and returns 0.
        /// </summary>
        public static double ConvertToDouble(string Value)
        {
            if (Value == null)
            {
                return 0;
            }

            Value = ReplaceCurrentSeparatorWithCultureSeparator(Value);
            if (!double.TryParse(Value, NumberStyles.Any, CultureInfo.CurrentCulture, out var val)
                || Double.IsNaN(val) || Double.IsInfinity(val))
            {
                return 0;
            }

            return val;
        }

        /// <summary>
        /// Example: 1.0000005 against 1.0 returns 0, while 1.00001 against 1.0 returns 1.
        /// </summary>
        public static int CompareDouble(double d1, double d2)
        {
            double diff = d1 - d2;

            if (Math.Abs(diff) < DoubleTolerance)
            {
                return 0;
            }
            return Math.Sign(diff);
        }

        public static double RoundDoubleValueWithSixDigitsTolerance(double valueToRound)
        {
            // Math.Round without a mode rounds exact midpoints to the even digit.
            return Math.Round(valueToRound, DoubleDigitsTolerance);
        }

        public static bool IsDoubleEquals(double d1, double d2)
        {
            if (Math.Abs(d1 - d2) < DoubleTolerance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bits are read most significant first, and any character other than '1' counts as 0, so
        /// "1a1" gives 5 and "" gives 0.
        /// </summary>
        public static BigInteger FromBinaryToBigInt(string value)
        {
            BigInteger ret = new BigInteger(0);
            foreach (char c in value)
            {
                ret <<= 1;
                ret += (c == '1') ? 1 : 0;
            }
            return ret;
        }

        public static string BigIntToBinaryString(this BigInteger bigint)
        {
            // ToByteArray returns little-endian two's complement, so the last byte is the most
            // significant one and is written first.
            byte[] bytes = bigint.ToByteArray();
            int idx = bytes.Length - 1;

            // Create a StringBuilder having appropriate capacity.
            StringBuilder base2 = new StringBuilder(bytes.Length * 8);

            // Convert first byte to binary.
            string binary = Convert.ToString(bytes[idx], 2);

            // Ensure leading zero exists if value is positive.
            if (binary[0] != '0' && bigint.Sign == 1)
            {
                // Example: 5 is the single byte 0x05, which gives "101" and becomes "0101". Zero
                // has sign 0 and stays "0". For 128 the top byte is 0x00, which already gives "0".
                base2.Append('0');
            }

            // Append binary string to StringBuilder.
            base2.Append(binary);

            // Convert remaining bytes adding leading zeros.
            for (idx--; idx >= 0; idx--)
            {
                // Lower bytes are padded to 8 bits so that each byte's digits keep their place. A
                // negative value comes out as its two's-complement pattern, for example -1 gives
                // "11111111", which FromBinaryToBigInt reads back as 255; only non-negative values
                // round-trip.
                base2.Append(Convert.ToString(bytes[idx], 2).PadLeft(8, '0'));
            }

            return base2.ToString();
        }

        /// <summary>
        /// Example: "abc" returns 0 with isNumber false, while "0" returns 0 with isNumber true.
        /// </summary>
        public static double TryConvertToDouble(string Value, out bool isNumber)
        {
            if (Value == null)
            {
                isNumber = false;
                return 0;
            }

            Value = ReplaceCurrentSeparatorWithCultureSeparator(Value);
            if (!double.TryParse(Value, NumberStyles.Any, CultureInfo.CurrentCulture, out var val)
                || Double.IsNaN(val) || Double.IsInfinity(val))
            {
                isNumber = false;
                return 0;
            }

            isNumber = true;
            return val;
        }

        /// <summary>
        /// Every ',' and '.' is replaced by the current thread culture's currency decimal
        /// separator. Example: "1.5" becomes "1,5" under a culture whose separator is ','. Null or
        /// empty input is returned unchanged.
        /// </summary>
        public static string ReplaceCurrentSeparatorWithCultureSeparator(this string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                if (value.Contains(ComaSeparator) || value.Contains(DotSeparator))
                {
                    var separator = Thread.CurrentThread.CurrentCulture.NumberFormat
                        .CurrencyDecimalSeparator;
                    value = value.Replace(ComaSeparator, separator);
                    value = value.Replace(DotSeparator, separator);
                }
            }

            return value;
        }

        /// <summary>
        /// Decimal has no NaN or infinity, so only a parse failure, including a value outside
        /// decimal's range, gives 0 with isNumber false.
        /// </summary>
        public static decimal TryConvertToDecimal(this string Value, out bool isNumber)
        {
            if (Value == null)
            {
                isNumber = false;
                return 0;
            }

            Value = ReplaceCurrentSeparatorWithCultureSeparator(Value);
            if (!decimal.TryParse(Value, NumberStyles.Any, CultureInfo.CurrentCulture, out var val))
            {
                isNumber = false;
                return 0;
            }

            isNumber = true;
            return val;
        }

        /// <summary>
        /// Builds a format such as "{0:0.00}" for decimalNumber 2; zero or a negative count gives
        /// "{0:0}". Invariant culture keeps '.' as the separator, so 3.14159m gives "3.14" with 2
        /// and "3" with 0.
        /// </summary>
        public static string ConvertToFractionalDigitValue(this decimal value, int decimalNumber)
        {
            string sfirst = "{0:0";
            string s = "";
            if (decimalNumber > 0)
            {
                s = s + ".";
                for (int i = 1; i <= decimalNumber; i++)
                {
                    s = s + "0";
                }
            }
            string ssecond = "}";

            string sformat = sfirst + s + ssecond;
            return String.Format(CultureInfo.InvariantCulture, sformat, value);
        }

        /// <summary>
        /// For a list value the elements are joined inside brackets, so key "v" with values 1 and 2
        /// gives "v" : [1, 2]. For other values, the quote character in {3} is added only when the
        /// value is a string.
        /// </summary>
        private static string FormatObject(object item, string propChar = "")
        {
            if (item is KeyValuePair<string, object>)
            {
                var it = (KeyValuePair<string, object>)item;
                if (it.Value is List<object>)
                {
                    var values = (List<object>)it.Value;
                    var sb = new StringBuilder();
                    foreach (var x in values)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }

                        sb.Append(string.Format("{0}", x));
                    }

                    var s = sb.ToString();
                    return string.Format("{0}{1}{0} : [{2}]", propChar, it.Key, s);
                }
                else
                {
                    return string.Format("{0}{1}{0} : {3}{2}{3}", propChar, it.Key, it.Value, it.Value is string ? propChar : "");
                }
            }
            else if (item is KeyValuePair<string, string>)
            {
                var it = (KeyValuePair<string, string>)item;
                return string.Format("{0}{1}{0} : {0}{2}{0}", propChar, it.Key, it.Value);
            }
            else
            {
                LogManager.GetCurrentClassLogger().Info("This case should never happen (Utils - FormatObject)");
                return item.ToString();
            }
        }

        /// <summary>
        /// Each value that is a List&lt;object&gt; is read as bytes and decoded as Windows-1252
        /// text, so 72 and 105 give "Hi". Any other value is copied unchanged. An element that
        /// Convert.ToByte can't handle, such as 300, throws and aborts the whole call.
        /// </summary>
        public static Dictionary<string, object> ConvertAsciiResponsesToStringIfSomeContained(Dictionary<string, object> responsesNotConverted)
        {
            Dictionary<string, object> responsesConverted = new Dictionary<string, object>();
            // GetEncoding("Windows-1252") needs the code-pages provider registered on .NET Core,
            // so registration comes before the loop.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            foreach (var response in responsesNotConverted)
            {
                string stringResponses = null;

                // Response not converted
                if (response.Value is List<object> availableBytes)
                {
                    List<byte> bytes = new List<byte>();
                    foreach (var b in availableBytes)
                    {
                        bytes.Add(Convert.ToByte(b));
                    }

                    stringResponses = Encoding.GetEncoding("Windows-1252").GetString(bytes.ToArray());
                }

                // An empty byte list decodes to "", so the original list is kept instead of an
                // empty string.
                if (String.IsNullOrEmpty(stringResponses))
                {
                    responsesConverted.Add(response.Key, response.Value);
                }
                else
                {
                    // Response converted
                    responsesConverted.Add(response.Key, stringResponses);
                }
            }

            return responsesConverted;
        }

        /// <summary>
        /// Null or empty input gives null. Text that doesn't parse is returned after separator
        /// replacement rather than as given. Otherwise one decimal with '.' is written, so "2,46"
        /// gives "2.5".
        /// </summary>
        public static string ConvertToOneFractionalDigitValue(string valueAsString)
        {
            if (!String.IsNullOrEmpty(valueAsString))
            {
                valueAsString = ReplaceCurrentSeparatorWithCultureSeparator(valueAsString);
                double value;
                if (!double.TryParse(valueAsString, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                {
                    return valueAsString;
                }

                return String.Format(CultureInfo.InvariantCulture, "{0:0.0}", value);
            }

            return null;
        }

        /// <summary>
        /// The rules match the one-digit version but with two decimals, so "3,14159" gives "3.14".
        /// </summary>
        public static string ConvertToTwoFractionalDigitValue(string valueAsString)
        {
            if (!string.IsNullOrEmpty(valueAsString))
            {
                valueAsString = ReplaceCurrentSeparatorWithCultureSeparator(valueAsString);
                double value;
                if (!double.TryParse(valueAsString, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                {
                    return valueAsString;
                }

                return String.Format(CultureInfo.InvariantCulture, "{0:0.00}", value);
            }

            return null;
        }
    }
}

/*
 * Parses text into ints, decimals, int lists and bytes, and renders bytes as hex text. The parse
 * methods fail in different ways: a BCLException, -1, null, a caller default or the library's own
 * exception. GetMask builds a shifted bit mask for a field inside a window of aNbByte bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibSolviZo.Helpers
{
	internal static class Convertor
	{
		public static List<int> ToListInt(string svalue, char separator)
		{
			var result = new List<int>();
			foreach (var i in svalue.Split(separator))
			{
				result.Add(Convert.ToInt32(i));
			}

			return result;
		}

		public static object ToNumber(string sValue)
		{
			// "N/A" passes through unchanged, so callers can get back a string, an int or a
			// decimal.
			if (sValue == "N/A")
			{
				return sValue;
			}

			try
			{
				// int is tried first, so "12" comes back as an int and only text such as "1.5" or
				// "1e3" falls through to decimal.
				if (int.TryParse(sValue, out var d))
					return d;
				if (decimal.TryParse(sValue, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, new System.Globalization.CultureInfo("en-EN"), out var f))
				{
					return f;
				}
				throw new Models.BCLException(string.Format("Unable to convert '{0}' to number", sValue));
			}
			catch
			{
				throw new Models.BCLException(string.Format("Unable to convert '{0}' to number", sValue));
			}
		}

		public static int ToInt(string sValue)
		{
			try
			{
				return Convert.ToInt32(sValue);
			}
			catch
			{
				return -1;
			}
		}

		public static decimal ToDecimal(string svalue)
		{
			var provider = new System.Globalization.CultureInfo("en-EN");
			return Convert.ToDecimal(svalue, provider);
		}

		public static decimal ToDecimal(string sValue, decimal dDefaultValue)
		{
			if (sValue == "N/A")
			{
				return dDefaultValue;
			}

			try
			{
				// Text that doesn't parse, such as "abc", gives dDefaultValue rather than an
				// exception.
				if (decimal.TryParse(sValue, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, new System.Globalization.CultureInfo("en-EN"), out var f))
				{
					return f;
				}

				return dDefaultValue;
			}
			catch
			{
				return decimal.Parse(sValue, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent,
					new System.Globalization.CultureInfo("en-EN"));
			}
		}

		public static string ByteArrayToString(this byte[] ba)
		{
			// Each byte becomes two lowercase hex digits with no separator, so {0x0A, 0xFF} gives
			// "0aff".
			var hex = new System.Text.StringBuilder(ba.Length * 2);
			foreach (var b in ba)
				hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		public static int? ConvertStringToInt(string sValue)
		{
			try
			{
				// Decimal is tried before hex, so "10" gives 10 and only text such as "ff" is read
				// as hex, giving 255; anything else gives null.
				if (int.TryParse(sValue, out var iVal))
					return iVal;
				return Convert.ToInt32(sValue, 16);
			}
			catch
			{
				return null;
			}
		}

		public static int? TryConvertToInt(string sValue)
		{
			try
			{
				return Convert.ToInt32(sValue);
			}
			catch
			{
				try
				{
					return Convert.ToInt32(sValue, 16);
				}
				catch
				{
					return null;
				}
			}
		}

		public static long GetMask(long aStartBit, long aStartByte, int aBitSize, long aNbByte)
		{
			// Bit positions count down from the top of the window. For aStartBit 2, aStartByte 0,
			// aBitSize 4 and aNbByte 1: totalSize 8, maskStartBit -2, maskEndBit 5 and realEndBit
			// 2, so 0xF shifted left by 2 gives 0x3C.
			var totalSize = (int)(aNbByte * 8);
			var maskStartBit = (8 * aStartByte) - aStartBit;
			var maskEndBit = ((totalSize - 1) + maskStartBit);
			var realEndBit = (maskEndBit - (aBitSize - 1));
			// A 64-bit field takes all ones directly, because C# masks a long shift count to its
			// low 6 bits and 1L << 64 would shift by 0.
			var mask = (ulong)(aBitSize == 64 ? ~0L : (1L << aBitSize) - 1);

			var result = (long)mask << (int)realEndBit;
			return result;
		}

		public static int ByteArrayToInt(this byte[] ba)
		{
			// Two bytes are read as a signed 16-bit value and sign-extended. Any other length is
			// read as the first four bytes in machine order.
			return ba.Count() == 2 ? BitConverter.ToInt16(ba, 0) : BitConverter.ToInt32(ba, 0);
		}

		public static byte[] getBytesFromString(this string value)
		{
			// Hex pairs are taken at even offsets, so "0aff" gives {0x0a, 0xff}. An odd length
			// makes the last Substring throw.
			return Enumerable.Range(0, value.Length)
					.Where(x => x % 2 == 0)
					.Select(x => Convert.ToByte(value.Substring(x, 2), 16))
					.ToArray();
		}

		public static List<byte> getListBytesFromString(string value)
		{
			return Enumerable.Range(0, value.Length)
					.Where(x => x % 2 == 0)
					.Select(x => Convert.ToByte(value.Substring(x, 2), 16)).ToList();
		}
	}
}

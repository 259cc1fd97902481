/*
 * Computes byte spans and masks for bit fields in a buffer, and renders buffers, dictionaries and
 * lists as text. GetNbBytes sizes a field from its bit size and bit position, GetStructFormat
 * picks a format of the kind StructConverter reads for that many bytes, and GetTypeFromFormat and
 * GetValueFromMask read back the value type and apply a mask. The remaining methods are
 * independent formatters and array helpers with no shared state.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;

namespace LibSolviZo.Helpers
{
	public static class Utils
	{
		/** 
		 * Get the number of byte for a given size and a given position
		 * 
		 * @param aSize the size in number of bit
		 * @param aStart the position in number of bit
		 */
		public static long GetNbBytes(long aSize, long aStart)
		{
			// The end bit is rounded up to a whole byte, then the bytes wholly before the start
			// are subtracted. aSize 12 and aStart 6 give 18/8 = 2, rounded up to 3, minus 0, so 3
			// bytes. aSize 8 and aStart 8 give 2 - 1 = 1.
			long iRes = ((aSize + aStart) / 8);
			if (((aSize + aStart) % 8) > 0)
				iRes++;
			return iRes - (aStart / 8);
		}

		public static string GetStructFormat(long aNbByte, string aType, bool aBigEndian = false)
		{
			// Little-endian "<" is the default. Any aType other than "signed" gives unsigned
			// letters, 5 or 6 bytes give "LH" whatever the sign, and more than 8 bytes leaves only
			// the marker.
			var strFormat = aBigEndian ? ">" : "<";

			if (aNbByte <= 1)
				strFormat += (aType == "signed" ? "b" : "B");
			else if (aNbByte <= 2)
				strFormat += (aType == "signed" ? "h" : "H");
			else if (aNbByte <= 4)
				strFormat += (aType == "signed" ? "l" : "L");
			else if (aNbByte <= 6)
				strFormat += "LH";
			else if (aNbByte <= 8)
				strFormat += (aType == "signed" ? "q" : "Q");

			return strFormat;
		}

		public static Type GetTypeFromFormat(string sFormat)
		{
			// The tests run in a fixed order and the first letter found wins, so "<LH" gives
			// ushort. A format with none of these letters gives object.
			if (sFormat.IndexOf("H") != -1)
				return typeof(ushort);
			else if (sFormat.IndexOf("h") != -1)
				return typeof(short);
			else if (sFormat.IndexOf("B") != -1)
				return typeof(byte);
			else if (sFormat.IndexOf("b") != -1)
				return typeof(sbyte);
			else if (sFormat.IndexOf("L") != -1)
				return typeof(uint);
			else if (sFormat.IndexOf("l") != -1)
				return typeof(int);
			else if (sFormat.IndexOf("Q") != -1)
				return typeof(ulong);
			else if (sFormat.IndexOf("q") != -1)
				return typeof(long);

			return typeof(Object);
		}

		public static Object GetValueFromMask(Object wVal, long iMask)
        {
			// Every case except ulong widens to long before masking, so the result is a boxed
			// long, sign-extended for negatives: (short)-1 with mask 0xFF gives 255. ulong gives a
			// boxed ulong, and any other type gives null.
			switch (wVal)
            {
                case ushort:
                    return (ushort)wVal & iMask;
                case short:
                    return (short)wVal & iMask;
                case uint:
                    return (uint)wVal & iMask;
                case int:
                    return (int)wVal & iMask;
                case ulong:
                    return (ulong)wVal & (ulong)iMask;
                case long:
                    return (long)wVal & iMask;
                case byte:
                    return (byte)wVal & iMask;
                case sbyte:
                    return (sbyte)wVal & iMask;
            }

			return null;
		}

		public static string SprintBuffer(byte [] aBuf)
		{
			var s = new StringBuilder();
			foreach (var value in aBuf)
			{
				if (s.Length > 0)
					s.Append(" ");

				// Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} renders as "0a ff".
				s.Append(value.ToString("X").PadLeft(2, '0').ToLower());
			}

			return s.ToString();
		}

		public static string SprintBuffer(List<byte> aBuf)
		{
			return SprintBuffer(aBuf.ToArray());
		}

		public static string SprintBuffer(IEnumerable<byte> aBuf)
		{
			return SprintBuffer(aBuf.ToList());
		}

		/// <summary>
		/// Format an hexa string  aBuf '04 08 08 05 5d 03 72 e8 '
		/// Display invalid character if provided
		/// </summary>
		public static string SprintBuffer(this string buf, int invalid_pos = -1)
		{
			byte[] byte_data = new byte[0];
			if (buf != null && buf.Length > 0)
            {
				byte_data = Convertor.getBytesFromString(buf);
			}

			List<string> res = new List<string>();
			foreach(var i in Enumerable.Range(0,byte_data.Length))
            {
				var str_format = byte_data[i].ToString("X");
				// The byte at invalid_pos is wrapped in markup and left uppercase and unpadded, so
				// 0x0A shows as **<color red>A</color>**. A value of -1 marks no byte.
				if (invalid_pos != -1 && invalid_pos == i)
				{
					res.Add(string.Format("**<color red>{0}</color>**", str_format));
				}
                else
                {
					res.Add(str_format.PadLeft(2, '0').ToLower());
				}

				// After every tenth byte a "\n" entry is added. Because Join puts spaces around
				// it, rows end with " \n" and the next row starts with a space, as does the whole
				// result; an empty input gives " ".
				if (i % 10 == 9)
                {
					res.Add("\n");
				}
            }

			return " " + string.Join(' ', res);
		}

		public static Dictionary<K, V> Merge<K, V>(IEnumerable<Dictionary<K, V>> dictionaries)
		{
			// When a key appears in several dictionaries, the value from the first dictionary
			// enumerated wins, because GroupBy keeps the source order.
			return dictionaries
				.SelectMany(dict => dict)
				.GroupBy(d => d.Key)
				.ToDictionary(x => x.Key, y => y.First().Value);
		}

        public static string RenderHexFormat(string value)
        {
            return "0x" + String.Format("{0:x}", value);
        }

        public static string RenderHexFormat(int value)
        {
            // The value is written in lowercase hex with no padding; a negative int shows its
            // two's-complement form, so -1 gives 0xffffffff.
            return "0x" + String.Format("{0:x}", value);
        }

        public static string RenderHexFormat(char value)
        {
            return "0x" + String.Format("{0:x}", (int)value);
        }

        private static string FormatObject(object item, string propChar = "")
        {
            // With propChar "'", an entry gives "'a' : 5", "'a' : 'x'" for a string value, or "'a'
            // : [1, 2]" for a List<object>; list contents are never quoted. Entries enumerated
            // from a Dictionary<string, object> take this first branch.
            if (item is KeyValuePair<string, object>)
            {
                var keyvalue = (KeyValuePair<string, object>)item;
                if (keyvalue.Value is List<object>)
                {
                    var Values = ((List<object>)keyvalue.Value);
                    var Values_str_builder = new StringBuilder();
                    foreach (var item_ in Values)
                    {
                        if (Values_str_builder.Length > 0)
                            Values_str_builder.Append(", ");
                        Values_str_builder.Append(String.Format("{0}", item_));
                    }
                    var str_values = Values_str_builder.ToString();
                    return String.Format("{0}{1}{0} : [{2}]", propChar, keyvalue.Key, str_values);
                }
                else
                {
                    return String.Format("{0}{1}{0} : {3}{2}{3}", propChar, keyvalue.Key, keyvalue.Value,
                        keyvalue.Value is string ? propChar : "");
                }
            }
            else if (item is KeyValuePair<string, string>)
            {
                var keyvalue = (KeyValuePair<string, string>)item;
                return String.Format("{0}{1}{0} : {0}{2}{0}", propChar, keyvalue.Key, keyvalue.Value);
            }

            return item.ToString();
        }

        public static string RenderDictionnaryValues(Dictionary<string, object> dict)
        {
            StringBuilder Values_str_builder = new StringBuilder();
            StringBuilder item_values = new StringBuilder();
            Values_str_builder.Append("{");
            // A null dict renders as "{}". Entries are unquoted and comma-joined, for example "{a
            // : 5,b : [1, 2]}".
            if (dict != null)
            {
                foreach (var item in dict)
                {
                    var current_val = item;
                    if (item_values.Length > 0)
                        item_values.Append(",");
                    item_values.Append(FormatObject(current_val));
                }
                Values_str_builder.Append(item_values.ToString());
            }
            Values_str_builder.Append("}");
            return Values_str_builder.ToString();
        }

        public static string FormatDictionary(Dictionary<string, object> data)
        {
            StringBuilder Values_str_builder = new StringBuilder();
            StringBuilder item_values = new StringBuilder();
            // Each entry sits on its own line, with keys and string values in single quotes, for
            // example "{\n'a' : 5,\n'b' : 'x'\n}".
            Values_str_builder.Append("{\n");
            foreach (var item in data)
            {
                if (item_values.Length > 0)
                    item_values.Append(",\n");
                item_values.Append(FormatObject(item, "'"));
            }
            Values_str_builder.Append(item_values.ToString());
            Values_str_builder.Append("\n}");
            return Values_str_builder.ToString();
        }

        public static string RenderListValues(List<int> list)
        {
            StringBuilder Values_str_builder = new StringBuilder();
            StringBuilder item_values = new StringBuilder();
            Values_str_builder.Append("{");
            // A null list renders as "{}", otherwise for example "{1,2,3}".
            if (list != null)
            {
                foreach (var item in list)
                {
                    if (item_values.Length > 0)
                        item_values.Append(",");
                    item_values.Append(Convert.ToString(item));
                }

                Values_str_builder.Append(item_values.ToString());
            }

            Values_str_builder.Append("}");
            return Values_str_builder.ToString();
        }

        public static byte[] GetSubArray(byte[] srceArray, int iStartPos, int iCount)
        {
            var byteArray = new byte[iCount];
            // A range that runs past the end of srceArray throws IndexOutOfRangeException.
            for (var i = 0; i < iCount; i++)
            {
                byteArray[i] = (byte)(srceArray[iStartPos + i]);
            }

            return byteArray;
        }

        public static byte[] GetSubArrayFromEnd(byte[] srceArray, int iStartPos)
        {
            if (iStartPos == srceArray.Length)
                return new byte[] { };

            // The result's length is the number of bytes from iStartPos to the end; a start equal
            // to the length returns an empty array early.
            var iCount = srceArray.Length - iStartPos;
            var byteArray = new byte[iCount];
            for (var i = 0; i < iCount; i++)
            {
                byteArray[i] = (byte)(srceArray[i]);
            }

            return byteArray;
        }

		/// <summary>
		/// Compare two byte arrays ; same lenght + each element is egual
		/// </summary>
		public static bool CompareByteArray(byte[] array1, byte[] array2)
		{
			if (array1.Length != array2.Length)
			{
				return false;
			}

			for (int i = 0; i < array1.Length; i++)
			{
				if (array1[i] != array2[i])
				{
					return false;
				}
			}

			return true;
		}

        public static List<Tuple<long?, int>> Zip(List<int> l1, List<int> l2)
        {
            try
            {
				List<Tuple<long?, int>> result = new List<Tuple<long?, int>>();
				int idx = 0;
				// Each l1 item is paired with the l2 item at the same index as (l2 value, l1
				// value). A shorter l2 puts null in the first slot, and extra l2 items are
				// dropped: l1 {5, 6} with l2 {1} gives (1, 5) and (null, 6).
				foreach (int reg in l1)
                {
					if (idx < l2.Count)
						 result.Add(new Tuple<long?, int>(l2[idx], reg));
                    else 
						 result.Add(new Tuple<long?, int>(null, reg));
					idx++;
				}
				return result;

			}
			catch (Exception e)
            {
                throw e;
            }
        }
	}
}

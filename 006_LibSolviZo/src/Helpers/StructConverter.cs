/*
 * Converts between typed integers and byte arrays under a format string made of an optional "<" or
 * ">" marker followed by one letter per field. Pack reads the marker, has castItemsForFormat
 * convert each item to the type its letter names, and turns each into bytes with
 * TypeAgnosticGetBytes. It reverses those bytes when the marker's order differs from the
 * machine's, and builds a recovery format from the types it actually wrote. Unpack validates the
 * letters and the buffer length, then slices the buffer field by field, reverses each slice for
 * ">" on a little-endian machine, and decodes it with BitConverter. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibSolviZo.Helpers
{
    public static class StructConverter
    {
        #region Private functions
        /// <summary>
        /// Returns the item's bytes in machine order, sized by its runtime type. Any type other
        /// than the eight integer types gives null.
        /// </summary>
        private static byte[] TypeAgnosticGetBytes(object o)
        {
            byte[] buffer = null;

            // These tests aren't chained with else, but the types exclude one another, so at most
            // one branch sets buffer.
            if (o is int)
            {
                buffer = BitConverter.GetBytes((int)o);
            }

            if (o is uint)
            {
                buffer = BitConverter.GetBytes((uint)o);
            }

            if (o is long)
            {
                buffer = BitConverter.GetBytes((long)o);
            }

            if (o is ulong)
            {
                buffer = BitConverter.GetBytes((ulong)o);
            }

            if (o is short)
            {
                buffer = BitConverter.GetBytes((short)o);
            }

            if (o is ushort)
            {
                buffer = BitConverter.GetBytes((ushort)o);
            }

            // An sbyte is unboxed as sbyte and then stored as its raw byte.
            if (o is byte || o is sbyte)
            {
                buffer = new[] { o is sbyte ? unchecked((byte)(sbyte)o) : (byte)o };
            }

            return buffer;
        }

        private static string GetFormatSpecifierFor(object o)
        {
            // Maps the runtime type back to its letter, so the recovery format names what was
            // actually written. The order of the tests doesn't matter, because each boxed value
            // has exactly one of these types.
            if (o is int)
                return "i";
            else if (o is uint)
                return "I";
            else if (o is long)
                return "q";
            else if (o is ulong)
                return "Q";
            else if (o is short)
                return "h";
            else if (o is ushort)
                return "H";
            else if (o is byte)
                return "B";
            else if (o is sbyte)
                return "b";
            else
                throw new ArgumentException("Unsupported object type found");
        }

        /// <summary>
        /// Returns true for "&lt;" and false for "&gt;"; a format without a marker gives the
        /// machine's own order, true on a little-endian machine.
        /// </summary>
        private static bool parseFormatEndianType(string fmt)
        {
            if (fmt.Length < 1)
                throw new ArgumentException("Format string cannot be empty.");

            var bFlipEndianness = BitConverter.IsLittleEndian;
            // Only the first character is examined; a letter there leaves the machine's own order
            // in place.
            if (fmt.Substring(0, 1) == "<")
            {
                bFlipEndianness = true;
            }
            else if (fmt.Substring(0, 1) == ">")
            {
                bFlipEndianness = false;
            }

            return bFlipEndianness;
        }

        private static object[] castItemsForFormat(string fmt, object[] bytes)
        {
            if (fmt.Length < 1)
                throw new ArgumentException("Format string cannot be empty.");
            // The marker is stripped, so each remaining character stands for one item.
            if (fmt.Substring(0, 1) == "<" ||
                fmt.Substring(0, 1) == ">")
            {
                fmt = fmt.Substring(1);
            }

            // This pass throws on any character outside its table before any item is converted.
            var nExpectedLength = 0;
            // determine expected array length
            foreach (var character in fmt.ToCharArray())
            {
                System.Diagnostics.Debug.WriteLine("  Format character found: {0}", character);
                switch (character)
                {
                    case 'q':
                    case 'Q':
                    case 'd':
                        nExpectedLength += 8;
                        break;
                    case 'l':
                    case 'L':
                    case 'i':
                    case 'I':
                        nExpectedLength += 4;
                        break;
                    case 'h':
                    case 'H':
                        nExpectedLength += 2;
                        break;
                    case 'b':
                    case 'B':
                    case 'x':
                        nExpectedLength++;
                        break;
                    default:
                        throw new ArgumentException("Invalid character found in format string.");
                }
            }

            var objectsList = new List<object>();

            // process items
            System.Diagnostics.Debug.WriteLine("Processing byte array...");
            // nCounter indexes items by format position, so every letter, 'x' included, takes one
            // item slot. items must have at least as many entries as the format has letters; extra
            // items are ignored.
            var nCounter = 0;
            var char_data = fmt.ToCharArray();
            foreach (var character in char_data)
            {
                // Each Convert call throws OverflowException when an item doesn't fit the letter's
                // type, for example 300 for 'B' or -1 for 'H'. A string item is parsed as a
                // number.
                switch (character)
                {
                    case 'q':
                        objectsList.Add((Int64)Convert.ToInt64(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added signed 64-bit integer.");
                        break;
                    case 'Q':
                        objectsList.Add((UInt64)Convert.ToUInt64(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added unsigned 64-bit integer.");
                        break;
                    case 'i':
                    case 'l':
                        objectsList.Add((Int32)Convert.ToInt32(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added signed 32-bit integer.");
                        break;
                    case 'I':
                    case 'L':
                        objectsList.Add((UInt32)Convert.ToUInt32(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added unsignedsigned 32-bit integer.");
                        break;
                    case 'h':
                        objectsList.Add((Int16)Convert.ToInt16(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added signed 16-bit integer.");
                        break;
                    case 'H':
                        objectsList.Add((UInt16)Convert.ToUInt16(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added unsigned 16-bit integer.");
                        break;
                    case 'b':
                        // 'b' is converted to sbyte, so a negative item is kept.
                        objectsList.Add((sbyte)Convert.ToSByte(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added signed byte");
                        break;
                    case 'B':
                        objectsList.Add((byte)Convert.ToByte(bytes[nCounter]));
                        System.Diagnostics.Debug.WriteLine("  Added unsigned byte");
                        break;
                    case 'x':
                        // The item in this slot is ignored; padding always contributes a zero
                        // byte.
                        objectsList.Add((byte)0);
                        System.Diagnostics.Debug.WriteLine("  Ignoring a byte");
                        break;// padding, written as a zero byte
                    default:
                        throw new ArgumentException("You should not be here.");
                }

                nCounter++;
            }

            return objectsList.ToArray();
        }

        #endregion

        public static object[] Unpack(string fmt, List<byte> bytes, long iStartByte)
        {
            // The list is copied to an array so the array overload can apply the start offset.
            return Unpack(fmt, bytes.ToArray(), iStartByte);
        }

        public static object[] Unpack(string fmt, byte[] bytes, long iStartByte)
        {
            // Bytes before iStartByte are dropped. A start past the end leaves an empty array,
            // which every non-empty format then rejects in the length check.
            var newByteList = new List<byte>();
            var byteCnt = 0;
            foreach (var byte_ in bytes)
            {
                if (byteCnt >= iStartByte)
                {
                    newByteList.Add(byte_);
                }

                byteCnt++;
            }

            return Unpack(fmt, newByteList.ToArray());
        }

        public static object[] Unpack(string fmt, byte[] bytes)
        {
            System.Diagnostics.Debug.WriteLine("Format string is length {0}, {1} bytes provided.", fmt.Length, bytes.Length);

            if (fmt.Length < 1)
                throw new ArgumentException("Format string cannot be empty.");

            // Only ">" on a little-endian machine sets the flip. The marker is removed in both
            // branches so the letter loops see only field letters.
            var bFlipEndianness = false;
            if (fmt.Substring(0, 1) == "<")
            {
                System.Diagnostics.Debug.WriteLine("  Endian marker found: little endian");
                if (!BitConverter.IsLittleEndian)
                    bFlipEndianness = false;
                fmt = fmt.Substring(1);
            }
            else if (fmt.Substring(0, 1) == ">")
            {
                System.Diagnostics.Debug.WriteLine("  Endian marker found: big endian");
                if (BitConverter.IsLittleEndian)
                    bFlipEndianness = true;
                fmt = fmt.Substring(1);
            }

            // In this method 'i' and 'I' count as 4 bytes and are read as 32-bit values, as in Pack.
            var nExpectedLength = 0;
            // determine expected array length
            foreach (var character in fmt.ToCharArray())
            {
                System.Diagnostics.Debug.WriteLine("  Format character found: {0}", character);
                switch (character)
                {
                    case 'q':
                    case 'Q':
                        nExpectedLength += 8;
                        break;
                    case 'l':
                    case 'L':
                    case 'i':
                    case 'I':
                        nExpectedLength += 4;
                        break;
                    case 'h':
                    case 'H':
                        nExpectedLength += 2;
                        break;
                    case 'b':
                    case 'B':
                    case 'x':
                        nExpectedLength++;
                        break;
                    default:
                        throw new ArgumentException("Invalid character found in format string.");
                }
            }

            System.Diagnostics.Debug.WriteLine("Endianness will {0}be flipped.", (object)(bFlipEndianness ? "" : "NOT "));
            System.Diagnostics.Debug.WriteLine("The byte array is expected to be {0} bytes long.", nExpectedLength);
            // Only a shorter buffer throws; trailing bytes beyond the format are ignored. For
            // example, "<hB" needs at least 3 bytes.
            if (bytes.Length < nExpectedLength)
                throw new ArgumentException("The number of bytes provided does not match the total length of the format string.");
            var objectsList = new List<object>();

            // process items
            System.Diagnostics.Debug.WriteLine("Processing byte array...");
            // Each format character is decoded in turn from its own bytes.
            var nOffset = 0;
            foreach (char character in fmt)
            {
                object o = null;
                // BitConverter reads from the start of this slice, which holds only this field's bytes.
                var nSize = "qQ".IndexOf(character) >= 0 ? 8 : "lLiI".IndexOf(character) >= 0 ? 4 : "hH".IndexOf(character) >= 0 ? 2 : 1;
                // Every one-byte letter, 'x' included, gets size 1, which matches the length pass.
                var range_bytes = bytes.Skip(nOffset).Take(nSize).ToArray();
                // Example on a little-endian machine: ">H" with bytes {0x01, 0x02} takes the slice
                // {0x01, 0x02}, reverses it to {0x02, 0x01}, and ToUInt16 gives 0x0102 = 258.
                if (bFlipEndianness)
                    range_bytes = range_bytes.Reverse<byte>().ToArray<byte>();
                // The offset advances even for padding, so an 'x' still skips its byte.
                nOffset += nSize;
                switch (character)
                {
                    case 'q':
                        o = BitConverter.ToInt64(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added signed 64-bit integer.");
                        break;
                    case 'Q':
                        o = BitConverter.ToUInt64(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added unsigned 64-bit integer.");
                        break;
                    case 'l':
                        o = BitConverter.ToInt32(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added signed 32-bit integer.");
                        break;
                    case 'L':
                        o = BitConverter.ToUInt32(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added unsignedsigned 32-bit integer.");
                        break;
                    case 'i':
                        o = BitConverter.ToInt32(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added signed 32-bit integer.");
                        break;
                    case 'I':
                        o = BitConverter.ToUInt32(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added unsignedsigned 32-bit integer.");
                        break;
                    case 'h':
                        o = BitConverter.ToInt16(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added signed 16-bit integer.");
                        break;
                    case 'H':
                        o = BitConverter.ToUInt16(range_bytes, 0);
                        System.Diagnostics.Debug.WriteLine("  Added unsigned 16-bit integer.");
                        break;
                    case 'b':
                        // 'b' gives a signed byte.
                        o = (sbyte)range_bytes[0];
                        System.Diagnostics.Debug.WriteLine("  Added signed byte");
                        break;
                    case 'B':
                        o = (byte)range_bytes[0];
                        System.Diagnostics.Debug.WriteLine("  Added unsigned byte");
                        break;
                    case 'x':
                        System.Diagnostics.Debug.WriteLine("  Ignoring a byte");
                        break;// do nothing with this byte, it is padding
                    default:
                        throw new ArgumentException("You should not be here.");
                }

                // 'x' leaves o null, so the result has one entry per letter, with null at padding
                // positions, and result indexes match format positions.
                objectsList.Add(o);
            }

            return objectsList.ToArray();
        }

        public static byte[] Pack(string format, object[] items, out string NeededFormatStringToRecover)
        {
            // Example on a little-endian machine: Pack(">H", {258}) casts 258 to UInt16, GetBytes
            // gives {0x02, 0x01}, the reverse gives {0x01, 0x02}, and the recovery format is ">H".
            var objs = new List<byte>();
            var bFlipEndianness = parseFormatEndianType(format);
            // Bytes are reversed when the marker's endianness differs from the machine's. "<" is
            // true, ">" is false and no marker is the machine's own, so on a little-endian machine
            // only ">" reverses.
            var bNeedAlterEndianness = bFlipEndianness != BitConverter.IsLittleEndian;

            // Without a marker the bytes keep the machine's order, which the recovery format names.
            var resultingFmt = (bFlipEndianness ? "<" : ">");
            // All items are cast before any bytes are produced, so a bad letter or an out-of-range
            // item throws before any output exists.
            object[] castedItems = castItemsForFormat(format, items);
            foreach (var o in castedItems)
            {
                var thisObject = TypeAgnosticGetBytes(o);
                if (bNeedAlterEndianness == true)
                {
                    thisObject = thisObject.Reverse<byte>().ToArray<byte>();
                }

                // The letter comes from the cast type, not the format, so 'l' is reported as "i"
                // and 'x' as "B"; "<lx" therefore recovers as "<iB".
                resultingFmt += GetFormatSpecifierFor(o);
                objs.AddRange(thisObject);
            }

            NeededFormatStringToRecover = resultingFmt;

            return objs.ToArray();
        }

        public static byte[] Pack(object[] items)
        {
            string sRes = "";
            // With ">H", only the first item is packed, as a big-endian unsigned 16-bit value. An
            // empty array throws when that first slot is read.
            return Pack(">H", items, out sRes);
        }

        public static byte[] Pack(string format, object[] items)
        {
            string sRes = "";
            return Pack(format, items, out sRes);
        }

        public static byte[] PackSingle(string format, object item)
        {
            string sRes = "";
            var item_l = new object[] { item };
            // A format with more than one letter reads past this single-item array and throws.
            return Pack(format, item_l, out sRes);
        }
    }
}

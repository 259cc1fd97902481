/*
 * Converts between any enum T and a decimal that carries its integer value.
 */
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class GenericEnumConverter<T> where T : struct, IConvertible
    {
        public static T ConvertToEnum(object valueToConvert)
        {
            // Only a boxed decimal is accepted; an int or a string throws
            // ArgumentOutOfRangeException.
            if (valueToConvert is decimal decimalNumber)
            {
                Type type = typeof(T);
                if (!type.IsEnum)
                {
                    throw new Exception("T must be an Enumeration type.");
                }

                // Fractions round to even (2.5 gives 2), and numbers that name no member still
                // become a T.
                return (T)Enum.ToObject(type, Convert.ToInt32(decimalNumber));
            }

            throw new ArgumentOutOfRangeException(nameof(valueToConvert), valueToConvert, null);
        }

        public static decimal ConvertToString(T valueToConvert)
        {
            return Convert.ToInt32(valueToConvert);
        }
    }
}

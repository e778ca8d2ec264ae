/*
 * Provides a string converter for each built-in scalar type, plus helpers that join and split
 * separated lists. Each converter class is tagged with ValueStringConverterAttribute naming the
 * type it handles. The list helpers pass every element through ValueStringConverter. Float, double
 * and decimal use the invariant culture, and float and double also use the "R" round-trip format,
 * so written text parses back to the same value. The integer converters use the current culture's
 * default formatting and parsing.
 */
using System;
using System.Globalization;

// the value string converters

namespace TypeUtilities
{
    /// <summary>
    /// Allows to convert a list of values to string and vice-versa.
    /// </summary>
    public class ListConversionHelper
    {
        /// <summary>
        /// Converts a list of values to string
        /// </summary>
        public static string ValuesListToString<T>(char separator, params T[] values)
        {
            // For values whose converted strings are "1.5" and "2" with separator ',', the result
            // is "1.5,2".
            var strings = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                strings[i] = ValueStringConverter.ConvertToString(values[i]);
            }
            return String.Join(separator.ToString(), strings);
        }

        /// <summary>
        /// Converts a string to a list of values 
        /// </summary>
        public static T[] StringToValuesList<T>(char separator, string data)
        {
            // A null or empty string yields an empty array rather than one empty token.
            if (String.IsNullOrEmpty(data)) return new T[0];
            // Tokens are not trimmed, so "1,,2" gives three tokens and the empty middle one is
            // passed to the converter as is.
            var tokens = data.Split(new char[] { separator });
            var result = new T[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                result[i] = ValueStringConverter.ConvertFromString<T>(tokens[i]);
            }
            return result;
        }
    }

    /// <summary>
    /// Handles byte value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(byte))]
    class ByteStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            // byte.Parse throws OverflowException for numbers outside 0 to 255 and FormatException
            // for non-numeric text.
            return byte.Parse(data);
        }
    }

    /// <summary>
    /// Handles char value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(char))]
    class CharStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            // Only the first character is kept and any further ones are ignored. An empty string
            // throws IndexOutOfRangeException.
            return data[0];
        }
    }

    /// <summary>
    /// Handles decimal value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(decimal))]
    class DecimalStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            // Decimal needs no "R" specifier because its default formatting already keeps every
            // stored digit.
            return ((decimal)value).ToString(CultureInfo.InvariantCulture);
        }

        public object ConvertFromString(Type type, string data)
        {
            return decimal.Parse(data, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Handles double value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(double))]
    class DoubleStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            // "R" ensures double.Parse in ConvertFromString recovers the exact same value.
            return ((double)value).ToString("R", CultureInfo.InvariantCulture);
        }

        public object ConvertFromString(Type type, string data)
        {
            return double.Parse(data, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Handles enum value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Enum))]
    class EnumStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            // The converter is registered under System.Enum, so the concrete enum type comes from
            // the type argument. The parse is case-sensitive and accepts member names, numeric
            // strings and comma-separated flag lists.
            return Enum.Parse(type, data, false);
        }
    }

    /// <summary>
    /// Handles Guid value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Guid))]
    class GuidStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            // The Guid constructor accepts the usual hyphenated, braced or plain 32-digit forms
            // and throws FormatException for anything else.
            return new Guid(data);
        }
    }

    /// <summary>
    /// Handles Int16 value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Int16))]
    class Int16StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            // Values outside -32768 to 32767 throw OverflowException.
            return Int16.Parse(data);
        }
    }

    /// <summary>
    /// Handles Int32 value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Int32))]
    class Int32StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            return Int32.Parse(data);
        }
    }

    /// <summary>
    /// Handles Int64 value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Int64))]
    class Int64StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            return Int64.Parse(data);
        }
    }

    /// <summary>
    /// Handles Single value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Single))]
    class SingleStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            // The same round-trip reasoning as for double, applied to single precision.
            return ((float)value).ToString("R", CultureInfo.InvariantCulture);
        }

        public object ConvertFromString(Type type, string data)
        {
            return float.Parse(data, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Handles string value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(String))]
    class StringStringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            // The text passes through with no escaping or quoting in either direction.
            return (string)value;
        }

        public object ConvertFromString(Type type, string data)
        {
            return data;
        }
    }

    /// <summary>
    /// Handles UInt16 value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(UInt16))]
    class UInt16StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            // Unsigned parsing throws OverflowException for negative numbers such as "-1".
            return UInt16.Parse(data);
        }
    }

    /// <summary>
    /// Handles UInt32 value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(UInt32))]
    class UInt32StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            return UInt32.Parse(data);
        }
    }

    /// <summary>
    /// Handles UInt64 value string conversion.
    /// </summary>
    [ValueStringConverterAttribute(typeof(UInt64))]
    class UInt64StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            return value.ToString();
        }

        public object ConvertFromString(Type type, string data)
        {
            return UInt64.Parse(data);
        }
    }
}

/*
 * Two string converters, each marked with the value type it handles: booleans as "True"/"False"
 * text and byte arrays as Base64.
 */
using System;

namespace TypeUtilities
{

    [ValueStringConverter(typeof(bool))]
    class BooleanStringConverter : IValueStringConverter
    {
        #region IValueConverter Members

        public string ConvertToString(object value)
        {
            return ((bool)value) ? "True" : "False";
        }

        public object ConvertFromString(Type type, string data)
        {
            // Parsing ignores case, so "TRUE" and "false" both work, and any other text throws.
            string strData = data.ToLower();
            if (strData == "false")
                return false;
            else if (strData == "true")
                return true;
            else
                throw new Exception(string.Format("Cannot convert string \"{0}\" to a value of type {1}.", data, typeof(bool)));
        }

        #endregion
    }

    [ValueStringConverter(typeof(byte[]))]
    class ByteArrayStringConverter : IValueStringConverter
    {
        #region IValueConverter Members

        public string ConvertToString(object value)
        {
            return Convert.ToBase64String((byte[])value);
        }

        public object ConvertFromString(Type type, string data)
        {
            // The type argument is not used; invalid Base64 makes Convert.FromBase64String throw
            // FormatException.
            return Convert.FromBase64String(data);
        }

        #endregion

    }
}

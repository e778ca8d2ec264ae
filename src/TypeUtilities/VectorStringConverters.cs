using TypeUtilities;
using UnityEngine;
using System;

// the value string converters

namespace TypeUtilities
{
    /// <summary>
    /// Performs value to string and string to value conversions for type Vector2.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Vector2))]
    class Vector2StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            var v = (Vector2)value;
            // Components are converted one by one and joined with commas, so their text must not
            // contain a comma.
            return ListConversionHelper.ValuesListToString(',', v.x, v.y);
        }

        public object ConvertFromString(Type type, string data)
        {
            // Exactly two components are required, so an empty string, which yields zero tokens,
            // is rejected. "1,2" splits into the tokens "1" and "2".
            var sa = ListConversionHelper.StringToValuesList<float>(',', data);
            if (sa.Length == 2)
                return new Vector2(sa[0], sa[1]);
            throw new Exception(string.Format("Cannot convert string \"{0}\" to a value of type {1}.", data, type.FullName));
        }
    }

    /// <summary>
    /// Performs value to string and string to value conversions for type Vector3.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Vector3))]
    class Vector3StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            var v = (Vector3)value;
            return ListConversionHelper.ValuesListToString(',', v.x, v.y, v.z);
        }

        public object ConvertFromString(Type type, string data)
        {
            var sa = ListConversionHelper.StringToValuesList<float>(',', data);
            // Three components are required; "1,2" or "1,2,3,4" throws.
            if (sa.Length == 3)
                return new Vector3(sa[0], sa[1], sa[2]);
            throw new Exception(string.Format("Cannot convert string \"{0}\" to a value of type {1}.", data, type.FullName));
        }
    }

    /// <summary>
    /// Performs value to string and string to value conversions for type Vector4.
    /// </summary>
    [ValueStringConverterAttribute(typeof(Vector4))]
    class Vector4StringConverter : IValueStringConverter
    {
        public string ConvertToString(object value)
        {
            var v = (Vector4)value;
            return ListConversionHelper.ValuesListToString(',', v.x, v.y, v.z, v.w);
        }

        public object ConvertFromString(Type type, string data)
        {
            var sa = ListConversionHelper.StringToValuesList<float>(',', data);
            // Four components are required, read in x, y, z, w order.
            if (sa.Length == 4)
                return new Vector4(sa[0], sa[1], sa[2], sa[3]);
            throw new Exception(String.Format("Cannot convert string \"{0}\" to a value of type {1}.", data, type.FullName));
        }
    }
}

using System;

namespace TypeUtilities
{
    /// <summary>
    /// Converts values of one type to text and back. Implementations are found through
    /// ValueStringConverterAttribute by ValueStringConverter.
    /// </summary>
    public interface IValueStringConverter
    {
        string ConvertToString(object value);

        /// <summary>
        /// type is the exact type wanted; a converter registered for several types, such as the
        /// one for Enum, needs it.
        /// </summary>
        object ConvertFromString(Type type, string data);
    }
}

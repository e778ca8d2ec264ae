using System;

namespace TypeUtilities
{
    /// <summary>
    /// Allows to attach converters to types at compile time
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ValueStringConverterAttribute : Attribute
    {
        /// <summary>
        /// The type whose values the marked class converts. AllowMultiple lets one class be
        /// registered for several types.
        /// </summary>
        public Type Type;

        public ValueStringConverterAttribute(Type type)
        {
            this.Type = type;
        }
    }
}

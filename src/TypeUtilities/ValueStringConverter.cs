using System;
using System.Collections.Generic;
using System.Reflection;

namespace TypeUtilities
{
    /// <summary>
    /// Converts values to text and back with the IValueStringConverter whose class carries
    /// [ValueStringConverter(typeof(X))] for the value's type. Converter classes are looked up in
    /// this assembly first and then in the assemblies registered with TypeCache; one instance of
    /// each is kept. Every enum type uses the converter registered for System.Enum.
    /// </summary>
    public static class ValueStringConverter
    {
        private static Dictionary<Type, IValueStringConverter> mConverters = new Dictionary<Type, IValueStringConverter>();
        private static Dictionary<Assembly, bool> mScannedAssemblies = new Dictionary<Assembly, bool>();
        private static object mLock = new object();

        public static string ConvertToString(object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            return GetConverter(value.GetType()).ConvertToString(value);
        }

        public static object ConvertFromString(Type type, string data)
        {
            return GetConverter(type).ConvertFromString(type, data);
        }

        public static T ConvertFromString<T>(string data)
        {
            return (T)ConvertFromString(typeof(T), data);
        }

        /// <summary>
        /// Throws InvalidOperationException when no converter is registered for the type.
        /// </summary>
        private static IValueStringConverter GetConverter(Type type)
        {
            Type key = type.IsEnum ? typeof(Enum) : type;
            lock (mLock)
            {
                IValueStringConverter converter;
                if (mConverters.TryGetValue(key, out converter))
                    return converter;

                // Assemblies added to TypeCache after an earlier lookup are scanned on the next
                // miss.
                ScanAssembly(typeof(ValueStringConverter).Assembly);
                if (!mConverters.TryGetValue(key, out converter))
                {
                    foreach (Assembly assembly in new List<Assembly>(TypeCache.Assemblies))
                        ScanAssembly(assembly);

                    if (!mConverters.TryGetValue(key, out converter))
                        throw new InvalidOperationException(string.Format("No value string converter is registered for type {0}.", type.FullName));
                }
                return converter;
            }
        }

        private static void ScanAssembly(Assembly assembly)
        {
            if (mScannedAssemblies.ContainsKey(assembly))
                return;
            mScannedAssemblies.Add(assembly, true);

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The types that did load are still usable; the others are null.
                types = e.Types;
            }

            foreach (Type t in types)
            {
                if (t == null || t.IsAbstract || !typeof(IValueStringConverter).IsAssignableFrom(t))
                    continue;

                object[] attributes = t.GetCustomAttributes(typeof(ValueStringConverterAttribute), false);
                if (attributes.Length == 0)
                    continue;

                IValueStringConverter instance = (IValueStringConverter)Activator.CreateInstance(t, true);
                foreach (ValueStringConverterAttribute attribute in attributes)
                {
                    // The first converter found for a type is kept.
                    if (!mConverters.ContainsKey(attribute.Type))
                        mConverters.Add(attribute.Type, instance);
                }
            }
        }
    }
}

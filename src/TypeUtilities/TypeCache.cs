/*
 * Resolves type names to Type objects by searching the registered assemblies in turn and caching
 * each successful match. Assemblies must be registered through AddAssembly or AddAssemblies before
 * FindType can return their types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TypeUtilities
{
    /// <summary>
    /// Stores a cache of type instances by name
    /// </summary>
    public static class TypeCache
    {
        /// <summary>
        /// Holds successful lookups only.
        /// </summary>
        private static Dictionary<string, Type> m_typesByName;
        /// <summary>
        /// Only the keys matter; the dictionary acts as a set of registered assemblies.
        /// </summary>
        private static Dictionary<Assembly, bool> m_assemblies;

        static TypeCache()
        {
            m_typesByName = new Dictionary<string, Type>();
            m_assemblies = new Dictionary<Assembly, bool>();
        }

        public static ICollection<Assembly> Assemblies
        {
            get { return m_assemblies.Keys; }
        }

        public static void AddAssembly(Assembly assembly)
        {
            // Adding the same assembly again does nothing.
            if (m_assemblies.ContainsKey(assembly))
                return;
            m_assemblies.Add(assembly, true);
        }

        public static void AddAssemblies(IEnumerable<Assembly> assemblies)
        {
            foreach (Assembly assembly in assemblies)
                AddAssembly(assembly);
        }

        public static Type FindType(string typeName, bool throwOnError)
        {
            Type type = null;
            if (!m_typesByName.TryGetValue(typeName, out type))
            {
                // The first assembly in the dictionary's enumeration that defines the name wins.
                foreach (Assembly assembly in m_assemblies.Keys)
                {
                    type = assembly.GetType(typeName, false);
                    if (type != null)
                        break;
                }
                if (type == null)
                {
                    if (throwOnError)
                        throw new Exception(string.Format("Required type \"{0}\" not found in any of the known assemblies.", typeName));
                    // Failures are not cached, so a retry after registering another assembly can
                    // still succeed.
                    return null;
                }
                m_typesByName.Add(typeName, type);
            }
            return type;
        }
    }
}

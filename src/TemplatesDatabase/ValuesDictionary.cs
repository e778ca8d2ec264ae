using System;
using System.Collections.Generic;
using System.Xml.Linq;
using TypeUtilities;

namespace TemplatesDatabase
{
    /// <summary>
    /// Stores a list of named values of all supported types. This class
    /// is at the foundation of the database architecture.
    /// </summary>
    public class ValuesDictionary
    {
        /// <summary>
        /// Capacity must stay a power of two, because slots are chosen by masking the hash with
        /// capacity - 1. For example, 8 slots give mask 7.
        /// </summary>
        const int m_initialCapacity = 8;
        int m_count = 0;
        string[] m_keys = new string[m_initialCapacity];
        object[] m_values = new object[m_initialCapacity];
        /// <summary>
        /// Slot of each entry in insertion order: m_indices[i] is where the i-th added key lives.
        /// The indexer and the enumerators read through it.
        /// </summary>
        int[] m_indices = new int[m_initialCapacity];
        int m_mask = m_initialCapacity - 1;

        /// <summary>
        /// Gets the number of values in the dictionary
        /// </summary>
        public int Count
        {
            get { return m_count; }
        }

        /// <summary>
        /// Gets a value in the dictionary
        /// </summary>
        /// <param name="i">Value index</param>
        public KeyValuePair<string, object> this[int i]
        {
            get
            {
                // i is an insertion position from 0 to Count - 1, not a slot number.
                if (i < 0 || i >= m_count) throw new IndexOutOfRangeException("ValuesDictionary index of ouf range.");
                var index = m_indices[i];
                return new KeyValuePair<string, object>(m_keys[index], m_values[index]);
            }
        }

        /// <summary>
        /// Returns all the items in the dictionary
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> Items
        {
            get
            {
                for (int i = 0; i < m_count; i++)
                {
                    var index = m_indices[i];
                    yield return new KeyValuePair<string, object>(m_keys[index], m_values[index]);
                }
            }
        }

        /// <summary>
        /// Returns all the keys in the dictionary
        /// </summary>
        public IEnumerable<string> Keys
        {
            get
            {
                for (int i = 0; i < m_count; i++)
                {
                    var index = m_indices[i];
                    yield return m_keys[index];
                }
            }
        }

        /// <summary>
        /// Returns all the values in the dictionary
        /// </summary>
        public IEnumerable<object> Values
        {
            get
            {
                for (int i = 0; i < m_count; i++)
                {
                    var index = m_indices[i];
                    yield return m_values[index];
                }
            }
        }

        /// <summary>
        /// Gets a list of all the items in the dictionary
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> AllItems
        {
            get
            {
                for (int i = 0; i < m_count; i++)
                {
                    var index = m_indices[i];
                    yield return new KeyValuePair<string, object>(m_keys[index], m_values[index]);
                    // Depth-first: a child dictionary is yielded itself, then all its descendants,
                    // before the next sibling. Child keys are not prefixed, so one name can appear
                    // more than once.
                    var childValuesDictionary = m_values[index] as ValuesDictionary;
                    if (childValuesDictionary != null)
                    {
                        foreach (var childItem in childValuesDictionary.AllItems)
                        {
                            yield return childItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of all the keys in the dictionary
        /// </summary>
        public IEnumerable<string> AllKeys
        {
            get
            {
                for (int i = 0; i < m_count; i++)
                {
                    var index = m_indices[i];
                    yield return m_keys[index];
                    // Same depth-first order as AllItems.
                    var childValuesDictionary = m_values[index] as ValuesDictionary;
                    if (childValuesDictionary != null)
                    {
                        foreach (var childKey in childValuesDictionary.AllKeys)
                        {
                            yield return childKey;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of all the values in the dictionary
        /// </summary>
        public IEnumerable<object> AllValues
        {
            get
            {
                for (int i = 0; i < m_count; i++)
                {
                    var index = m_indices[i];
                    yield return m_values[index];
                    // Same depth-first order as AllItems.
                    var childValuesDictionary = m_values[index] as ValuesDictionary;
                    if (childValuesDictionary != null)
                    {
                        foreach (var childValue in childValuesDictionary.AllValues)
                        {
                            yield return childValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether a value with a specified name is present
        /// </summary>
        /// <param name="key">Value name</param>
        public bool ContainsKey(string key)
        {
            // An empty key is rejected because Hash reads s[0].
            if (String.IsNullOrEmpty(key))
                throw new ArgumentNullException("key", "Key must not be null or empty string.");

            var index = Hash(key) & m_mask;
            var initialIndex = index;
            // Linear probing. The walk does not stop at a free slot, so a missing key is reported
            // only after every slot has been visited once.
            while (m_keys[index] != key)
            {
                index = (index + 1) & m_mask;
                if (index == initialIndex)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a value, casting it to the specified type
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="key">Value name</param>
        public T GetValue<T>(string key)
        {
            if (String.IsNullOrEmpty(key))
                throw new ArgumentException("Key must not be null or empty string.", "key");

            var index = Hash(key) & m_mask;
            var initialIndex = index;
            while (m_keys[index] != key)
            {
                index = (index + 1) & m_mask;
                if (index == initialIndex)
                    throw new InvalidOperationException(String.Format("Required value \"{0}\" not found in values dictionary", key));
            }
            // Unboxing needs the exact stored type: a value stored as int and read as long throws
            // InvalidCastException.
            return (T)m_values[index];
        }

        /// <summary>
        /// Gets a value, casting it to the specified type
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="key">Value name</param>
        /// <param name="defaultValue">Value to be used when value is not found in the dictionary</param>
        public T GetValue<T>(string key, T defaultValue)
        {
            if (String.IsNullOrEmpty(key))
                throw new ArgumentException("Key must not be null or empty string.", "key");

            var index = Hash(key) & m_mask;
            var initialIndex = index;
            while (m_keys[index] != key)
            {
                index = (index + 1) & m_mask;
                if (index == initialIndex)
                    return defaultValue;
            }
            // Only a missing key yields defaultValue. A present value of another type still throws
            // on this cast.
            return (T)m_values[index];
        }

        /// <summary>
        /// Sets a value
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="key">Value name</param>
        /// <param name="value">Value</param>
        public void SetValue<T>(string key, T value)
        {
            if (String.IsNullOrEmpty(key))
                throw new ArgumentException("Key must not be null or empty string.", "key");
            // Null is reserved: ApplyOverrides treats a null lookup result as absent, and Save
            // calls GetType on every value.
            if (value == null)
                throw new ArgumentNullException("value", "Value must not be null.");

            // Grow the capacity as needed
            if (m_count * 2 >= m_keys.Length)
                Grow();

            // Set or replace existing value
            var index = Hash(key) & m_mask;
            // After the grow check the table is at most half full. With 8 slots, the call made
            // while 4 keys are stored doubles it to 16 first. The check also runs when the key
            // only replaces a value.
            var initialIndex = index;
            do
            {
                var testKey = m_keys[index];
                if (testKey == key)
                {
                    // Replace existing value
                    m_values[index] = value;
                    return;
                }
                // A null key marks a free slot. Entries are never removed, so a probe never
                // crosses a gap left by a removal.
                if (testKey == null)
                {
                    // Add new value
                    m_keys[index] = key;
                    m_values[index] = value;
                    // Only new keys take an insertion position; replacing a value keeps the key's
                    // place in Items.
                    m_indices[m_count] = index;
                    m_count++;
                    return;
                }
                index = (index + 1) & m_mask;
            }
            while (index != initialIndex);

            // This normally never happens, since we grow the capacity as needed above
            throw new InvalidOperationException("Internal error: free position in ValuesDictionary array not found");
        }

        /// <summary>
        /// Creates Xml element and adds it to the parent node
        /// </summary>
        public XElement AddElement(XElement parentNode, string name)
        {
            // The new element is appended after any existing children of parentNode.
            XElement element = new XElement(name);
            parentNode.Add(element);
            return element;
        }

        /// <summary>
        /// Reads an attribute value and optionally converts it to the specified type
        /// </summary>
        public object GetAttributeValue(XElement node, string attributeName, Type type)
        {
            // A missing attribute and a converter result of null are both reported as missing.
            object result = GetAttributeValue(node, attributeName, type, null);
            if (result != null)
                return result;
            throw new Exception(String.Format("Required XML attribute \"{0}\" not found in node \"{1}\".", attributeName, node.Name));
        }

        /// <summary>
        /// Reads an attribute value and optionally converts it to the specified type, returning a
        /// specified default value when the attribute not present.
        /// </summary>
        public object GetAttributeValue(XElement node, string attributeName, Type type, object defaultValue)
        {
            // With a null defaultValue, a missing attribute returns null.
            var attribute = node.Attribute(attributeName);
            if (attribute == null)
                return defaultValue;
            try
            {
                return ValueStringConverter.ConvertFromString(type, attribute.Value);
            }
            catch (Exception e)
            {
                // The converter's exception is kept as InnerException, with the text, type and
                // node added to the message.
                throw new Exception(String.Format(
                    "Unable to convert \"{0}\" to type {1}, in attribute \"{2}\" of node \"{3}\".",
                    attribute.Value, type.FullName, attributeName, node.Name), e);
            }
        }

        /// <summary>
        /// Reads an attribute value and converts it to the specified type, throwing an exception when attribute not present.
        /// </summary>
        public T GetAttributeValue<T>(XElement node, string attributeName)
        {
            return (T)GetAttributeValue(node, attributeName, typeof(T));
        }

        /// <summary>
        /// Reads an attribute value and converts it to the specified type, returning a specified
        /// default value when the attribute not present.
        /// </summary>
        public T GetAttributeValue<T>(XElement node, string attributeName, T defaultValue)
        {
            // A present attribute is always converted; defaultValue is used only when the
            // attribute is absent.
            return (T)GetAttributeValue(node, attributeName, typeof(T), defaultValue);
        }

        /// <summary>
        /// Sets an attribute value using a specified value converted to string
        /// </summary>
        public void SetAttributeValue(XElement node, string attributeName, object value)
        {
            var valueString = ValueStringConverter.ConvertToString(value);
            var attribute = node.Attribute(attributeName);
            // Replacing an existing attribute in place avoids XElement.Add throwing on a duplicate
            // attribute name.
            if (attribute != null)
            {
                attribute.Value = valueString;
            }
            else
            {
                node.Add(new XAttribute(attributeName, valueString));
            }
        }

        /// <summary>
        /// Saves this dictionary to a specified Xml element
        /// </summary>
        /// <param name="node">Xml element</param>
        public void Save(XElement node)
        {
            // Walks slots, not m_indices, so element order in the XML follows hash slots rather
            // than insertion order.
            for (int i = 0; i < m_keys.Length; i++)
            {
                string key = m_keys[i];
                if (key != null)
                {
                    object value = m_values[i];
                    var dictionary = value as ValuesDictionary;
                    if (dictionary != null)
                    {
                        // A child dictionary gets only the Name attribute; Load recognises it by
                        // having exactly one attribute.
                        XElement childNode = AddElement(node, "Elements");
                        SetAttributeValue(childNode, "Name", key);
                        dictionary.Save(childNode);
                    }
                    else
                    {
                        XElement childNode = AddElement(node, "Element");
                        SetAttributeValue(childNode, "Name", key);
                        // FullName must be found by TypeCache.FindType on load, so the assembly of
                        // the value's type has to be registered there.
                        SetAttributeValue(childNode, "Type", value.GetType().FullName);
                        SetAttributeValue(childNode, "Value", value);
                    }
                }
            }
        }

        /// <summary>
        /// Loads this dictionary from a specified Xml element
        /// </summary>
        /// <param name="node">Xml element</param>
        public void Load(XElement node)
        {
            foreach (XElement element in node.Elements())
            {
                // Any element with exactly one attribute is read as a nested dictionary, whatever
                // that attribute is. If it is not Name, the next line throws
                // NullReferenceException.
                bool hasSingleAttribute = element.HasAttributes && element.FirstAttribute == element.LastAttribute;
                if (hasSingleAttribute)
                {
                    // child dictionary
                    ValuesDictionary valuesDictionary = new ValuesDictionary();
                    string name = element.Attribute("Name").Value;
                    // The child is stored before it is filled. It is held by reference, so the
                    // entries loaded next land in the stored instance.
                    SetValue(name, valuesDictionary);
                    valuesDictionary.Load(element);
                }
                else
                {
                    // single value
                    XAttribute typeAttribute = element.Attribute("Type");
                    // An element with no attributes also reaches here and fails on the missing
                    // Type attribute.
                    string typeName = typeAttribute.Value;
                    // Data written with the Microsoft.Xna.Framework vector type names loads as the
                    // UnityEngine vectors.
                    if (typeName == "Microsoft.Xna.Framework.Vector3") typeName = "UnityEngine.Vector3";
                    if (typeName == "Microsoft.Xna.Framework.Vector2") typeName = "UnityEngine.Vector2";
                    object value = null;
                    // Throws when no registered assembly defines the type.
                    Type type = TypeCache.FindType(typeName, true);
                    value = GetAttributeValue(element, "Value", type);
                    string name = element.Attribute("Name").Value;
                    // A repeated Name replaces the earlier value and keeps its insertion position.
                    SetValue(name, value);
                }
            }
        }

        /// <summary>
        /// Applies some override values to this dictionary. This is used to implement
        /// inheritance in templates database.
        /// </summary>
        public void ApplyOverrides(ValuesDictionary overridesValuesDictionary)
        {
            // Overrides are applied in their insertion order. Nested dictionaries are merged key
            // by key, and plain values replace.
            foreach (KeyValuePair<string, object> pair in overridesValuesDictionary.Items)
            {
                var overridesChildValuesDictionary = pair.Value as ValuesDictionary;
                if (overridesChildValuesDictionary != null)
                {
                    // A missing key returns null. A plain value under the same key also gives null
                    // through the cast, so it is replaced by a new empty dictionary.
                    var childValuesDictionary = GetValue<object>(pair.Key, null) as ValuesDictionary;
                    if (childValuesDictionary == null)
                    {
                        childValuesDictionary = new ValuesDictionary();
                        SetValue(pair.Key, childValuesDictionary);
                    }
                    // Entries are copied into this dictionary's own child, so the overrides' child
                    // dictionary itself is never stored here.
                    childValuesDictionary.ApplyOverrides(overridesChildValuesDictionary);
                }
                else
                {
                    SetValue(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Copies the value dictionary elements to a larger dictionary
        /// </summary>
        void Grow()
        {
            var oldKeys = m_keys;
            var oldValues = m_values;
            // Doubling keeps the capacity a power of two: 8, 16, 32.
            int capacity = m_keys.Length * 2;

            m_keys = new string[capacity];
            m_values = new object[capacity];
            m_indices = new int[capacity];
            // Count is rebuilt by the re-inserts below.
            m_count = 0;
            m_mask = capacity - 1;

            // Re-inserting in slot order resets insertion order: after a grow, Items follows the
            // old slot order, not the order in which keys were added.
            for (int i = 0; i < oldKeys.Length; i++)
            {
                if (oldKeys[i] != null)
                {
                    // This cannot trigger a nested grow: at most half of the old slots are used,
                    // so count * 2 stays below the new capacity.
                    SetValue(oldKeys[i], oldValues[i]);
                }
            }
        }

        /// <summary>
        /// Computes the hash code of a string
        /// </summary>
        static int Hash(string s)
        {
            int l = s.Length;
            // Sum of the first, middle and last chars, never negative. "abc" gives 97 + 98 + 99 =
            // 294, and 294 & 7 = 6. Keys with the same three chars always share a start slot.
            return s[0] + s[l >> 1] + s[l - 1];
        }
    }
}

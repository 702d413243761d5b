// Stand-in for the IDE's property store (ICSharpCode.Core: Properties, PropertyService), which is
// not available here. A keyed store that holds values as the IDE's options file does: a nested
// Properties as the object, every other value as text (its invariant string form; a byte array
// as Base64, as no type converter reads one back from text). Elements keep the order of storing.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ICSharpCode.Core
{
    public class Properties
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<string> order = new List<string>();

        /// <summary>
        /// The text of a plain value; empty for a missing key or a null value, null for a nested
        /// Properties (callers tell entries from sections by that).
        /// </summary>
        public string this[string key]
        {
            get
            {
                object value = Get(key);
                return value is Properties ? null : (string)value ?? string.Empty;
            }
            set { Store(key, value); }
        }

        public string[] Elements
        {
            get { return order.ToArray(); }
        }

        public object Get(string key)
        {
            object value;
            values.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// A missing key is stored with the default (null too), so a default Properties becomes part
        /// of the store. Text is converted to T; a value that cannot be gives the default.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            object value;
            if (!values.TryGetValue(key, out value))
            {
                Set(key, defaultValue);
                return defaultValue;
            }
            if (value is T)
                return (T)value;
            string text = value as string;
            if (text != null && typeof(T) == typeof(byte[]))
                return (T)(object)Convert.FromBase64String(text);
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (text != null && converter.CanConvertFrom(typeof(string)))
                return (T)converter.ConvertFromInvariantString(text);
            return defaultValue;
        }

        public void Set<T>(string key, T value)
        {
            object stored = value;
            if (stored is byte[])
                stored = Convert.ToBase64String((byte[])stored);
            else if (stored != null && !(stored is Properties) && !(stored is string))
                stored = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(stored);
            Store(key, stored);
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            order.Remove(key);
            values.Remove(key);
        }

        void Store(string key, object value)
        {
            if (!values.ContainsKey(key))
                order.Add(key);
            values[key] = value;
        }
    }

    /// <summary>
    /// The IDE's own store: the Properties at its root.
    /// </summary>
    public static class PropertyService
    {
        static readonly Properties properties = new Properties();

        public static T Get<T>(string key, T defaultValue)
        {
            return properties.Get(key, defaultValue);
        }

        public static void Set<T>(string key, T value)
        {
            properties.Set(key, value);
        }

        public static void Remove(string key)
        {
            properties.Remove(key);
        }
    }
}

// Stand-in for the IDE's ICSharpCode.Core library (its property store and add-in tree), which is
// not available here. A keyed store: nested Properties are kept as objects, every other value as
// its invariant string form.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace ICSharpCode.Core
{
    public class Properties
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<string> order = new List<string>();

        public string this[string key]
        {
            get
            {
                object value;
                if (!values.TryGetValue(key, out value) || value == null)
                    return null;
                return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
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
        /// A missing key is stored with the default, so a default Properties becomes part of the store.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            object value;
            if (!values.TryGetValue(key, out value))
            {
                if (defaultValue != null)
                    Store(key, defaultValue);
                return defaultValue;
            }
            if (value is T)
                return (T)value;
            string text = value as string;
            if (text != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                if (converter.CanConvertFrom(typeof(string)))
                    return (T)converter.ConvertFromInvariantString(text);
            }
            return defaultValue;
        }

        public void Set<T>(string key, T value)
        {
            if (value == null || value is Properties || value is string)
                Store(key, value);
            else
                Store(key, TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value));
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            order.Remove(key);
            return values.Remove(key);
        }

        void Store(string key, object value)
        {
            if (!values.ContainsKey(key))
                order.Add(key);
            values[key] = value;
        }
    }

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

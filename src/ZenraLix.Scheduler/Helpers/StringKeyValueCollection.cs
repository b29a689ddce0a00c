using System;
using System.Collections;
using System.Collections.Generic;

namespace ZenraLix.Scheduler.Helpers
{
    /// <summary>
    /// StringKeyValueCollection class holds values by string key, read back converted to the type asked for.
    /// An absent key reads as 0, null or false.
    /// </summary>
    public class StringKeyValueCollection : IEnumerable<KeyValuePair<string, object>>
    {
        #region Data Members

        private readonly Dictionary<string, object> _Items = new Dictionary<string, object>();

        #endregion

        #region GeneralMethods

        /// <summary>
        /// Add a new key with its value.
        /// </summary>
        public void Add(string key, object value)
        {
            _Items.Add(key, value);
        }

        /// <summary>
        /// Set the value of a key, adding or replacing it.
        /// </summary>
        public void Put(string key, object value)
        {
            _Items[key] = value;
        }

        /// <summary>
        /// Value of a key as an integer.
        /// </summary>
        public int GetInt(string key)
        {
            var value = Find(key);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// Value of a key as a string.
        /// </summary>
        public string GetString(string key)
        {
            var value = Find(key);
            return value == null ? null : Convert.ToString(value);
        }

        /// <summary>
        /// Value of a key as a boolean.
        /// </summary>
        public bool GetBoolean(string key)
        {
            var value = Find(key);
            return value != null && Convert.ToBoolean(value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private object Find(string key)
        {
            object value;
            _Items.TryGetValue(key, out value);
            return value;
        }

        #endregion
    }
}

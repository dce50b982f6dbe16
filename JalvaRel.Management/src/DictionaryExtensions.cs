/*
 * Small helpers over Dictionary that remove, compare and set entries without throwing when a key
 * is missing or already present.
 */
using System.Collections.Generic;

namespace JalvaRel.Management
{
    public static class DictionaryExtensions
    {
        public static void TryRemove<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key)
        {
            if (source.ContainsKey(key))
            {
                source.Remove(key);
            }
        }
        /// <summary>
        /// A missing key gives false rather than throwing; a key that holds null matches only a
        /// null value.
        /// </summary>
        public static bool ValueEquals (this Dictionary<uint, string> source, uint key, string value)
        {
            return source.ContainsKey(key) && source[key] == value;
        }

        public static void Set<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key, TValue value)
        {
            if (source.ContainsKey(key))
            {
                // Overwrites an existing key, because Add would throw on a duplicate.
                source[key] = value;
                return;
            }
            source.Add(key, value);
        }
    }
}

/*
 * Copy helpers for ICloneable values, lists and dictionaries, plus equality checks that accumulate
 * into a flag. Clone keeps null containers and null elements as null, and SafeClone copies entries
 * without cloning values. The Match methods only ever clear the ref flag, so several can be
 * chained and checked once at the end.
 */
using System;
using System.Collections.Generic;

namespace Valleza.Shared.Data {
    public static class Util {
        public static T Clone<T>(T value) where T : class, ICloneable {
            return value == null ? null : (T)value.Clone();
        }

        /// <summary>
        /// Each element is copied through its own Clone, so the copy is only as deep as that method
        /// makes it.
        /// </summary>
        public static List<T> Clone<T>(List<T> list) where T : ICloneable {
            if (list == null) {
                return null;
            }

            List<T> copy = new List<T>(list.Count);
            foreach (T item in list) {
                copy.Add(item == null ? item : (T)item.Clone());
            }
            return copy;
        }

        public static Dictionary<K, V> Clone<K, V>(Dictionary<K, V> dictionary) where V : ICloneable {
            if (dictionary == null) {
                return null;
            }

            Dictionary<K, V> copy = new Dictionary<K, V>(dictionary.Count);
            foreach (KeyValuePair<K, V> kvp in dictionary) {
                copy.Add(kvp.Key, kvp.Value == null ? kvp.Value : (V)kvp.Value.Clone());
            }
            return copy;
        }

        public static Dictionary<K, V> SafeClone<K, V>(Dictionary<K, V> dictionary) {
            // Keys and values are shared with the source; only the dictionary itself is new.
            return dictionary == null ? null : new Dictionary<K, V>(dictionary);
        }

        public static void MatchDictionaries<K, V>(Dictionary<K, V> a, Dictionary<K, V> b, ref bool match) {
            if (!match || ReferenceEquals(a, b)) {
                return;
            }
            // Both null is already handled by the ReferenceEquals check above, so this case
            // catches only one side null or differing counts.
            if (a == null || b == null || a.Count != b.Count) {
                match = false;
                return;
            }

            foreach (KeyValuePair<K, V> kvp in a) {
                V other;
                // Values are compared with the default comparer. Equal counts combined with every
                // key of a found in b imply the same key set.
                if (!b.TryGetValue(kvp.Key, out other) || !EqualityComparer<V>.Default.Equals(kvp.Value, other)) {
                    match = false;
                    return;
                }
            }
        }

        public static void MatchLists<T>(List<T> a, List<T> b, ref bool match) {
            if (!match || ReferenceEquals(a, b)) {
                return;
            }
            if (a == null || b == null || a.Count != b.Count) {
                match = false;
                return;
            }

            for (int i = 0; i < a.Count; ++i) {
                // Order matters, so [1,2] and [2,1] do not match.
                if (!EqualityComparer<T>.Default.Equals(a[i], b[i])) {
                    match = false;
                    return;
                }
            }
        }
    }
}

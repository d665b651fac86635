/*
 * Maps each key to a list of items, creating the list on the first Add and dropping a key when a
 * removal would leave it empty. The single-item Add skips items already under that key, while the
 * list Add appends without that check or stores the given list for a new key. Lookups by value,
 * such as ContainsValue, Remove(TItem) and GetKeyFromValue, scan every key's list in dictionary
 * order. FlattenedPairs and ToString expand the lists into key-item pairs or text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class MultiValueDictionary<TKey, TItem>
    {
        protected IDictionary<TKey, IList<TItem>> dictionary;

        public MultiValueDictionary()
        {
            dictionary = new Dictionary<TKey, IList<TItem>>();
        }

        public void Clear()
        {
            dictionary.Clear();
        }

        /// <summary>
        /// Counts keys, not items: a→[x, y] and b→[z] give 2.
        /// </summary>
        public int Count
        {
            get
            {
                return dictionary.Count;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public virtual bool ContainsValue(TItem value)
        {
            foreach (IList<TItem> items in dictionary.Values)
            {
                if (items.Contains(value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the indexer, this returns false for a missing key or a null list instead of
        /// throwing.
        /// </summary>
        public bool ContainsValueForKey(TKey key, TItem value)
        {
            if (dictionary.ContainsKey(key))
            {
                IList<TItem> items = dictionary[key];

                if (items != null && items.Contains(value))
                    return true;
            }

            return false;
        }

        public void Add(TKey key, TItem value)
        {
            if (!dictionary.ContainsKey(key))
                dictionary[key] = new List<TItem>();

            IList<TItem> items = dictionary[key];
            if (!items.Contains(value))
                items.Add(value);
        }

        /// <summary>
        /// For a new key the caller's list object itself is stored, so later changes the caller
        /// makes to that list show here. Items appended to an existing key skip the duplicate
        /// check.
        /// </summary>
        public void Add(TKey key, IList<TItem> value)
        {
            if (value == null)
            {
                throw new System.ArgumentException("Value cannot be null");
            }
            if (dictionary.ContainsKey(key))
            {
                foreach (TItem item in value)
                {
                    dictionary[key].Add(item);
                }
            }
            else
            {
                dictionary[key] = value;
            }
        }

        public bool Remove(TKey key)
        {
            return dictionary.Remove(key);
        }

        public virtual void Remove(TKey key, TItem value)
        {
            // Unlike Remove(TKey), which returns false, a missing key throws here.
            if (!dictionary.ContainsKey(key))
            {
                throw new System.ArgumentException("Specified key not found in dictionary.");
            }

            IList<TItem> list = dictionary[key];
            // A key whose only item is value is removed whole.
            // Otherwise an absent value is ignored without error.
            if (list == null || (list.Count == 1 && list.Contains(value)))
            {
                dictionary.Remove(key);
            }
            else
            {
                list.Remove(value);
            }
        }

        /// <summary>
        /// This will remove the value from whatever key it is under.
        /// </summary>
        public virtual void Remove(TItem value)
        {
            // Keys are collected and removed after the loop, because removing from a Dictionary
            // while enumerating it throws. Example: with a→[x] and b→[x, y], Remove(x) leaves
            // b→[y] and drops a. The exception is thrown only when no key held the value.
            bool notFound = true;
            List<TKey> keysWithEmptyList = new List<TKey>();

            foreach (KeyValuePair<TKey, IList<TItem>> pair in dictionary)
            {
                if (pair.Value.Contains(value))
                {
                    notFound = false;
                    pair.Value.Remove(value);

                    if (pair.Value.Count == 0)
                    {
                        keysWithEmptyList.Add(pair.Key);
                    }
                }
            }

            foreach (TKey key in keysWithEmptyList)
            {
                dictionary.Remove(key);
            }

            if (notFound)
            {
                throw new System.ArgumentException("Specified value not found in dictionary.");
            }
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key. The setter replaces the whole
        /// list and can store null, which ContainsValueForKey and FlattenedPairs skip.
        /// </summary>
        public IList<TItem> this[TKey key]
        {
            get
            {
                return dictionary[key];
            }
            set
            {
                dictionary[key] = value;
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return dictionary.Keys;
            }
        }

        public IEnumerator<KeyValuePair<TKey, IList<TItem>>> GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        public IList<KeyValuePair<TKey, TItem>> FlattenedPairs
        {
            get
            {
                List<KeyValuePair<TKey, TItem>> ret = new List<KeyValuePair<TKey, TItem>>();

                foreach (TKey key in dictionary.Keys)
                {
                    IList<TItem> list = dictionary[key];
                    if (list != null)
                    {
                        foreach (TItem item in list)
                        {
                            ret.Add(new KeyValuePair<TKey, TItem>(key, item));
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Returns the first key in enumeration order whose list holds the value, and throws
        /// ArgumentException if none does.
        /// </summary>
        public TKey GetKeyFromValue(TItem value)
        {
            foreach (KeyValuePair<TKey, IList<TItem>> item in dictionary)
            {
                if (item.Value.Contains(value))
                {
                    return item.Key;
                }
            }

            throw new ArgumentException("value not found in dictionary");
        }

        /// <summary>
        /// Example: a MultiValueDictionary&lt;string, int&gt; holding k→[1, 2] gives "MVD String
        /// -&gt; [Int32]\n\tk -&gt; 1 2\n".
        /// </summary>
        public override string ToString()
        {
            string ret = string.Format("MVD {0} -> [{1}]\n", typeof(TKey).Name, typeof(TItem).Name);
            foreach (KeyValuePair<TKey, IList<TItem>> item in dictionary)
            {
                ret += string.Format("\t{0} ->", item.Key);

                foreach (var listItem in item.Value)
                {
                    ret += string.Format(" {0}", listItem);
                }

                ret += "\n";
            }

            return ret;
        }
    }
}

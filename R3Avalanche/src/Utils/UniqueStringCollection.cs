/*
 * Keeps strings in insertion order in an ArrayList, with duplicates kept out by Add. The list is
 * serialised under one key through the Versioning serializer and deserializer.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// provides a unique list of unsorted strings
    /// </summary>
    [Serializable]
    public class UniqueStringCollection : ISerializable, ICollection
    {
        private ArrayList strings;
        
        public UniqueStringCollection()
        {
            strings = new ArrayList();
        }

        protected UniqueStringCollection(SerializationInfo original_info, StreamingContext context)
        {
            // This key must match the one written in GetObjectData, or stored data no longer
            // loads.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(UniqueStringCollection));

            strings = (ArrayList)info.GetValue("UniqueStringCollection_strings", typeof(ArrayList));
        }

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            Versioning.GetSerializer(original_info, context, typeof(UniqueStringCollection)).AddValue("UniqueStringCollection_strings", strings);
        }

        public void CopyTo(Array array, int index)
        {
            strings.CopyTo(array, index);
        }

        public int Count
        {
            get
            {
                return strings.Count;
            }
        }

        public object SyncRoot
        {
            get
            {
                return strings.SyncRoot;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return strings.IsSynchronized;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return strings.GetEnumerator();
        }

        public void Add(string s)
        {
            // Contains does a linear search, so Add is O(n). A duplicate is ignored silently, and
            // null can be added once.
            if (!strings.Contains(s))
                strings.Add(s);
        }

        public void Remove(string s)
        {
            // This removes the one matching entry, and a missing string is ignored.
            strings.Remove(s);
        }

        public bool Contains(string s)
        {
            return strings.Contains(s);
        }

        public string[] ToStringArray()
        {
            // A new array is returned, so changing it does not affect the collection.
            string[] stringArray = new string[strings.Count];
            strings.CopyTo(stringArray, 0);
            
            return stringArray;
        }
    }
}

/*
 * Keeps a one-to-one mapping between T1 and T2 values in a forward and a reverse dictionary that
 * every write updates together. The indexer setter evicts any earlier key that held the same value
 * and any earlier value of the same key, so neither direction keeps a stale pair. Reads by key or
 * by value, Remove and RemoveByValue all throw KeyNotFoundException when the entry is missing.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class MappingBetween<T1, T2>
    {
        private Dictionary<T1, T2> forwardLookup;
        private Dictionary<T2, T1> reverseLookup;

        public MappingBetween()
        {
            this.forwardLookup = new Dictionary<T1, T2>();
            this.reverseLookup = new Dictionary<T2, T1>();
        }

        public T2 this[T1 key]
        {
            get
            {
                return forwardLookup[key];
            }
            set
            {
                if (reverseLookup.ContainsKey(value))
                {
                    if (!reverseLookup[value].Equals(key))
                    {
                        // Logged, then the earlier key that mapped to this value is dropped so that
                        // both directions stay one-to-one.
                        Devel.DebugWriteLine("MappingBetween supports one-to-one mapping - you are trying to add an A,B mapping where B already exists as a target value");
                        forwardLookup.Remove(reverseLookup[value]);
                    }
                }

                // Example: with 1→"a", setting this[1] = "b" removes "a"→1 here, leaving 1→"b" and
                // "b"→1.
                T2 oldValue;
                if (forwardLookup.TryGetValue(key, out oldValue))
                {
                    reverseLookup.Remove(oldValue);
                }

                // Example: with 1→"a", setting this[2] = "a" drops 1 above, then stores 2→"a" and
                // "a"→2.
                forwardLookup[key] = value;
                reverseLookup[value] = key;
            }
        }

        public T1 GetKey(T2 value)
        {
            return reverseLookup[value];
        }
        
        public bool ContainsKey(T1 key)
        {
            return forwardLookup.ContainsKey(key);
        }

        public bool ContainsValue(T2 value)
        {
            return reverseLookup.ContainsKey(value);
        }

        public IEnumerable<T1> Keys
        {
            get
            {
                return forwardLookup.Keys;
            }
        }
        /// <summary>
        /// Read from the forward dictionary, so the values come in the same order as Keys.
        /// </summary>
        public IEnumerable<T2> Values
        {
            get
            {
                return forwardLookup.Values;
            }
        }

        public void Remove(T1 key)
        {
            T2 value = forwardLookup[key];

            forwardLookup.Remove(key);
            reverseLookup.Remove(value);
        }

        public void RemoveByValue(T2 value)
        {
            T1 key = reverseLookup[value];

            reverseLookup.Remove(value);
            forwardLookup.Remove(key);
        }
    }
}

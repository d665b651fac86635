/*
 * Helpers that copy synchronized state into local variables and merge dictionary changes.
 * FillState reads a named entry from a state map. DefaultMergeDictionary replays the difference
 * between two dictionaries onto a third.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche;
using R3.Avalanche.Utils;

namespace ObjectSynchronization
{
    public static class SyncUtils
    {
        public static void FillState<T>(string stateName, Dictionary<string, System.Object> latestStates, ref T variable)
        {
            // A null or empty name, or a name missing from the map, leaves variable unchanged.
            if (string.IsNullOrEmpty(stateName))
            {
                return;
            }
            if (latestStates.ContainsKey(stateName))
            {
                // The stored object is cast to T, which throws InvalidCastException if its type
                // doesn't fit.
                variable = (T)latestStates[stateName];
            }
        }

        public static void DefaultMergeDictionary<TKey, TValue> (
            IDictionary<TKey, TValue> oldDictionary,
            IDictionary<TKey, TValue> newDictionary,
            IDictionary<TKey, TValue> targetDictionary
        )
        {
            Dictionary<TKey, TValue> addedValues;
            Dictionary<TKey, ChangedValues<TValue>> valuesChanged;
            Dictionary<TKey, TValue> removedValues;

            StructureUtils.CalculateDiff(oldDictionary, newDictionary, out addedValues, out valuesChanged, out removedValues);

            // Added and changed keys are written through the indexer, which overwrites existing
            // entries. Target keys that CalculateDiff doesn't report are left untouched.
            foreach (var item in addedValues)
            {
                targetDictionary[item.Key] = item.Value;
            }

            foreach (var item in valuesChanged)
            {
                ChangedValues<TValue> valuesChange = item.Value;
                targetDictionary[item.Key] = valuesChange.NewValue;
            }

            foreach (var item in removedValues)
            {
                // IDictionary.Remove returns false instead of throwing when the target lacks the
                // key.
                targetDictionary.Remove(item.Key);
            }
        }
    }
}

/*
 * Performs a three-way merge of dictionaries: each edited copy is diffed against the common base,
 * the result starts as a copy of the updated side, and every key the uncommitted side added,
 * changed or removed is replayed onto it. Where both sides touched a key, a resolver delegate
 * picks the value, and an absent NullableValue means the key is removed. By default the updated
 * side wins unless it removed the key. Keys touched only on the updated side keep that side's
 * state untouched.
 */
using R3.Avalanche.Utils;
using System.Collections.Generic;

namespace R3.Avalanche.Types {
    public static class SyncUtilsPlus {
        /// <summary>
        /// マスター値から得たoldValueと比べてSlave値であるuncommittedとupdatedが同じようにこれを
        /// マージする.
        /// </summary>
        public static IDictionary<TIdentity, TValue> MergeDictionary<TIdentity, TValue>(
            IDictionary<TIdentity, TValue> oldValue,
            IDictionary<TIdentity, TValue> uncommittedValue,
            IDictionary<TIdentity, TValue> updatedValue,
            ConflictResolveHandler<TValue> valueResolver = null) {

            // Null inputs are treated as empty, so a null base makes every key of both sides count
            // as added.
            oldValue = oldValue ?? new Dictionary<TIdentity, TValue>();
            uncommittedValue = uncommittedValue ?? new Dictionary<TIdentity, TValue>();
            updatedValue = updatedValue ?? new Dictionary<TIdentity, TValue>();
            valueResolver = valueResolver ?? defaultValueResolver<TValue>;

            // 結果を格納するマスタ.
            var result = new Dictionary<TIdentity, TValue>(updatedValue);

            // uncommittedValueとupdatedValueはそれぞれoldValueから作成されたものを想定する.

            // oldValueと比べて、added, changed, removedがそれぞれ存在しうる.
            Dictionary<TIdentity, TValue> added1;
            Dictionary<TIdentity, ChangedValues<TValue>> changed1;
            Dictionary<TIdentity, TValue> removed1;
            // Example: base {a:1,b:2}, uncommitted {a:5,b:2,c:3}, updated {a:7}; the first diff
            // gives added c and changed a(1→5), the second changed a(1→7) and removed b, and the
            // merge starts from {a:7}, inserts c, asks the resolver for a with (1,5,7) and leaves
            // b out, giving {a:7,c:3} under the default resolver.
            StructureUtils.CalculateDiff(oldValue, uncommittedValue,
                out added1, out changed1, out removed1);

            Dictionary<TIdentity, TValue> added2;
            Dictionary<TIdentity, ChangedValues<TValue>> changed2;
            Dictionary<TIdentity, TValue> removed2;
            StructureUtils.CalculateDiff(oldValue, updatedValue,
                out added2, out changed2, out removed2);

            // added.
            // uncommitted側で追加された値.
            foreach (var row in added1) {
                // Each key added on the uncommitted side is checked against the three kinds of
                // change on the updated side; only when the updated side did nothing with it is
                // the uncommitted value written directly.
                var id = row.Key;
                if (added2.ContainsKey(id)) {
                    // どちらにも存在する.
                    var newValue = added2[id];
                    var resolverResult = valueResolver(
                        NullableValue<TValue>.Null, // 追加なのだから、元の値は必ずnull.
                        new NullableValue<TValue>(row.Value),
                        new NullableValue<TValue>(newValue)
                        );

                    // Both sides added the key with no base value, so the resolver chooses between
                    // the two additions or drops the key.
                    applyResolverResultToDictionary(resolverResult, result, id);
                } else if (changed2.ContainsKey(id)) {
                    var oldValue_ = oldValue[id];
                    var newValue = changed2[id].NewValue;
                    var resolverResult = valueResolver(
                        new NullableValue<TValue>(oldValue_),
                        new NullableValue<TValue>(row.Value),
                        new NullableValue<TValue>(newValue)
                        );
                    applyResolverResultToDictionary(resolverResult, result, id);
                } else if (removed2.ContainsKey(id)) {
                    var oldValue_ = oldValue[id];
                    var resolverResult = valueResolver(
                        new NullableValue<TValue>(oldValue_),
                        new NullableValue<TValue>(row.Value),
                        NullableValue<TValue>.Null // updated側が削除を指していた.
                        );
                    applyResolverResultToDictionary(resolverResult, result, id);
                } else {
                    // updated側には無い値だった.
                    result[id] = row.Value;
                }
            }

            // changed.
            foreach (var row in changed1) {
                // For keys the uncommitted side edited, the old and new values come from the diff
                // entry rather than from the base dictionary.
                var id = row.Key;
                var oldValue_ = changed1[id].OldValue; // 変更前の値.
                var newValue_ = changed1[id].NewValue; // 変更後の値.

                if (added2.ContainsKey(row.Key)) {
                    var newValue = added2[id];
                    var resolverResult = valueResolver(
                        new NullableValue<TValue>(oldValue_),
                        new NullableValue<TValue>(newValue_),
                        new NullableValue<TValue>(newValue)
                        );

                    applyResolverResultToDictionary(resolverResult, result, id);
                } else if (changed2.ContainsKey(row.Key)) {
                    var newValue = changed2[id].NewValue;
                    var resolverResult = valueResolver(
                        new NullableValue<TValue>(oldValue_),
                        new NullableValue<TValue>(newValue_),
                        new NullableValue<TValue>(newValue)
                        );
                    applyResolverResultToDictionary(resolverResult, result, id);
                } else if (removed2.ContainsKey(row.Key)) {
                    // The updated side removed the key, so newValue is absent; the default
                    // resolver then keeps the uncommitted edit, restoring a key the copied result
                    // lacked.
                    var resolverResult = valueResolver(
                        new NullableValue<TValue>(oldValue_),
                        new NullableValue<TValue>(newValue_),
                        NullableValue<TValue>.Null);
                    applyResolverResultToDictionary(resolverResult, result, id);
                } else {
                    // Only the uncommitted side edited this key, so its new value overrides the
                    // copied one.
                    result[id] = newValue_;
                }
            }

            // uncommitted側が削除を意図していた.
            foreach (var row in removed1) {
                // Uncommitted deletions: the resolver sees an absent uncommitted value, so by
                // default an addition or edit on the updated side survives the deletion.
                var id = row.Key;
                if (added2.ContainsKey(row.Key)) {
                    var oldValue_ = oldValue[id];
                    var newValue = added2[id];
                    var resolverResult = valueResolver(
                       new NullableValue<TValue>(oldValue_),
                       NullableValue<TValue>.Null,
                        new NullableValue<TValue>(newValue)
                        );

                    applyResolverResultToDictionary(resolverResult, result, id);
                } else if (changed2.ContainsKey(row.Key)) {
                    var oldValue_ = oldValue[id]; // 必ずある.
                    var newValue = changed2[id].NewValue;
                    var resolverResult = valueResolver(
                       new NullableValue<TValue>(oldValue_),
                       NullableValue<TValue>.Null,
                       new NullableValue<TValue>(newValue)
                       );
                    applyResolverResultToDictionary(resolverResult, result, id);
                } else if (removed2.ContainsKey(row.Key)) {
                    // どちらも削除を指示していた.
                    result.Remove(row.Key);
                } else {
                    // uncommitted側のみ削除を指示していた.
                    result.Remove(row.Key);
                }
            }

            // The returned dictionary is a new instance, separate from the three inputs.
            return result;
        }

        /// <summary>
        /// ValueResolver通した結果をマスタに適用.
        /// </summary>
        static void applyResolverResultToDictionary<TIdentity, TValue>(NullableValue<TValue> result, Dictionary<TIdentity, TValue> result_whiteboards, TIdentity identity) {
            // An absent resolver result deletes the key, which lets a resolver express removal as
            // well as a chosen value.
            if (result.HasValue) {
                // 値があれば格納.
                result_whiteboards[identity] = result.Value;
            } else {
                // 値がなければ削除.
                result_whiteboards.Remove(identity);
            }
        }

        /// <summary>
        /// Prefers the updated side whenever it holds a value; only when that side removed the key
        /// does the uncommitted value, present or absent, win, and the base value is ignored.
        /// </summary>
        static NullableValue<T> defaultValueResolver<T>(NullableValue<T> oldValue, NullableValue<T> uncommittedValue, NullableValue<T> newValue) {
            // 標準では最近の変更を採択する.
            return (newValue.HasValue) ? newValue : uncommittedValue;
        }

        /// <summary>
        /// 三つ巴になった場合の解決手法によって、IDに対する値を一意に選択する.
        /// </summary>
        public delegate NullableValue<TValue> ConflictResolveHandler<TValue>(NullableValue<TValue> oldValue, NullableValue<TValue> uncommittedValue, NullableValue<TValue> newValue);
    }
}

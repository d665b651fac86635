/*
 * Wraps a value of any type together with a flag saying whether one is present, so an absent entry
 * can be told apart from a default or null value; reading Value while absent throws.
 */
using System;

namespace R3.Avalanche.Types {
    /// <summary>
    /// Nullableな値を格納する.
    /// </summary>
    public class NullableValue<T> {
        /// <summary>
        /// Returns a new empty instance on every read, so setting Value on one never changes later
        /// ones.
        /// </summary>
        public static NullableValue<T> Null {
            get {
                return new NullableValue<T>();
            }
        }

        private T value;
        public bool HasValue { get; private set; }
        public T Value {
            get {
                if (!HasValue) {
                    // 値がないのにnonnullableを求められた.
                    throw new System.ArgumentException("This value doesn't has value.");
                }
                return value;
            }
            set {
                this.value = value;
                this.HasValue = true;
            }
        }

        public NullableValue()
            : this(default(T), false) { }

        public NullableValue(T value)
            : this(value, true) { }

        private NullableValue(T value, bool hasValue) {
            this.value = value;
            this.HasValue = hasValue;
        }
    }
}

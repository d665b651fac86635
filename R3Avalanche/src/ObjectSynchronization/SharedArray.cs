/*
 * Wraps a fixed-length array of elements as a synchronizable value. It can be built from any
 * sequence or from a size, then indexed, enumerated and compared element by element. It is
 * serialized through the enumerable helpers and diffed against another instance. Deserialization
 * and ApplyDiff return new instances, while the indexer setter changes elements in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace ObjectSynchronization
{
    [Serializable]
    public class SharedArray<ElementType> : IEnumerable<ElementType>, ISynchronizableValueType, IDiffValueType, IGenericCustomSerializable
    {
        /// <summary>
        /// This is the backing store, and its length is fixed after construction. Enumeration,
        /// equality, serialization and diffing all read it directly.
        /// </summary>
        private ElementType[] array;

        public SharedArray(IEnumerable<ElementType> enumerable)
        {
            // The sequence is copied into a list and then into an array, so later changes to the
            // source don't reach this instance.
            var list = new List<ElementType>(enumerable);
            array = list.ToArray();
        }

        public SharedArray(int size)
        {
            // Zero is allowed and gives an empty array whose elements would start as the default
            // of ElementType.
            if (size < 0)
            {
                throw new ArgumentException("Can't create array with size less than zero.");
            }
            array = new ElementType[size];
        }

        public int Length
        {
            get {
                return array.Length;
            }
        }

        /// <summary>
        /// An index outside 0 to Length - 1 throws IndexOutOfRangeException from the underlying
        /// array.
        /// </summary>
        public ElementType this[int elementNumber]
        {
            get
            {
                return array[elementNumber];
            }
            set
            {
                array[elementNumber] = value;
            }
        }

        #region IEnumerable implementation
        public IEnumerator<ElementType> GetEnumerator()
        {
            return new SyncArrayEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class SyncArrayEnumerator : IEnumerator<ElementType>
        {
            private SharedArray<ElementType> parent;
            /// <summary>
            /// Starts at -1, so the first MoveNext moves it to 0. Reading Current before that, or
            /// after MoveNext has returned false, indexes outside the array and throws.
            /// </summary>
            private int pointer;
            public SyncArrayEnumerator(SharedArray<ElementType> parent)
            {
                this.parent = parent;
                Reset();
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                pointer++;
                return pointer < parent.array.Length;
            }

            public void Reset()
            {
                pointer = -1;
            }

            public ElementType Current
            {
                get {
                    // Reads the parent's live array, so element writes made during enumeration are
                    // seen.
                    return parent.array[pointer];
                }
            }

            object IEnumerator.Current
            {
                get {
                    return Current;
                }
            }
        }
        #endregion //IEnumerable implementation

        public bool SyncEquals(ISynchronizableValueType value)
        {
            return this.Equals(value);
        }

        public override bool Equals(object value)
        {
            // An instance with a different element type, or null, fails this cast and compares
            // unequal.
            var otherArray = value as SharedArray<ElementType>;
            if (otherArray == null)
            {
                return false;
            }
            if (this.array.Length != otherArray.array.Length)
            {
                return false;
            }
            // Elements are compared with object.Equals, so two null entries match. For example,
            // {1, null} equals {1, null} but not {1, 2}.
            for (int i = 0; i < this.array.Length; i++)
            {
                if (!object.Equals(this.array[i], otherArray.array[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Hashing on length alone keeps hashes of equal arrays equal, since equality requires
            // equal lengths. For example, all arrays of length 3 share one hash.
            return this.Length.GetHashCode();
        }

        public void CustomSerialize(ref List<byte> list, SerializerDelegate serializer)
        {
            SerializeUtilsRawElement.SerializeEnumerable(ref list, this, serializer);
        }

        public static System.Object CustomDeserialize(byte[] value, ref int offset, DeserializerDelegate deserializer)
        {
            return new SharedArray<ElementType>(SerializeUtilsRawElement.DeserializeEnumerable<ElementType>(value, ref offset, deserializer));
        }

        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, System.Object toValue, out byte[] result)
        {
            // toValue must be a SharedArray of the same element type, or the cast throws
            // InvalidCastException. The method reports true in every other case.
            InternalSyncObjectUtils.GenerateDiffToIEnumerable<ElementType>(diffGenerator, customSerializerGroup, this.array, ((SharedArray<ElementType>)toValue).array, out result);
            return true;
        }

        public System.Object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            // Leaves this instance unchanged and wraps the patched sequence in a new one.
            return new SharedArray<ElementType>(InternalSyncObjectUtils.ApplyDiffToIEnumerable<ElementType>(diffGenerator, customSerializerGroup, this.array, diff));
        }
    }
}

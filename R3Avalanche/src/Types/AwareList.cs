/*
 * Wraps an untyped ArrayList as a typed list that raises OnListChanged with a ChangeEventArgs when
 * items are added, removed or marked changed through ResetItem. The public Add, AddRange and
 * Remove call protected helpers with fireEvent set to true, so a subclass can change the list
 * silently by passing false. Clear, Insert, RemoveAt and the indexer setter change the list
 * without raising any event. Serialization writes the inner ArrayList under one key, and the
 * protected constructor reads it back under the same key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    [CollectionDataContractAttribute(Name = "AwareList")]
    public class AwareList<T> : IAwareList<T>, IList<T>, ISerializable
    {
        /// <summary>
        /// Raised after an item is added or removed, and by ResetItem; the sender is this list.
        /// </summary>
        public event ChangeEventHandler<T> OnListChanged;

        /// <summary>
        /// Items are stored as object, so each typed read casts back to T.
        /// </summary>
        protected ArrayList list = new ArrayList();

        public AwareList()
        {
        }

        /// <summary>
        /// Deserialization constructor: the "AwareList_list" key must match the one written in
        /// GetObjectData.
        /// </summary>
        protected AwareList(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AwareList<object>));

            list = (ArrayList)info.GetValue("AwareList_list", typeof(ArrayList));
        }

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AwareList<object>));

            info.AddValue("AwareList_list", list);
        }

        /// <summary>
        /// Two lists are equal when they are the same reference, or both are AwareList&lt;T&gt;
        /// with the same count and pairwise equal items in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((object)this == obj)
                return true;

            AwareList<T> awl = obj as AwareList<T>;

            if (awl == null)
                return false;

            if (list.Count != awl.list.Count)
                return false;

            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].Equals(awl.list[i]))
                    return false;
            }

            return true;
        }


        public virtual void Add(T item)
        {
            addItem(item, true);
        }

        protected void addItem(T item, bool fireEvent)
        {
            list.Add(item);

            if (fireEvent)
                fireListChanged(ChangeEventType.Add, item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public virtual void AddRange(IEnumerable<T> items)
        {
            addRange(items, true);
        }

        /// <summary>
        /// A null sequence adds nothing and fires nothing. items is enumerated twice, so all items
        /// are already in the list before the first Add event fires.
        /// </summary>
        protected void addRange(IEnumerable<T> items, bool fireEvent)
        {
            if (items != null)
            {
                foreach (T item in items)
                    list.Add(item);
            }

            if (fireEvent && items != null)
            {
                foreach (T item in items)
                    fireListChanged(ChangeEventType.Add, item);
            }
        }

        /// <summary>
        /// Marks the item as 'changed'
        /// </summary>
        public virtual void ResetItem(T item)
        {
            // Fires ChildChanged without altering the list, and only when the item is present.
            if (list.Contains(item))
            {
                fireListChanged(ChangeEventType.ChildChanged, item);
            }
        }

        public virtual bool Remove(T item)
        {
            return remove(item, true);
        }

        /// <summary>
        /// ArrayList.Remove drops only the first equal item; an absent item returns false and fires
        /// nothing.
        /// </summary>
        protected bool remove(T item, bool fireEvent)
        {
            if (list.Contains(item))
            {
                list.Remove(item);

                if (fireEvent)
                    fireListChanged(ChangeEventType.Remove, item);

                return true;
            }
            return false;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsReadOnly
        {
            get { return list.IsReadOnly; }
        }

        /// <summary>
        /// Virtual so subclasses can change how notifications are raised; the call is skipped when
        /// no handler is subscribed.
        /// </summary>
        protected virtual void fireListChanged(ChangeEventType eventType, T item)
        {
            if (OnListChanged != null)
                OnListChanged(this, new ChangeEventArgs<T>(eventType, item));
        }

        public T this[int index]
        {
            get
            {
                return (T)list[index];
            }
            set
            {
                list[index] = value;
            }
        }

        /// <summary>
        /// Returns a new array, so later changes to the list do not show in it.
        /// </summary>
        public T[] ToArray()
        {
            T[] ret = new T[list.Count];
            list.CopyTo(ret, 0);
            return ret;
        }

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        /// <summary>
        /// Walks a snapshot copy, so changing this list during the loop does not disturb it; each
        /// element is cast to T while it is copied.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            List<T> tmp = new List<T>();
            foreach (object obj in list)
            {
                tmp.Add((T)obj);
            }

            return tmp.GetEnumerator();
        }

        /// <summary>
        /// Returns the ArrayList's own enumerator, which throws if the list changes during
        /// enumeration.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}

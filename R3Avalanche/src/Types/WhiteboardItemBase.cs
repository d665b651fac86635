using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;
using ObjectSynchronization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// ProtoInclude tags 10000–10002 name the concrete subtype in protobuf data and sit clear of
    /// the base member tags 1–3. Changing one makes stored items load as the wrong type or fail.
    /// </summary>
    [ProtoBuf.ProtoContract]
    [ProtoBuf.ProtoInclude(10000, typeof(WhiteboardImageItem))]
    [ProtoBuf.ProtoInclude(10001, typeof(WhiteboardInkItem))]
    [ProtoBuf.ProtoInclude(10002, typeof(WhiteboardTextItem))]
    public abstract class WhiteboardItemBase : IWhiteboardItem, ISerializable, IDiffValueType
    {
        #region Member Properties

        // hidden diff fields for WhiteboardItemBase properties.
        // WhiteboardInkItem had histically assigned [50-59], WhiteboardTextItem to [60-69], WhiteboardImageItem to [70-79], so we will be conweqnetive and start at 200 to allow other fields to be added easily.
        protected const byte DIFF_FIELD_GUID = 200;
        /// <summary>
        /// Base and subclass diff ids share one byte-keyed dictionary, so a subclass must never
        /// reuse these 200-range ids. WhiteboardTextItem uses 1–6.
        /// </summary>
        protected const byte DIFF_FIELD_CREATED_BY = 201;
        protected const byte DIFF_FIELD_ZINDEX = 202;

        #region Member Fields

        [ProtoBuf.ProtoMember(1)]
        protected Guid guid;

        [ProtoBuf.ProtoMember(2)]
        protected string createdBy;

        [ProtoBuf.ProtoMember(3)]
        protected int zIndex;

        #endregion // Member Fields

        #region Diff Serialization Extension Methods (Implementation required by derived types)
        /// <summary>
        /// Deriving types must implement this. But specifically -- don't call their base class' equivilent implementation of this method.
        /// </summary>
        /// <param name="other"></param>
        /// <param name="changes"></param>
        protected abstract void generateDiffDictionaryForWhiteboardItemSpecificFields(WhiteboardItemBase other, System.Collections.Generic.Dictionary<byte, byte[]> changes);

        /// <summary>
        /// Deriving types must implement this. But specifically -- don't call their base class' implementation of this method.
        /// </summary>
        /// <param name="changes"></param>
        /// <param name="cloned"></param>
        protected abstract void applyDiffDictionaryForWhiteboardItemSpecificFields(System.Collections.Generic.Dictionary<byte, byte[]> changes, WhiteboardItemBase cloned);
        #endregion // Diff Serialization Extension Methods (Implementation required by derived types)

        #endregion // Member Properties

        #region Transformation / Interaction

        /// <summary>
        /// Resize this item in place.
        /// The selection bounds will often be of the same aspect ratio, if the user maintains the aspect ratio.
        /// </summary>
        /// <param name="oldSelectionBounds">The old bounds of the selection.</param>
        /// <param name="newSelectionBounds">The new bounds of the selection.</param>
        /// <param name="boardSize">The size of the board.</param>
        public abstract bool Resize(System.Windows.Rect oldSelectionBounds, System.Windows.Rect newSelectionBounds, System.Windows.Size boardSize);

        public abstract bool Move(System.Windows.Rect oldSelectionBounds, System.Windows.Rect newSelectionBounds, System.Windows.Size boardSize);
        #endregion // Transformation / Interaction

        #region ctor
        /// <summary>
        /// Gives each new item its own guid, which alone decides base equality and hashing.
        /// </summary>
        protected WhiteboardItemBase()
        {
            this.guid = Guid.NewGuid();
        }

        /// <summary>
        /// zIndex stays 0 here. The three-argument constructor and the deserialization default both
        /// give 1.
        /// </summary>
        protected WhiteboardItemBase(Guid guid, string createdBy)
        {
            this.guid = guid;
            this.createdBy = createdBy;
        }

        protected WhiteboardItemBase(Guid guid, string createdBy, int zIndex)
        {
            this.guid = guid;
            this.createdBy = createdBy;
            this.zIndex = zIndex;
        }

        protected WhiteboardItemBase(SerializationInfo original_info, StreamingContext context)
        {
            var info = original_info.GetDeserializer(context, typeof(WhiteboardItemBase));
            // Data without a guid gets a fresh one on each load, so two loads of it never compare
            // equal.
            this.guid = (Guid)info.GetValue("WhiteboardItemBase_guid", typeof(Guid), Guid.NewGuid());
            this.createdBy = info.GetString("WhiteboardItemBase_createdBy");
            this.zIndex = info.GetInt32("WhiteboardItemBase_zIndex", 1);
        }

        #endregion

        #region ISerializable Members

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            var info = original_info.GetSerializer(context, typeof(WhiteboardItemBase));
            info.AddValue("WhiteboardItemBase_guid", guid);
            info.AddValue("WhiteboardItemBase_createdBy", createdBy);
            info.AddValue("WhiteboardItemBase_zIndex", zIndex);
        }
        #endregion // ISerializable Members

        #region IDiffValueType Implementation

        /// <summary>
        /// Derived classes may synthesize and extend this behavior.
        /// - If deriving class does this, generateDiffDictionaryForWhiteboardItemBaseFields should be called first (which its base impl ofgenerateDiffDictionaryForWhiteboardItemBaseFields will ensure)
        /// - Implementations may define DIFF fields dedicated to that class field exclusively.
        /// - Since dictionary fields are only sent when they differ, this can guarantee that no single property is transmitted more than once.
        /// - Deriving types should implement the protected abstract methods provided to add their own dictionary fields for their unique "state" member properties.
        /// </summary>
        /// <param name="diffGenerator"></param>
        /// <param name="customSerializerGroup"></param>
        /// <param name="toValue"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            // The diff records the target's values (toValue), not this item's. A target that is
            // not a whiteboard item yields no diff and false.
            var o = toValue as WhiteboardItemBase;
            if (o == null)
            {
                result = null;
                return false;
            }

            var changes = new System.Collections.Generic.Dictionary<byte, byte[]>();
            // Base fields go first, then subtype fields, both into the same dictionary. When
            // nothing differs, an empty dictionary is still serialized and true is returned.
            generateDiffDictionaryForWhiteboardItemBaseFields(o, changes);
            generateDiffDictionaryForWhiteboardItemSpecificFields(o, changes);

            result = changes.ToByteArray();
            return true;
        }

        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            // Works on a clone so this item stays unchanged. If the bytes do not yield a
            // dictionary, the unchanged clone is returned.
            var cloned = (WhiteboardItemBase)Clone();
            var changes = ProtoSerializerUtils.FromByteArray(typeof(System.Collections.Generic.Dictionary<byte, byte[]>), diff) as System.Collections.Generic.Dictionary<byte, byte[]>;

            if (changes != null)
            {
                applyDiffDictionaryForWhiteboardItemBaseFields(changes, cloned);
                applyDiffDictionaryForWhiteboardItemSpecificFields(changes, cloned);
            }
            return cloned;
        }

        /// <summary>
        /// When deriving types implement their version of this method. They should generally call this method first (base impl of this method) or explicitly handle the diff fields covered by this method themselves.
        /// </summary>
        protected virtual void generateDiffDictionaryForWhiteboardItemBaseFields(WhiteboardItemBase other, System.Collections.Generic.Dictionary<byte, byte[]> changes)
        {
            if (guid != other.guid)
            {
                changes[DIFF_FIELD_GUID] = other.guid.ToByteArray();
            }

            if (createdBy != other.createdBy)
            {
                changes[DIFF_FIELD_CREATED_BY] = SerializeUtilsRawElement.ConvertStringToByteArray(other.createdBy);
            }

            if (zIndex != other.zIndex)
            {
                changes[DIFF_FIELD_ZINDEX] = SerializeUtilsRawElement.ConvertInt32ToByteArray(other.zIndex);
            }
        }

        /// <summary>
        /// Only ids present in the dictionary are applied; absent fields keep the clone's current
        /// values.
        /// </summary>
        protected static void applyDiffDictionaryForWhiteboardItemBaseFields(System.Collections.Generic.Dictionary<byte, byte[]> changes, WhiteboardItemBase cloned)
        {
            if (changes.ContainsKey(DIFF_FIELD_GUID))
            {
                cloned.guid = new Guid(changes[DIFF_FIELD_GUID]);
            }

            if (changes.ContainsKey(DIFF_FIELD_CREATED_BY))
            {
                cloned.createdBy = SerializeUtilsRawElement.ConvertByteArrayToString(changes[DIFF_FIELD_CREATED_BY]);
            }

            if (changes.ContainsKey(DIFF_FIELD_ZINDEX))
            {
                cloned.zIndex = SerializeUtilsRawElement.ConvertByteArrayToInt32(changes[DIFF_FIELD_ZINDEX]);
            }
        }
        #endregion // IDiffValueType Implementation

        #region Properties
        public Guid Guid
        {
            get { return guid; }
        }

        public string CreatedBy
        {
            get { return createdBy; }
        }

        /// <summary>
        /// Both an empty and a null creator count as not user-created.
        /// </summary>
        public bool IsUserCreated
        {
            get { return !string.IsNullOrEmpty(createdBy); }
        }

        public virtual int ZIndex
        {
            get { return zIndex; }
            set { zIndex = value; }
        }
        #endregion // Properties

        #region Cloning
        /// <summary>
        /// A shallow copy is enough while every field is a value type or an immutable string. A
        /// subtype adding a mutable reference field must override this.
        /// </summary>
        public virtual IWhiteboardItem Clone()
        {
            // Easy to implement (No references.)
            return (IWhiteboardItem)MemberwiseClone();
        }
        #endregion // Cloning

        #region ContentSubstitution
        /// <summary>
        /// Replacing the guid changes Equals and GetHashCode. An item held in a hash set or as a
        /// dictionary key must be removed before this and re-added after.
        /// </summary>
        public void ApplyGuidSubstution(GuidSubstitutor substitutor)
        {
            guid = substitutor.GetSubstitution(guid);
        }
        public virtual void ApplyContentSubstution(ContentIdSubstitutor substitutor, Guid ownerId)
        {
        }

        /// <summary>
        /// Callers must handle null as well as a sequence; null means the item has no content.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<string> GetAllUsedContentIds()
        {
            // anything that doesn't override this method just returns null (Because it doesn't have content)
            return null;
        }
        #endregion

        #region IEquatable<IWhiteboardItem> Members

        /// <summary>
        /// Base equality is by guid only; WhiteboardTextItem compares all its fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as WhiteboardItemBase;
            if (other == null) { return false; }
            if (guid != other.guid) { return false; }
            return true;
        }

        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }
        #endregion
    }
}

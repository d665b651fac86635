/*
 * Holds one whiteboard page: its identity (board id, owner login, parent board, page number),
 * display fields and a dictionary of drawn items keyed by each item's Guid. It can be saved three
 * ways. Protobuf uses the ProtoMember fields plus ItemsForStorage. ISerializable uses
 * GetObjectData and the protected constructor, with older payloads finished by the OnDeserialized
 * and OnDeserialization callbacks. Diff passing uses GenerateDiff to encode only changed fields
 * under byte tags, and ApplyDiff builds a new instance from them. Item-mutating methods raise
 * OnChanged, while plain property setters other than IsTrashed do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Ink;
using ObjectSynchronization;
using ProtoBuf;
using System.Runtime.CompilerServices;
using System.Collections;
using R3.Avalanche.Utils;
using R3.Avalanche.Whiteboard;

namespace R3.Avalanche.Types
{
    [Serializable]
    [ProtoContract]
    public class WhiteboardState : ISerializable, IDeserializationCallback, IDiffValueType
    {
        /// <summary>
        /// ProtoMember numbers are wire tags in stored protobuf data, so an existing number must
        /// never be reused or moved to another field.
        /// </summary>
        [ProtoMember(1)] private Guid guid;
        [ProtoMember(2)] private string ownerLogin;
        /// <summary>
        /// -1 marks a board with no order; the deserialization constructor also treats -1 as "not
        /// present" and falls back to the older int key.
        /// </summary>
        [ProtoMember(3)] private double boardOrder = -1;
        [ProtoMember(8)] private int pageNumber;
        [ProtoMember(9)] private Guid parentBoardId;
        [ProtoMember(4)] private string titleCaption;
        [ProtoMember(6)] private Guid sourceInjectId = Guid.Empty;
        /// <summary>
        /// Not a ProtoMember itself; protobuf reaches the items through the ItemsForStorage
        /// property under tag 5.
        /// </summary>
        internal SharedDictionary<Guid, IWhiteboardItem> items;
        [ProtoMember(7)] private bool isTrashed;

        /// <summary>
        /// Holds items read from older list-shaped payloads until OnDeserialization turns them into
        /// the keyed dictionary.
        /// </summary>
        private List<IWhiteboardItem> backcompatibility_old_type_items;

        /// <summary>
        /// Tags that name each field inside a diff payload. They are written into diffs, so
        /// changing a value would make earlier diffs decode into the wrong field. They are
        /// independent of the ProtoMember numbers.
        /// </summary>
        private const byte DIFF_FIELD_GUID = 1;
        private const byte DIFF_FIELD_OWNER_LOGIN = 2;
        private const byte DIFF_FIELD_BOARD_ORDER = 3;
        private const byte DIFF_FIELD_TITLE_CAPTION = 4;
        private const byte DIFF_FIELD_ITEMS = 5;
        private const byte DIFF_FIELD_SOURCE_INJECT_ID = 6;
        private const byte DIFF_FIELD_PARENT_BOARD_ID = 7;
        private const byte DIFF_FIELD_PAGE_NUMBER = 8;
        private const byte DIFF_FIELD_IS_TRASHED = 9;

        static WhiteboardState()
        {
            // Builds the protobuf serializer for this type once, before any instance is
            // serialized.
            ProtoBuf.Serializer.PrepareSerializer<WhiteboardState>();
        }

        /// <summary>
        /// Raised with null event args by Clear, the item add/update/remove methods,
        /// NotifyItemChanged and an actual IsTrashed change.
        /// </summary>
        public event EventHandler<WhiteboardStateChangeEventArgs> OnChanged;

        /// <summary>
        /// Fresh board: random Guid, no owner, order -1, page 0, and an empty item dictionary built
        /// by the main constructor.
        /// </summary>
        public WhiteboardState() : this(Guid.NewGuid(), null, -1, null, null, Guid.Empty, Guid.Empty, 0, false) { }
        /// <summary>
        /// Copy constructors pass the reference's dictionary to the main constructor, which stores
        /// clones of its items, not the reference's item objects.
        /// </summary>
        public WhiteboardState(WhiteboardState reference) : this(reference.guid, reference.ownerLogin, reference.boardOrder, reference.items, reference.titleCaption, reference.sourceInjectId, reference.parentBoardId, reference.PageNumber, reference.IsTrashed) { }
        public WhiteboardState(Guid guid, WhiteboardState reference) : this(guid, reference.ownerLogin, reference.boardOrder, reference.items, reference.titleCaption, reference.sourceInjectId, reference.parentBoardId, reference.PageNumber, reference.IsTrashed) { }
        public WhiteboardState(Guid guid, string ownerLogin, WhiteboardState reference) : this(guid, ownerLogin, reference.boardOrder, reference.items, reference.titleCaption, reference.sourceInjectId, reference.parentBoardId, reference.PageNumber, reference.IsTrashed) { }
        public WhiteboardState(WhiteboardKey boardKey, WhiteboardState reference) : this(boardKey.BoardId, boardKey.OwnerLogin, reference.boardOrder, reference.items, reference.titleCaption, reference.sourceInjectId, reference.parentBoardId, reference.PageNumber, reference.IsTrashed) { }
        /// <summary>
        /// Passing null items still yields an empty dictionary, because the main constructor always
        /// creates one.
        /// </summary>
        public WhiteboardState(Guid guid, string ownerLogin) : this(guid, ownerLogin, -1, null, null, Guid.Empty, Guid.Empty, 0, false) { }
        public WhiteboardState(Guid guid, string ownerLogin, double boardOrder) : this(guid, ownerLogin, boardOrder, null, null, Guid.Empty, Guid.Empty, 0, false) { }
        public WhiteboardState(Guid guid, string ownerLogin, double boardOrder, string titleCaption) : this(guid, ownerLogin, boardOrder, new SharedDictionary<Guid, IWhiteboardItem>(), titleCaption, Guid.Empty, Guid.Empty, 0, false) { }
        /// <summary>
        /// Always allocates a new dictionary, then stores each source entry's Clone() under the
        /// source key. Later item edits on either board therefore do not go through a shared
        /// dictionary.
        /// </summary>
        public WhiteboardState(Guid guid, string ownerLogin, double boardOrder, SharedDictionary<Guid, IWhiteboardItem> whiteboardItems, string titleCaption, Guid sourceInjectId, Guid parentBoardId, int pageNumber, bool isTrashed)
        {
            this.guid = guid;
            this.ownerLogin = ownerLogin;
            this.parentBoardId = parentBoardId;
            this.pageNumber = pageNumber;
            this.boardOrder = boardOrder;
            this.titleCaption = titleCaption;
            this.sourceInjectId = sourceInjectId;
            this.isTrashed = isTrashed;
            items = new SharedDictionary<Guid, IWhiteboardItem>();

            if (whiteboardItems != null)
            {
                whiteboardItems.Foreach(item => items.Add(item.Key, item.Value.Clone()));
            }
        }

        protected WhiteboardState(SerializationInfo original_info, StreamingContext context)
        {
            // Each read below supplies a default, so payloads written before a field existed still
            // load with that default.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(WhiteboardState));

            // Guids are stored as strings; a missing id becomes Guid.Empty, which
            // UpgradeVersion33To40 replaces after deserialization.
            guid = new Guid(info.GetString("WhiteboardState_guid", Guid.Empty.ToString()));
            ownerLogin = info.GetString("WhiteboardState_ownerLogin", null);
            boardOrder = info.GetDouble("WhiteboardState_boardOrder", -1);
            // Payloads carrying only the older int "boardNumber" key yield -1 above and then take
            // that number; e.g. boardNumber 5 gives boardOrder 5.0.
            if (boardOrder == -1) { boardOrder = info.GetInt32("WhiteboardState_boardNumber", -1); /* legacy boardOrder property */ }
            parentBoardId = new Guid(info.GetString("WhiteboardState_parentBoardId", Guid.Empty.ToString()));
            pageNumber = info.GetInt32("WhiteboardState_pageNumber", 0);
            titleCaption = info.GetString("WhiteboardState_titleCaption", null);
            sourceInjectId = new Guid(info.GetString("WhiteboardState_sourceInjectId", Guid.Empty.ToString()));
            isTrashed = info.GetBoolean("WhiteboardState_isTrashed", false);

            // The exception is swallowed so that payloads holding a list under the same key fall
            // through to the list reads below with items still null.
            try { items = (SharedDictionary<Guid, IWhiteboardItem>)info.GetValue("WhiteboardState_items", typeof(SharedDictionary<Guid, IWhiteboardItem>)); } catch (Exception) { }

            // Legacy list payloads leave items null here; OnDeserialization converts the saved
            // list into the dictionary once the object graph is complete.
            if (items == null) { backcompatibility_old_type_items = (SharedList<IWhiteboardItem>)info.GetValue("WhiteboardState_items", typeof(SharedList<IWhiteboardItem>)); } /* legacy list */
            if (items == null) { backcompatibility_old_type_items = (List<IWhiteboardItem>)info.GetValue("WhiteboardState_items", typeof(List<IWhiteboardItem>)); } /* legacy list */
        }

        /// <summary>
        /// Runs after fields are populated. A board saved without an id gets one computed from the
        /// owner login and the order cast to int (e.g. 3.0 becomes 3).
        /// </summary>
        [OnDeserialized]
        private void UpgradeVersion33To40(StreamingContext context)
        {
            // Deserialize board created prior to version 34
            if (Guid.Equals(guid, Guid.Empty))
            {
                guid = WhiteboardKey.GenerateReproducableBoardIdFromOldVersion33OwnerLoginAndBoardNumber(ownerLogin, (int)boardOrder);
            }
        }

        /// <summary>
        /// Called after the whole graph is deserialized, so the legacy list's items are usable.
        /// Each item is keyed by its own Guid. Without a legacy list, the dictionary read at
        /// construction is kept.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (backcompatibility_old_type_items != null)
            {
                items = new SharedDictionary<Guid, IWhiteboardItem>();
                foreach (IWhiteboardItem item in backcompatibility_old_type_items)
                {
                    items.Add(item.Guid, item);
                }
            }
        }

        /// <summary>
        /// Writes every field under the same keys the deserialization constructor reads, with Guids
        /// as strings. The older "boardNumber" key is not written.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(WhiteboardState));

            info.AddValue("WhiteboardState_guid", guid.ToString());
            info.AddValue("WhiteboardState_ownerLogin", ownerLogin);
            info.AddValue("WhiteboardState_parentBoardId", parentBoardId.ToString());
            info.AddValue("WhiteboardState_pageNumber", pageNumber);
            info.AddValue("WhiteboardState_boardOrder", boardOrder);
            info.AddValue("WhiteboardState_titleCaption", titleCaption);
            info.AddValue("WhiteboardState_sourceInjectId", sourceInjectId.ToString());
            info.AddValue("WhiteboardState_items", items);
            info.AddValue("WhiteboardState_isTrashed", isTrashed);
        }

        public WhiteboardState Clone()
        {
            // Keeps the board id; items are cloned by the copy constructor.
            return new WhiteboardState(this);
        }

        /// <summary>
        /// Copy with fresh board and item Guids from a new GuidSubstitutor. When retainBoardGuid is
        /// true, the board id is restored afterwards while the items keep their new ids.
        /// </summary>
        public WhiteboardState CloneWithUniqueItems(bool retainBoardGuid)
        {
            Guid oldGuid = guid;
            WhiteboardState newInstance = cloneThisBoardUniquely();
            if (retainBoardGuid)
            {
                newInstance.guid = oldGuid;
            }
            return newInstance;
        }

        /// <summary>
        /// Copy placed under another key: owner, id, parent board and page come from newBoardKey,
        /// and items get new Guids. Title, order, trashed flag and inject id carry over from this
        /// board.
        /// </summary>
        public WhiteboardState CloneWithNewKey(WhiteboardKey newBoardKey)
        {
            Guid oldSourceInjectId = sourceInjectId;
            WhiteboardState newInstance = cloneThisBoardUniquely();
            newInstance.ownerLogin = newBoardKey.OwnerLogin;
            newInstance.guid = newBoardKey.BoardId;
            newInstance.parentBoardId = newBoardKey.ParentBoardId;
            newInstance.pageNumber = newBoardKey.PageNumber;
            newInstance.sourceInjectId = oldSourceInjectId;
            return newInstance;
        }

        /// <summary>
        /// Substitution runs on the copy's own dictionary, so this board's keys and board id stay
        /// as they were.
        /// </summary>
        private WhiteboardState cloneThisBoardUniquely()
        {
            WhiteboardState newInstance = new WhiteboardState(this);
            newInstance.ApplyGuidSubstitution(new GuidSubstitutor());
            return newInstance;
        }

        #region Diff-passing
        /// <summary>
        /// Compares this (old) state with toValue (new) field by field and stores each changed
        /// field's new value, as bytes, under its tag. Items are diffed by InternalSyncObjectUtils.
        /// Returns false only when toValue is not a WhiteboardState. Returns true with a null
        /// result when nothing differs. E.g. if only the title changes from "A" to "B", the map is
        /// {4: bytes of "B"} serialized via protobuf.
        /// </summary>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            WhiteboardState newState = toValue as WhiteboardState;
            if (newState == null)
            {
                result = null;
                return false;
            }

            // Tag-to-bytes map; it is protobuf-serialized as a whole only if at least one entry is
            // present.
            Dictionary<byte, byte[]> differences = new Dictionary<byte, byte[]>();

            if (this.guid != newState.Guid)
            {
                differences[DIFF_FIELD_GUID] = newState.guid.ToByteArray();
            }

            if (this.ownerLogin != newState.ownerLogin)
            {
                differences[DIFF_FIELD_OWNER_LOGIN] = SerializeUtilsRawElement.ConvertStringToByteArray(newState.ownerLogin);
            }

            if (this.boardOrder != newState.boardOrder)
            {
                differences[DIFF_FIELD_BOARD_ORDER] = SerializeUtilsRawElement.ConvertDoubleToByteArray(newState.boardOrder);
            }

            if (this.titleCaption != newState.titleCaption)
            {
                differences[DIFF_FIELD_TITLE_CAPTION] = SerializeUtilsRawElement.ConvertStringToByteArray(newState.titleCaption);
            }

            if (this.parentBoardId != newState.parentBoardId)
            {
                differences[DIFF_FIELD_PARENT_BOARD_ID] = newState.parentBoardId.ToByteArray();
            }

            if (this.pageNumber != newState.pageNumber)
            {
                differences[DIFF_FIELD_PAGE_NUMBER] = SerializeUtilsRawElement.ConvertInt32ToByteArray(newState.pageNumber);
            }

            if (this.isTrashed != newState.isTrashed)
            {
                differences[DIFF_FIELD_IS_TRASHED] = SerializeUtilsRawElement.ConvertBoolToByteArray(newState.isTrashed);
            }

            byte[] collectionDiff;
            // Items get their own nested diff, so only changed entries travel rather than the
            // whole collection.
            if (InternalSyncObjectUtils.GenerateDiffForDictionary(diffGenerator, customSerializerGroup, this.items, newState.items, out collectionDiff))
            {
                differences[DIFF_FIELD_ITEMS] = collectionDiff;
            }

            if (this.sourceInjectId != newState.sourceInjectId)
            {
                differences[DIFF_FIELD_SOURCE_INJECT_ID] = newState.sourceInjectId.ToByteArray();
            }

            if (differences.Any())
            {
                result = ProtoSerializerUtils.ToByteArray(differences);
                return true;
            }

            result = null;
            return true;
        }

        /// <summary>
        /// Never mutates this board and returns a copy with only the tagged fields overwritten. A
        /// null diff returns this same instance rather than a copy. Feeding it the output of
        /// old.GenerateDiff(new) reproduces new's fields on a copy of old.
        /// </summary>
        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            if (diff == null)
            {
                return this;
            }

            WhiteboardState newInstance = new WhiteboardState(this);

            // If the bytes do not decode to the tag map, the unmodified copy is returned.
            Dictionary<byte, byte[]> diffs = ProtoSerializerUtils.FromByteArray(typeof(Dictionary<byte, byte[]>), diff) as Dictionary<byte, byte[]>;
            if (diffs != null)
            {
                if (diffs.ContainsKey(DIFF_FIELD_GUID))
                {
                    newInstance.guid = new Guid(diffs[DIFF_FIELD_GUID]);
                }

                if (diffs.ContainsKey(DIFF_FIELD_OWNER_LOGIN))
                {
                    newInstance.ownerLogin = SerializeUtilsRawElement.ConvertByteArrayToString(diffs[DIFF_FIELD_OWNER_LOGIN]);
                }

                if (diffs.ContainsKey(DIFF_FIELD_BOARD_ORDER))
                {
                    newInstance.boardOrder = SerializeUtilsRawElement.ConvertByteArrayToDouble(diffs[DIFF_FIELD_BOARD_ORDER]);
                }

                if (diffs.ContainsKey(DIFF_FIELD_TITLE_CAPTION))
                {
                    newInstance.titleCaption = SerializeUtilsRawElement.ConvertByteArrayToString(diffs[DIFF_FIELD_TITLE_CAPTION]);
                }

                if (diffs.ContainsKey(DIFF_FIELD_PARENT_BOARD_ID))
                {
                    newInstance.parentBoardId = new Guid(diffs[DIFF_FIELD_PARENT_BOARD_ID]);
                }

                if (diffs.ContainsKey(DIFF_FIELD_PAGE_NUMBER))
                {
                    newInstance.pageNumber = SerializeUtilsRawElement.ConvertByteArrayToInt32(diffs[DIFF_FIELD_PAGE_NUMBER]);
                }

                if (diffs.ContainsKey(DIFF_FIELD_IS_TRASHED))
                {
                    newInstance.isTrashed = SerializeUtilsRawElement.ConvertByteArrayToBool(diffs[DIFF_FIELD_IS_TRASHED]);
                }

                if (diffs.ContainsKey(DIFF_FIELD_ITEMS))
                {
                    // The item diff is applied to this board's original dictionary, and the result
                    // replaces the copy's cloned items in a newly wrapped dictionary.
                    newInstance.items = new SharedDictionary<Guid, IWhiteboardItem>(InternalSyncObjectUtils.ApplyDiffToDictionary(diffGenerator, customSerializerGroup, this.items, diffs[DIFF_FIELD_ITEMS]));
                }

                if (diffs.ContainsKey(DIFF_FIELD_SOURCE_INJECT_ID))
                {
                    newInstance.sourceInjectId = new Guid(diffs[DIFF_FIELD_SOURCE_INJECT_ID]);
                }
            }

            return newInstance;
        }

        #endregion

        public override string ToString()
        {
            // E.g. "Board <short id> page 0 (order 2) for <login>: 3 items from inject <short
            // id>"; the content part comes from ContentText.
            return string.Format("Board {0} page {1} (order {2}) for {3}: {4} from inject {5}", GuidUtils.GetShortVersionOfGuid(guid), pageNumber, boardOrder, ownerLogin, ContentText, GuidUtils.GetShortVersionOfGuid(sourceInjectId));
        }

        public Guid Guid { get { return guid; } }

        /// <summary>
        /// Built anew on each call from owner, id, parent board and page, so changing those fields
        /// changes later keys.
        /// </summary>
        public WhiteboardKey WhiteboardKey { get { return new WhiteboardKey(ownerLogin, guid, parentBoardId, pageNumber); } }

        /// <summary>
        /// Setters here write the field without raising OnChanged, unlike IsTrashed.
        /// </summary>
        public string OwnerLogin
        {
            get { return ownerLogin; }
            set { ownerLogin = value; }
        }

        public double BoardOrder
        {
            get { return boardOrder; }
            set { boardOrder = value; }
        }

        public string TitleCaption
        {
            get { return titleCaption; }
            set { titleCaption = value; }
        }


        public Guid SourceInjectId
        {
            get { return sourceInjectId; }
            set { sourceInjectId = value; }
        }

        public int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }

        public Guid ParentBoardId
        {
            get { return parentBoardId; }
            set { parentBoardId = value; }
        }

        /// <summary>
        /// Returns a new dictionary, so adding or removing keys on it leaves the board unchanged;
        /// the item objects themselves are shared.
        /// </summary>
        public Dictionary<Guid, IWhiteboardItem> ItemsByGuid { get { return new Dictionary<Guid, IWhiteboardItem>(items); } }

        /// <summary>
        /// Reading this removes text items whose text is null or empty before counting, without
        /// raising OnChanged. E.g. a board holding only one blank text item returns true and loses
        /// that item.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                purgeEmptyItems();
                return items.Count == 0;
            }
        }

        public string Synopsis
        {
            get
            {
                // E.g. order 2 gives "Whiteboard #2".
                return string.Format("Whiteboard #{0}", boardOrder);
            }
        }

        public string DetailsText
        {
            get
            {
                // Uses the first value in the dictionary's enumeration order. Its text is shown
                // only if that value is a text item; otherwise the item count is shown.
                if (items.Count > 0)
                {
                    if (items.Values.First() is WhiteboardTextItem)
                    {
                        return ((WhiteboardTextItem)items.Values.First()).Text;
                    }
                }

                return string.Format("{0} items", items.Count);
            }
        }

        public string AllTextOnBoard
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Each non-blank text item is trimmed and followed by a dashed separator line.
                if (items != null) { foreach (WhiteboardTextItem item in items.Values.OfType<WhiteboardTextItem>().Where(textItem => !string.IsNullOrWhiteSpace(textItem.Text))) { sb.AppendLine(item.Text.Trim()); sb.AppendLine("----------"); } }
                // The trim set has no '-', so the last separator's dashes remain; only surrounding
                // newlines, spaces and slashes are stripped.
                return sb.ToString().Trim(new char[] { '\r', '\n', ' ', '/' });
            }
        }

        public string ContentText
        {
            get
            {
                // Empty string for no items, otherwise the count; ToString and ContentEquals use
                // it.
                if (items != null && items.Count > 0)
                {
                    return string.Format("{0} items", items.Count);
                }
                return "";
            }
        }

        /// <summary>
        /// Runtime-only values: they are not written by protobuf, GetObjectData or the diff, and
        /// constructors and CopyStateFrom do not copy them.
        /// </summary>
        public double StartTimeInSeconds { get; set; }
        public double DurationInSeconds { get; set; }

        /// <summary>
        /// Protobuf view of the items under tag 5. The getter flattens the values. The setter
        /// rebuilds the dictionary by indexer, keyed by each item's Guid, so a repeated Guid keeps
        /// the last item. A null array yields an empty board.
        /// </summary>
        [ProtoMember(5)]
        public IWhiteboardItem[] ItemsForStorage
        {
            get
            {
                return items == null ? null : items.Values.ToArray();
            }
            set
            {
                items = new SharedDictionary<Guid, IWhiteboardItem>();
                if (value != null)
                {
                    foreach (IWhiteboardItem item in value)
                    {
                        items[item.Guid] = item;
                    }
                }
            }
        }

        public bool ContentEquals(WhiteboardState otherBoard)
        {
            // Compares only ContentText, so any two boards with the same item count compare as
            // equal.
            return this.ContentText == otherBoard.ContentText;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public IWhiteboardItem GetItem(Guid guid)
        {
            if (!items.ContainsKey(guid))
            {
                return null;
            }

            return items[guid];
        }

        public bool DoesItemExist(Guid guid)
        {
            return items.ContainsKey(guid);
        }

        /// <summary>
        /// Public entry to the same purge IsEmpty performs; no OnChanged is raised.
        /// </summary>
        public void PurgeEmptyItems()
        {
            purgeEmptyItems();
        }

        public void Clear()
        {
            items.Clear();
            fireChanged();
        }

        /// <summary>
        /// True whenever the source inject id is anything other than Guid.Empty.
        /// </summary>
        public bool IsCreatedFromInject { get { return sourceInjectId != Guid.Empty; } }

        /// <summary>
        /// Overwrites this instance in place while keeping its existing dictionary object, so
        /// holders of this board see the new state. Items are cloned and keyed by their own Guid.
        /// OnChanged is not raised, and StartTimeInSeconds/DurationInSeconds are not copied.
        /// </summary>
        public void CopyStateFrom(WhiteboardState other)
        {
            this.guid = other.guid;
            this.ownerLogin = other.OwnerLogin;
            this.boardOrder = other.BoardOrder;
            this.parentBoardId = other.ParentBoardId;
            this.pageNumber = other.PageNumber;
            this.isTrashed = other.IsTrashed;
            this.titleCaption = other.TitleCaption;
            this.sourceInjectId = other.SourceInjectId;
            items.Clear();
            if (other.items != null) { foreach (IWhiteboardItem item in other.items.Values) { items.Add(item.Guid, item.Clone()); } }
        }

        /// <summary>
        /// Lets a caller that changed an item object directly raise OnChanged.
        /// </summary>
        public void NotifyItemChanged()
        {
            fireChanged();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a subclass never equals a
            // plain WhiteboardState.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WhiteboardState)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the 397-multiply-and-xor combination wrap on overflow instead of
            // throwing.
            unchecked
            {
                int hashCode = guid.GetHashCode();
                hashCode = (hashCode * 397) ^ (ownerLogin != null ? ownerLogin.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ boardOrder.GetHashCode();
                hashCode = (hashCode * 397) ^ (titleCaption != null ? titleCaption.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ pageNumber.GetHashCode();
                hashCode = (hashCode * 397) ^ parentBoardId.GetHashCode();
                hashCode = (hashCode * 397) ^ isTrashed.GetHashCode();
                hashCode = (hashCode * 397) ^ (titleCaption != null ? titleCaption.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (items != null ? items.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ sourceInjectId.GetHashCode();
                return hashCode;
            }
        }

        protected bool Equals(WhiteboardState other)
        {
            // Field-by-field comparison; items go through static object.Equals, which defers to
            // the dictionary's own Equals.
            return guid.Equals(other.guid) && string.Equals(ownerLogin, other.ownerLogin) && boardOrder.Equals(other.boardOrder) && string.Equals(titleCaption, other.titleCaption) && Equals(items, other.items) && sourceInjectId.Equals(other.sourceInjectId) && isTrashed.Equals(other.isTrashed) && parentBoardId.Equals(other.parentBoardId) && pageNumber.Equals(other.pageNumber);
        }

        public static bool operator ==(WhiteboardState left, WhiteboardState right)
        {
            // Static object.Equals handles nulls first: two nulls compare equal, one null does
            // not.
            return Equals(left, right);
        }

        public static bool operator !=(WhiteboardState left, WhiteboardState right)
        {
            return !Equals(left, right);
        }

        private void purgeEmptyItems()
        {
            // Iterates over a snapshot of the keys so entries can be removed inside the loop. Only
            // text items with null or empty text are dropped; other item types are kept.
            foreach (Guid guid in items.Keys.ToList())
            {
                IWhiteboardItem item = items[guid];
                if (item is WhiteboardTextItem)
                {
                    WhiteboardTextItem textItem = (WhiteboardTextItem)item;
                    if (string.IsNullOrEmpty(textItem.Text))
                    {
                        items.Remove(guid);
                    }
                }
            }
        }

        private void fireChanged()
        {
            if (OnChanged != null)
            {
                // Handlers receive null event args and must read the board from the sender.
                OnChanged(this, null);
            }
        }

        public void UpdateStrokes(StrokeCollection strokes)
        {
        }

        public void AddStrokes(string createdBy, StrokeCollection strokes)
        {
            // The whole stroke collection becomes one new ink item with a fresh Guid, not one item
            // per stroke.
            WhiteboardInkItem whiteboardStrokes = new WhiteboardInkItem(Guid.NewGuid(), createdBy, strokes);
            items.Add(whiteboardStrokes.Guid, whiteboardStrokes);
            fireChanged();
        }

        /// <summary>
        /// Each stroke is mapped to the id of the item it belongs to, and whole items are removed.
        /// Removing one stroke of a multi-stroke ink item therefore removes the entire item.
        /// Strokes with no item id are skipped, the Set collapses repeated ids, and OnChanged fires
        /// even if nothing was removed.
        /// </summary>
        public void RemoveStrokes(StrokeCollection strokes)
        {
            Set<Guid> itemsToDelete = new Set<Guid>();
            foreach (Stroke stroke in strokes)
            {
                Guid strokeItemId = WhiteboardUtils.GetStrokeItemId(stroke);
                if (strokeItemId != Guid.Empty)
                {
                    itemsToDelete.Add(strokeItemId);
                }
            }
            foreach (Guid guid in itemsToDelete)
            {
                items.Remove(guid);
            }
            fireChanged();
        }

        public bool IsTrashed
        {
            get { return isTrashed; }
            set
            {
                // Fires OnChanged only when the value actually changes.
                if (isTrashed != value)
                {
                    isTrashed = value;
                    fireChanged();
                }
            }
        }

        public void UpdateWhiteboardItem(IWhiteboardItem newModel)
        {
            // Inserts or replaces by the item's Guid and stores the given object itself, not a
            // clone.
            items[newModel.Guid] = newModel;
            fireChanged();
        }

        /// <summary>
        /// One OnChanged for the whole batch rather than per item.
        /// </summary>
        public void UpdateWhiteboardItem(IEnumerable<IWhiteboardItem> newStates)
        {
            foreach (IWhiteboardItem state in newStates)
            {
                items[state.Guid] = state;
            }
            fireChanged();
        }

        /// <summary>
        /// Ids not on the board are skipped; OnChanged fires once even if nothing was removed.
        /// </summary>
        public void RemoveItems(IEnumerable<Guid> itemsToRemove)
        {
            foreach (Guid itemGuid in itemsToRemove)
            {
                if (items.ContainsKey(itemGuid))
                {
                    items.Remove(itemGuid);
                }
            }
            fireChanged();
        }

        public void AddItems(IEnumerable<IWhiteboardItem> itemsAdded)
        {
            foreach (IWhiteboardItem item in itemsAdded)
            {
                // Unlike AddItemsThatDontAlreadyExist, no existence check is made before Add.
                items.Add(item.Guid, item);
            }
            fireChanged();
        }

        /// <summary>
        /// Items whose Guid is already present are left as they are; OnChanged fires even if
        /// nothing new was added.
        /// </summary>
        public void AddItemsThatDontAlreadyExist(IEnumerable<IWhiteboardItem> itemsAdded)
        {
            foreach (IWhiteboardItem item in itemsAdded)
            {
                if (!items.ContainsKey(item.Guid))
                {
                    items.Add(item.Guid, item);
                }
            }
            fireChanged();
        }

        /// <summary>
        /// Substitutes the board id and each item's ids. The dictionary is emptied and refilled
        /// because item Guids may change and keys must follow them. Parent board and inject ids are
        /// not substituted, and OnChanged is not raised.
        /// </summary>
        public void ApplyGuidSubstitution(GuidSubstitutor substitutor)
        {
            guid = substitutor.GetSubstitution(guid);

            List<IWhiteboardItem> toAdd = items.Values.ToList();
            items.Clear();
            foreach (IWhiteboardItem whiteboardItem in toAdd)
            {
                whiteboardItem.ApplyGuidSubstution(substitutor);
                items[whiteboardItem.Guid] = whiteboardItem;
            }
        }

        /// <summary>
        /// Same empty-and-refill pattern as ApplyGuidSubstitution, rewriting content ids in each
        /// item for the given owner.
        /// </summary>
        public void ApplyContentSubstitution(ContentIdSubstitutor substitutor, Guid ownerId)
        {
            List<IWhiteboardItem> toAdd = items.Values.ToList();
            items.Clear();
            foreach (IWhiteboardItem whiteboardItem in toAdd)
            {
                whiteboardItem.ApplyContentSubstution(substitutor, ownerId);
                items[whiteboardItem.Guid] = whiteboardItem;
            }
        }

        /// <summary>
        /// Union of every item's content ids with duplicates removed; an item returning null is
        /// skipped. Array order is not meaningful.
        /// </summary>
        public string[] GetAllUsedContentIds()
        {
            HashSet<string> contentIds = new HashSet<string>();
            List<IWhiteboardItem> items = this.items.Values.ToList();
            foreach (IWhiteboardItem whiteboardItem in items)
            {
                IEnumerable<string> itemContentIds = whiteboardItem.GetAllUsedContentIds();
                if (itemContentIds != null)
                {
                    contentIds.UnionWith(itemContentIds);
                }
            }
            return contentIds.ToArray();
        }

        public bool AnyItems() { return items.Any(); }
        /// <summary>
        /// With no items, returns false without calling the predicate.
        /// </summary>
        public bool AnyItems(Func<IWhiteboardItem, bool> predicate) { return this.items.Count > 0 && this.items.Values.Any(predicate); }
    }
}

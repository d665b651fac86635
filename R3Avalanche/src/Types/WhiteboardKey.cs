/*
 * Identifies one whiteboard page by owner login, board GUID, page number and parent board GUID,
 * and carries it through protobuf and ISerializable serialization. The serialization constructor
 * tries three stored layouts in turn. For the oldest layout it derives a GUID from an owner and a
 * board number. Equality, hashing, the shared Comparer and the == and != operators all compare the
 * same four fields, so a key works as a dictionary key. Helper properties give short display
 * forms, a parent key, and top-level and has-value tests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    [ProtoBuf.ProtoContract]
    public struct WhiteboardKey : ISerializable
    {
        [ProtoBuf.ProtoMember(1)]
        private string ownerLogin;

        [ProtoBuf.ProtoMember(2)]
        private Guid boardId;

        [ProtoBuf.ProtoMember(3)]
        private int pageNumber;

        [ProtoBuf.ProtoMember(4)]
        private Guid parentBoardId;

        /// <summary>
        /// Builds a top-level key: the parent is Guid.Empty and the page number is 0.
        /// </summary>
        public WhiteboardKey(string ownerLogin, Guid boardId)
            : this(ownerLogin, boardId, Guid.Empty, 0)
        { }

        public WhiteboardKey(string ownerLogin, Guid boardId, Guid parentBoardId, int pageNumber)
        {
            this.ownerLogin = ownerLogin;
            this.boardId = boardId;
            this.pageNumber = pageNumber;
            this.parentBoardId = parentBoardId;
        }

        /// <summary>
        /// Each read supplies a fallback value (null, Guid.Empty, 0), so the checks below can tell
        /// which stored layout was present.
        /// </summary>
        public WhiteboardKey(SerializationInfo original_info, StreamingContext context)
        {
            var info = original_info.GetDeserializer(context, typeof(WhiteboardKey));
            ownerLogin = info.GetString("WhiteboardKey_ownerLogin", null);
            boardId = (Guid)info.GetValue("WhiteboardKey_boardId", typeof(Guid), Guid.Empty);
            parentBoardId = (Guid)info.GetValue("WhiteboardKey_parentBoardId", typeof(Guid), Guid.Empty);
            pageNumber = info.GetInt32("WhiteboardKey_pageNumber", 0);

            // A null owner or an empty board id means the current prefixed names were not found.
            // The unprefixed names are tried next, and boardId is stored as a string that is
            // parsed back into a Guid.
            if (ownerLogin == null || boardId.Equals(Guid.Empty))
            {
                ownerLogin = info.GetString("ownerLogin", null);
                boardId = new Guid(info.GetString("boardId", Guid.Empty.ToString()));
            }

            // If the key is still unresolved, fall back to an owner plus an integer board number,
            // trying the prefixed names first and then the bare names. A board number left at -1
            // makes the generator throw SerializationException, so deserialization fails instead
            // of producing an empty key.
            if (ownerLogin == null || boardId.Equals(Guid.Empty))
            {
                string legacyOwnerLogin = info.GetString("WhiteboardKey_OwnerLogin", null);
                int legacyBoardNumber = info.GetInt32("WhiteboardKey_BoardNumber", -1);

                legacyOwnerLogin = legacyOwnerLogin ?? info.GetString("OwnerLogin", null);
                legacyBoardNumber = legacyBoardNumber == -1 ? info.GetInt32("BoardNumber", -1) : legacyBoardNumber;

                boardId = GenerateReproducableBoardIdFromOldVersion33OwnerLoginAndBoardNumber(legacyOwnerLogin, legacyBoardNumber);
                ownerLogin = legacyOwnerLogin;
            }
        }

        /// <summary>
        /// Builds a 32-digit string and parses it as a GUID: the owner's hash as an unsigned value
        /// padded to 26 digits, then the board number padded to 6. Example: hash 123 and board 5
        /// give 26 digits ending in 123, followed by 000005. owner_login must be non-null because
        /// its hash is taken. A board number above 999999 pushes the string past 32 digits, which
        /// the Guid constructor rejects.
        /// </summary>
        public static Guid GenerateReproducableBoardIdFromOldVersion33OwnerLoginAndBoardNumber(string owner_login, int board_number)
        {
            if (board_number >= 0)
            {
                return new Guid(String.Format("{0:00000000000000000000000000}{1:000000}", unchecked((uint)owner_login.GetHashCode()), board_number));
            }

            throw new SerializationException("Trying to generate a GUID boardId from a non-version-3.3 whiteboard. The board's board number is less than zero.");
        }

        #region ISerializable Members

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // These names match the ones the serialization constructor reads first, so a round
            // trip resolves in its first step.
            var info = original_info.GetSerializer(context, typeof(WhiteboardKey));
            info.AddValue("WhiteboardKey_ownerLogin", ownerLogin);
            info.AddValue("WhiteboardKey_boardId", boardId);
            info.AddValue("WhiteboardKey_parentBoardId", parentBoardId);
            info.AddValue("WhiteboardKey_pageNumber", pageNumber);
        }

        #endregion

        public string OwnerLogin
        {
            get { return ownerLogin; }
            set { ownerLogin = value; }
        }
        /// <summary>
        /// Returns a unique GUID which corresponds to this board number.
        /// </summary>
        public Guid BoardId
        {
            get { return boardId; }
            set { boardId = value; }
        }
        /// <summary>
        /// Returns a unique GUID which correspondts to the <see cref="BoardId"/> of this board's parent. If this value is <see cref="Guid.Empty"/>
        /// it indicates that the board has no parent.
        /// </summary>
        public Guid ParentBoardId
        {
            get { return parentBoardId; }
            set { parentBoardId = value; }
        }
        /// <summary>
        /// Returns the page number when this board was propagated
        /// </summary>
        public int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }
        /// <summary>
        /// Returns a copy of this struct, since WhiteboardKey is a value type.
        /// </summary>
        public WhiteboardKey Key
        {
            get { return this; }
        }

        #region IEquality<WhiteboardKey> Members

        /// <summary>
        /// Delegates to the struct's own Equals and GetHashCode, so it applies exactly the same
        /// four-field rules.
        /// </summary>
        public static readonly IEqualityComparer<WhiteboardKey> Comparer = new WhiteboardKeyEqualityComparer();

        public static bool operator ==(WhiteboardKey left, WhiteboardKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(WhiteboardKey left, WhiteboardKey right)
        {
            return !left.Equals(right);
        }

        private sealed class WhiteboardKeyEqualityComparer : IEqualityComparer<WhiteboardKey>
        {
            #region IEqualityComparer<WhiteboardKey> Members

            public bool Equals(WhiteboardKey x, WhiteboardKey y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(WhiteboardKey obj)
            {
                return obj.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// Owner logins compare ordinally, with two nulls counting as equal. Two keys that differ
        /// only in page number or parent are distinct.
        /// </summary>
        public bool Equals(WhiteboardKey other)
        {
            return string.Equals(ownerLogin, other.ownerLogin) && boardId.Equals(other.boardId) && pageNumber == other.pageNumber && parentBoardId.Equals(other.parentBoardId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is WhiteboardKey && Equals((WhiteboardKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the fields by multiplying by 397 and XOR-ing in unchecked arithmetic,
                // so overflow wraps instead of throwing. A null owner contributes 0.
                int hashCode = (ownerLogin != null ? ownerLogin.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ boardId.GetHashCode();
                hashCode = (hashCode * 397) ^ pageNumber;
                hashCode = (hashCode * 397) ^ parentBoardId.GetHashCode();
                return hashCode;
            }
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // The output is bracketed and pipe-separated. It holds the owner passed through
            // Utilities.Truncate with 8 (or "No owner"), then the short board id joined to the
            // page number by a hyphen, then the parent description.
            var owner = Utilities.Truncate(OwnerLogin ?? "No owner", 8);
            var parentBoardDescription = !parentBoardId.Equals(Guid.Empty) ? String.Format("Parent={0}", ParentBoardIdShortVersion) : "No Parent";

            return String.Format("[Whiteboard|{0}|{1}-{2}|{3}]", owner, BoardIdShortVersion, PageNumber, parentBoardDescription);
        }
        
        #endregion

        /// <summary>
        /// True only when both an owner login and a non-empty board id are set; None fails both
        /// tests.
        /// </summary>
        public bool HasValue
        {
            get { return ownerLogin != null && !boardId.Equals(Guid.Empty); }
        }

        public static WhiteboardKey None = new WhiteboardKey(null, Guid.Empty);

        /// <summary>
        /// GUIDs are really long strings. While this is meant to be used as an identifier instead of a string, sometimes it's worth seeing
        /// something more recognizable. This will give a 6 character guid that's "recogniable" only to people the user actually collaborated
        /// with, or developers familiar with the whiteboards.
        /// </summary>
        public string BoardIdShortVersion
        {
            get { return boardId.GetShortVersionOfGuid(); }
        }

        public string ParentBoardIdShortVersion
        {
            get { return parentBoardId.GetShortVersionOfGuid(); }
        }

        /// <summary>
        /// A top-level key returns itself. Otherwise the parent key keeps the owner but gets page 0
        /// and no parent of its own, so the child's page number is not carried over.
        /// </summary>
        public WhiteboardKey ParentKey
        {
            get
            {
                if (parentBoardId.Equals(Guid.Empty))
                {
                    return this;
                }
                return new WhiteboardKey(ownerLogin, parentBoardId);
            }
        }
        
        public bool IsTopLevelBoard
        {
            get { return ParentBoardId.Equals(Guid.Empty); }
        }
    }
}

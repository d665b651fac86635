/*
 * Describes a user group as an immutable pair of id and name with value equality, plus one
 * predefined "Everyone" group that is recognised as special by either its name or its id. Equality
 * needs both id and name to match, and the hash mixes the same two fields so that equal groups
 * hash alike in dictionaries and sets.
 */
using System;

namespace R3.Avalanche.Types
{

    [Serializable]
    public class GroupDetails
    {
        private Guid groupId;
        private string groupName;

        public GroupDetails(Guid groupId, string groupName)
        {
            this.groupId = groupId;
            this.groupName = groupName;
        }

        public Guid GroupId
        {
            get { return groupId; }
        }

        public string GroupName
        {
            get { return groupName; }
        }

        /// <summary>
        /// A fixed id keeps this group identical across runs, so IsSpecialGroup can test either
        /// field against it.
        /// </summary>
        public static readonly GroupDetails Everyone = new GroupDetails(new Guid("052f5bd5-6486-4f4e-b928-7dc698b78667"), "Everyone");

        public bool Equals(GroupDetails obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj.groupId.Equals(groupId) && Equals(obj.groupName, groupName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type test means an instance of a derived class never equals a
            // GroupDetails, even when its fields match.
            if (obj.GetType() != typeof (GroupDetails))
            {
                return false;
            }
            return Equals((GroupDetails) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing; a null
                // name contributes 0.
                return (groupId.GetHashCode()*397) ^ (groupName != null ? groupName.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return groupName;
        }

        public static bool IsSpecialGroup(string groupName)
        {
            // The comparison is ordinal and case-sensitive, so "everyone" is not special and null
            // gives false.
            if (GroupDetails.Everyone.groupName == groupName)
            {
                return true;
            }

            return false;
        }

        public static bool IsSpecialGroup(Guid groupId)
        {

            if (GroupDetails.Everyone.groupId == groupId)
            {
                return true;
            }

            return false;
        }
    }
}

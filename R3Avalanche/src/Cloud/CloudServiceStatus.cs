/*
 * Holds a service's state and status message under its own string key. New statuses start in
 * Initialising. SetMessage changes state and message together, Clone copies all three fields into
 * a new instance, and equality compares those same three fields.
 */
using System;

using ProtoBuf;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [ProtoContract]
    public class CloudServiceStatus
    {
        [ProtoMember(1)]
        public virtual string UniqueId { get; set; }

        [ProtoMember(2)]
        public virtual CloudServiceState State { get; set; }

        [ProtoMember(3)]
        public virtual string StatusMessage { get; set; }

        /// <summary>
        /// Leaves State at the enum's default and StatusMessage null; Clone builds on it through
        /// its object initializer.
        /// </summary>
        protected CloudServiceStatus()
        {
        }

        public CloudServiceStatus(string uniqueId) : this()
        {
            UniqueId = uniqueId;
            State = CloudServiceState.Initialising;
        }

        /// <summary>
        /// The copy keeps the same UniqueId, so it equals the source until either one changes.
        /// </summary>
        public virtual CloudServiceStatus Clone()
        {
            return new CloudServiceStatus
            {
                UniqueId = UniqueId,
                State = State,
                StatusMessage = StatusMessage
            };
        }

        public void SetMessage(CloudServiceState state, string message)
        {
            State = state;
            StatusMessage = message;
        }

        #region Equals/gethashcode

        protected bool Equals(CloudServiceStatus other)
        {
            return string.Equals(UniqueId, other.UniqueId) && State.Equals(other.State) && string.Equals(StatusMessage, other.StatusMessage);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((CloudServiceStatus)obj);
        }

        /// <summary>
        /// Hashes the same three fields that Equals compares, so equal statuses give equal hashes;
        /// with a null UniqueId the chain starts at 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (UniqueId != null ? UniqueId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ State.GetHashCode();
                hashCode = (hashCode * 397) ^ (StatusMessage != null ? StatusMessage.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion
    }
}

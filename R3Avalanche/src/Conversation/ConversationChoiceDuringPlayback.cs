/*
 * Pairs a conversation choice with flags describing it during playback: whether it recurs from
 * another segment, was already selected before, or is hidden by the current segment. The
 * constructor copies the reference choice and keeps its Guid, so the wrapper equals the original
 * choice and hashes the same. Serialization extends the base: base data is read or written first,
 * then two of the flags follow under their own prefixed keys.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Conversation
{
    [Serializable]
    public class ConversationChoiceDuringPlayback : ConversationChoice
    {
        private bool recurringFromAnotherSegment;
        private bool alreadySelectedBefore;
        /// <summary>
        /// GetObjectData does not write this flag and the deserializing constructor does not read
        /// it, so a deserialized instance has it false.
        /// </summary>
        private bool hiddenByCurrentSegment;

        /// <summary>
        /// base(reference, false) keeps the reference's Guid instead of making a new one.
        /// </summary>
        public ConversationChoiceDuringPlayback(ConversationChoice reference, bool recurringFromAnotherSegment, bool alreadySelectedBefore, bool hiddenByCurrentSegment)
            :base(reference, false)
        {
            this.recurringFromAnotherSegment = recurringFromAnotherSegment;
            this.alreadySelectedBefore = alreadySelectedBefore;
            this.hiddenByCurrentSegment = hiddenByCurrentSegment;
        }

        #region Serialization/deserialization bits
        protected ConversationChoiceDuringPlayback(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            // The base constructor has already read its keys; this reads the subclass keys through
            // a deserializer tied to this type.
            var info = Versioning.GetDeserializer(original_info, context, typeof(ConversationChoiceDuringPlayback));

            recurringFromAnotherSegment = info.GetBoolean("ConversationChoiceDuringPlayback_recurringFromAnotherSegment");
            alreadySelectedBefore = info.GetBoolean("ConversationChoiceDuringPlayback_alreadySelectedBefore");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Base keys are written first, matching the order of reads in the deserializing
            // constructor.
            base.GetObjectData(original_info, context);

            var info = Versioning.GetSerializer(original_info, context, typeof(ConversationChoiceDuringPlayback));

            info.AddValue("ConversationChoiceDuringPlayback_recurringFromAnotherSegment", recurringFromAnotherSegment);
            info.AddValue("ConversationChoiceDuringPlayback_alreadySelectedBefore", alreadySelectedBefore);
        }
        #endregion


        public bool RecurringFromAnotherSegment
        {
            get { return recurringFromAnotherSegment; }
            set { recurringFromAnotherSegment = value; }
        }

        public bool AlreadySelectedBefore
        {
            get { return alreadySelectedBefore; }
            set { alreadySelectedBefore = value; }
        }

        public bool HiddenByCurrentSegment
        {
            get { return hiddenByCurrentSegment; }
            set { hiddenByCurrentSegment = value; }
        }

    }
}

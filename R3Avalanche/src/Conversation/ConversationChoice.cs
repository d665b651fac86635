/*
 * Models one selectable option in a conversation tree: its short and long prompt text, the segment
 * it leads to, how many times it may be asked, and a kind that decides whether the prompt can be
 * edited or the option reordered. Identity rests on a Guid made in the main constructor and kept
 * or replaced by the copy constructor. Equals and GetHashCode use only that Guid, so copies that
 * keep it act as the same choice in collections. The static factories build the special kinds by
 * constructing a plain choice and then setting its type.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Conversation
{
    [Serializable]
    public class ConversationChoice : ISerializable
    {
        /// <summary>
        /// Identity of the choice; readonly, so it is fixed once a constructor assigns it, and it
        /// is the only value Equals and GetHashCode look at.
        /// </summary>
        private readonly Guid guid;
        /// <summary>
        /// Starts at 1 in the main constructor and is also the fallback used when deserializing.
        /// </summary>
        private int maximumAsksAllowed;
        private string briefPrompt;
        private string fullPrompt;
        private bool autoSelectIfLastChoice;
        /// <summary>
        /// Null for choices built through the two-string constructor; the copy constructor passes
        /// this same segment reference to the copy, so both point at one segment object.
        /// </summary>
        private ConversationSegment targetSegment;
        private bool recurring;
        /// <summary>
        /// Assigned only inside this class, by constructors and factories; the Type property
        /// exposes it read-only.
        /// </summary>
        private ConversationChoiceType type;

        public const string DEFAULT_CHOICE_BRIEF_TEXT = "Enter choice";
        public const string DEFAULT_CHOICE_FULL_TEXT = "Enter choice text";
        public const string DEFAULT_FIRST_CHOICE_BRIEF_TEXT = "Continue";
        public const string DEFAULT_FIRST_CHOICE_FULL_TEXT = "Continue with phone call";

        /// <summary>
        /// Chains to the three-argument constructor with a null target, which creates the Guid and
        /// sets the ask limit to 1; the body then sets the prompts and type to the same values
        /// again.
        /// </summary>
        public ConversationChoice(string briefPrompt, string fullPrompt) 
            : this(briefPrompt, fullPrompt, null)
        {
            this.briefPrompt = briefPrompt;
            this.fullPrompt = fullPrompt;
            this.type = ConversationChoiceType.Choice;
        }

        public ConversationChoice(string briefPrompt, string fullPrompt, ConversationSegment targetSegment)
        {
            // A fresh Guid on each construction, so two choices made with identical prompts still
            // differ under Equals.
            this.guid = Guid.NewGuid();
            this.briefPrompt = briefPrompt;
            this.fullPrompt = fullPrompt;
            this.targetSegment = targetSegment;
            this.type = ConversationChoiceType.Choice;

            // One ask by default; recurring and autoSelectIfLastChoice keep their false default.
            this.maximumAsksAllowed = 1;
        }

        /// <summary>
        /// Copies every field. With createNewGuid false the copy keeps the reference's Guid and so
        /// equals it and hashes the same; with true it is a separate choice that still shares the
        /// target segment object.
        /// </summary>
        public ConversationChoice(ConversationChoice reference, bool createNewGuid)
        {
            this.guid = (createNewGuid ? Guid.NewGuid() : reference.guid);
            this.maximumAsksAllowed = reference.maximumAsksAllowed;
            this.briefPrompt = reference.briefPrompt;
            this.fullPrompt = reference.fullPrompt;
            this.targetSegment = reference.targetSegment;
            this.recurring = reference.recurring;
            this.autoSelectIfLastChoice = reference.autoSelectIfLastChoice;
            type = reference.type;
        }

        /// <summary>
        /// Type is set after construction because it has no public setter; the result has no target
        /// segment and an ask limit of 1. The sibling factories below follow the same pattern with
        /// their own fixed text and type.
        /// </summary>
        public static ConversationChoice NewPleaseRepeatChoice()
        {
            var retVal = new ConversationChoice("Please repeat", "Please repeat");
            retVal.type = ConversationChoiceType.PleaseRepeatChoice;
            return retVal;
        }

        public static ConversationChoice NewDefaultContinueChoice()
        {
            var retVal = new ConversationChoice("Default continue", "Default continue");
            retVal.type = ConversationChoiceType.DefaultContinue;
            return retVal;
        }

        public static ConversationChoice NewHangupChoice()
        {
            var retVal = new ConversationChoice("Hang up", "Hang up");
            retVal.type = ConversationChoiceType.HangupChoice;
            return retVal;
        }

        public static ConversationChoice NewEndConversationChoice()
        {
            var retVal = new ConversationChoice("End Conversation", "End Conversation");
            retVal.type = ConversationChoiceType.EndConversation;
            return retVal;
        }

        public static ConversationChoice NewSomethingMentionedBeforeChoice()
        {
            var retVal = new ConversationChoice("Something from before...", "Something from before...");
            retVal.type = ConversationChoiceType.SomethingFromBefore;
            return retVal;
        }

        public static ConversationChoice NewDiscardedBranchHolderChoice()
        {
            var retVal = new ConversationChoice("Discarded", "Discarded");
            retVal.type = ConversationChoiceType.DiscardedBranchHolder;
            return retVal;
        }

        public static ConversationChoice NewStandardUnlinkedChoice()
        {
            // Both prompts take the full default text, and the target stays null, unlike the next
            // factory.
            var retVal = new ConversationChoice(DEFAULT_CHOICE_FULL_TEXT, DEFAULT_CHOICE_FULL_TEXT);
            retVal.type = ConversationChoiceType.Choice;
            return retVal;
        }

        public static ConversationChoice NewStandardChoiceLinkedToEmptySegment()
        {
            // The object initializer runs after the constructor, so it replaces the null target
            // with a new empty segment and the choice already leads somewhere.
            var retVal = new ConversationChoice(DEFAULT_CHOICE_FULL_TEXT, DEFAULT_CHOICE_FULL_TEXT)
            {
                type = ConversationChoiceType.Choice,
                targetSegment = new ConversationSegment()
            };
            return retVal;
        }

        #region Serialization / deserialization
        protected ConversationChoice(SerializationInfo original_info, StreamingContext context)
        {
            // Reads go through the Versioning wrapper for this type rather than the raw
            // SerializationInfo; every key read here must match one written in GetObjectData.
            var info = Versioning.GetDeserializer(original_info, context, typeof(ConversationChoice));

            this.guid = (Guid)info.GetValue("ConversationChoice_guid", typeof(Guid));
            // Ask limit, type and auto-select are read with a fallback argument (1, Choice, false)
            // that matches the constructor defaults; the other keys are read without one.
            this.maximumAsksAllowed = info.GetInt32("ConversationChoice_maximumAsksAllowed", 1);
            this.briefPrompt = info.GetString("ConversationChoice_briefPrompt");
            this.fullPrompt = info.GetString("ConversationChoice_fullPrompt");
            this.targetSegment = (ConversationSegment)info.GetValue("ConversationChoice_targetSegment", typeof(ConversationSegment));
            this.recurring = info.GetBoolean("ConversationChoice_recurring");
            this.type = (ConversationChoiceType)info.GetValue("ConversationChoice_type", typeof(ConversationChoiceType), ConversationChoiceType.Choice);
            this.autoSelectIfLastChoice = info.GetBoolean("ConversationChoice_autoSelect", false);
        }

        /// <summary>
        /// Virtual so a subclass can add its own keys after these; the ConversationChoice_ prefix
        /// keeps these keys apart from a subclass's in the same SerializationInfo.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            var info = Versioning.GetSerializer(original_info, context, typeof(ConversationChoice));

            info.AddValue("ConversationChoice_guid", this.guid);
            info.AddValue("ConversationChoice_maximumAsksAllowed", this.maximumAsksAllowed);
            info.AddValue("ConversationChoice_briefPrompt", this.briefPrompt);
            info.AddValue("ConversationChoice_fullPrompt", this.fullPrompt);
            info.AddValue("ConversationChoice_targetSegment", this.targetSegment);
            info.AddValue("ConversationChoice_recurring", this.recurring);
            info.AddValue("ConversationChoice_type", this.type);
            info.AddValue("ConversationChoice_autoSelect", this.autoSelectIfLastChoice);
        }
        #endregion

        public string BriefPrompt
        {
            get { return briefPrompt; }
            set { briefPrompt = value; }
        }
        public string FullPrompt
        {
            get { return fullPrompt; }
            set { fullPrompt = value; }
        }

        public ConversationSegment TargetSegment
        {
            get { return targetSegment; }
            set { targetSegment = value; }
        }

        public bool Recurring
        {
            get { return recurring; }
            set { recurring = value; }
        }

        /// <summary>
        /// A value of 1 means it can only be asked once, a value of 2 means it can be asked twice... etc.
        /// </summary>
        public int MaximumAsksAllowed
        {
            get { return maximumAsksAllowed; }
            set { maximumAsksAllowed = value; }
        }

        public bool AutoSelectIfLastChoice
        {
            get { return autoSelectIfLastChoice; }
            // Besides storing the flag, a DefaultContinue choice has both prompts rewritten: true
            // sets each to "Auto continue", false sets each to DEFAULT_FIRST_CHOICE_BRIEF_TEXT
            // ("Continue"), overwriting any earlier text. Other types keep their prompts.
            set
            {
                autoSelectIfLastChoice = value;

                if (type == ConversationChoiceType.DefaultContinue)
                {
                    briefPrompt = (value ? "Auto continue" : DEFAULT_FIRST_CHOICE_BRIEF_TEXT);
                    fullPrompt = (value ? "Auto continue" : DEFAULT_FIRST_CHOICE_BRIEF_TEXT);
                }
            }
        }


        public Guid Guid
        {
            get { return guid; }
        }

        public ConversationChoiceType Type
        {
            get { return type; }
        }


        public bool IsChoicePromptEditable
        {
            get
            {
                // Only plain choices have editable prompts; every special type made by the
                // factories returns false.
                return (this.type == ConversationChoiceType.Choice);
            }
        }

        public bool IsChoiceReorderable
        {
            get
            {
                // Hang-up, default-continue and discarded-holder choices stay in place; every
                // other type, including please-repeat, end-conversation and something-from-before,
                // can be reordered.
                return (this.type != ConversationChoiceType.HangupChoice) && (this.type != ConversationChoiceType.DefaultContinue)
                    && (this.type != ConversationChoiceType.DiscardedBranchHolder);
            }
        }

        public override string ToString()
        {
            // Returns the brief prompt, which is null if a constructor was given null.
            return BriefPrompt;
        }

        #region Equality/ GetHashCode
        /// <summary>
        /// For conversation choices, equality comes down to identical GUIDs
        /// </summary>
        public override bool Equals(object obj)
        {
            // Uses as, so a ConversationChoiceDuringPlayback with the same Guid also counts as
            // equal, while null or any other type gives false.
            ConversationChoice typedObj = obj as ConversationChoice;
            if (typedObj == null) return false;

            if (this.guid != typedObj.guid) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes the Guid alone, in line with Equals, so equal choices land in the same hash
            // bucket.
            return this.guid.GetHashCode();
        }
        #endregion

    }
}

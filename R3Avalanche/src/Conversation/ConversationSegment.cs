using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Conversation
{
	/// <summary>
	/// This object models a single segment of a conversation.
	/// </summary>
	[Serializable]
	public class ConversationSegment : ISerializable
	{
		private Guid guid;

		private readonly List<ConversationChoice> choices;                        // List of choices leaving this segment and the segments that they target.
		private readonly Set<Guid> recurringChoicesToHide; // Set of guids of validated choices that were in the parent conversation when this was duplicated.

		private bool recordAfterPlayback;        // Whether a recording should be made at the end of this segment.
		private string audioClipName;            // Pre-recorded audio clip identification.
		private string description;              // Description of this conversation segment.

		private bool bounceBack;                 // Whether this segment should play again after a choice is made from its children.

		public ConversationSegment()
		{
			// Each new segment gets a fresh identity. Deserialization restores the stored guid
			// instead, so clip names containing it still match after loading.
			guid = Guid.NewGuid();
			choices = new List<ConversationChoice>();
			recurringChoicesToHide = new Set<Guid>();
			recordAfterPlayback = true;
			bounceBack = true;
		}

		#region Serialisation

		protected ConversationSegment(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ConversationSegment));
			guid                = (Guid)info.GetValue("ConversationSegment_guid", typeof(Guid));
			choices             = (List<ConversationChoice>)info.GetValue("ConversationSegment_choices", typeof(List<ConversationChoice>));
			// Data saved without this key loads an empty set, so the field is never null after
			// loading.
			recurringChoicesToHide = (Set<Guid>)info.GetValue("ConversationSegment_recurringChoicesToHide", typeof(Set<Guid>), new Set<Guid>());
			recordAfterPlayback = info.GetBoolean("ConversationSegment_recordAfterPlayback");
			audioClipName       = info.GetString("ConversationSegment_audioClipName");
			description         = info.GetString("ConversationSegment_description");
		    // The stored key keeps the name "repeatRecurring", so renaming it would stop existing
		    // data from loading this flag. Data without the key loads as false, while the
		    // constructor defaults to true.
		    bounceBack          = info.GetBoolean("ConversationSegment_repeatRecurring", false);
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ConversationSegment));
			info.AddValue("ConversationSegment_guid", guid);
			info.AddValue("ConversationSegment_choices", choices);
			info.AddValue("ConversationSegment_recurringChoicesToHide", recurringChoicesToHide);
			info.AddValue("ConversationSegment_recordAfterPlayback", recordAfterPlayback);
			info.AddValue("ConversationSegment_audioClipName", audioClipName);
			info.AddValue("ConversationSegment_description", description);
			info.AddValue("ConversationSegment_repeatRecurring", bounceBack);
		}
		#endregion

		/// <summary>
		/// Get the unique identifier for this segment
		/// </summary>
		public Guid Guid
		{
			get { return guid; }
		}

		/// <summary>
		/// Get the collection of choices that target this choice.  Use a defensive copy to prevent unintentional changes.
		/// </summary>
		public List<ConversationChoice> Choices
		{
			// Only the list is copied. The ConversationChoice objects are shared, so changing one
			// still affects this segment.
			get { return new List<ConversationChoice>(choices); }
		}


		/// <summary>
		/// Tells whether or not it is allowed to add a new choice to this segment
		/// </summary>
		public bool AllowsChoicesToBeAdded
		{
			get { return true; }
		}

		/// <summary>
		/// Get or set the audio clip identifier that is played when this segment is played.
		/// </summary>
		public string AudioClipName
		{
			get { return audioClipName; }
			set { audioClipName = value; }
		}

	    public bool HasBorrowedAudio
	    {
	        get
	        {
	            if(audioClipName == null) return false;
	            if (audioClipName == ConversationPlan.AUDIO_NAME_PHONE_BYE || audioClipName == ConversationPlan.AUDIO_NAME_PHONE_HELLO) return false;
	            // Audio counts as borrowed when the clip name does not contain this segment's guid
	            // text. A null name or the shared phone hello and bye clips never count.
	            return !audioClipName.Contains(guid.ToString());
	        }
	    }

		/// <summary>
		/// Get or set the description of this conversation segment.
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Get or set the flag to say whether a recording should be made at the end of playback of this conversation segment.
		/// </summary>
		public bool RecordAfterPlayback
		{
			get { return recordAfterPlayback; }
			set { recordAfterPlayback = value; }
		}

		public Set<Guid> RecurringChoicesToHide
		{
			get { return recurringChoicesToHide; }
			set {
				// Values are copied into the existing set rather than replacing it, so references
				// obtained from the getter stay live. Null simply clears it.
				recurringChoicesToHide.Clear();
				if (value != null) recurringChoicesToHide.Include(value.ToArray());
			}
		}

		/// <summary>
		/// Get a flag to say whether this segment has any prior recurring choices that are hidden.
		/// </summary>
		public bool IsAnyPriorChoiceHidden
		{
			get { return recurringChoicesToHide.Count > 0; }
		}

		/// <summary>
		/// Get whether a particular prior choice is hidden.
		/// </summary>
		public bool IsPriorChoiceHidden(ConversationChoice choice)
		{
			// A null choice throws NullReferenceException here and in SetPriorChoiceHidden.
			return recurringChoicesToHide.Contains(choice.Guid);
		}

		/// <summary>
		/// Set whether a particular prior choice is hidden.
		/// </summary>
		public void SetPriorChoiceHidden(ConversationChoice choice, bool hidden)
		{
			if (hidden)
			{
				recurringChoicesToHide.Include(choice.Guid);
			}
			else
			{
				recurringChoicesToHide.Exclude(choice.Guid);
			}
		}

	    /// <summary>
	    /// Get or set whether this segment should be repeated after a choice is made from its children.  If this is
	    /// off, this can be thought of as a sentence that does not repeat itself once someone has finished the 
	    /// conversational strand begun with this segment.
	    /// </summary>
	    public bool BounceBack
	    {
	        get
	        {
	            return bounceBack;
	        }
	        set
	        {
                bounceBack = value;
	        }
	    }

	    /// <summary>
        /// Get or set whether this conversation segment has default continue.
        /// </summary>
        public bool DefaultContinueAvailable
        {
            get { return hasChoiceOfType(ConversationChoiceType.DefaultContinue); }
            set
            {
                bool wanted_default_continue = value;
                if(hasChoiceOfType(ConversationChoiceType.DefaultContinue) != wanted_default_continue)
                {
                    if(wanted_default_continue)
                    {
                        addChoice(ConversationChoice.NewDefaultContinueChoice());
                    }
                    else
                    {
                        // Removing only the first match is enough while choices are added through
                        // addChoice, which keeps at most one default continue.
                        for(int i = 0; i < choices.Count;i ++)
                        {
                            if(choices[i].Type == ConversationChoiceType.DefaultContinue)
                            {
                                choices.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get or set whether this conversation segment is the last segment in the current strand
        /// and default continue is available, whether to automatically perform a default continue
        /// without wating for user confirmation.
        /// </summary>
        public bool DefaultContinueSelectedAutomatically
        {
            get
            {
                ConversationChoice def_continue = findFirstChoiceOfType(ConversationChoiceType.DefaultContinue);
                if(def_continue == null) return false;
                return def_continue.AutoSelectIfLastChoice;
            }
            set
            {
                // Setting true creates a default continue if there is none. Setting false only
                // clears the flag and never removes the choice.
                if(value && !hasChoiceOfType(ConversationChoiceType.DefaultContinue)) addChoice(ConversationChoice.NewDefaultContinueChoice());
                ConversationChoice def_continue = findFirstChoiceOfType(ConversationChoiceType.DefaultContinue);
                if(def_continue != null) def_continue.AutoSelectIfLastChoice = value;
            }
        }

		public ConversationSegmentBehaviour Behaviour
		{
			get
			{
				// The auto-select check must come first. A lone default continue that is also
				// available would otherwise always map to waiting for the user. A lone hangup
				// choice falls through to showing choices.
				if (choices.Count == 1 && DefaultContinueSelectedAutomatically) return ConversationSegmentBehaviour.SayItThenKeepTalking;
				if (choices.Count == 1 && DefaultContinueAvailable) return ConversationSegmentBehaviour.SayItThenWaitForUserReadyBeforeContinuing;
				else if (choices.Count == 0) return ConversationSegmentBehaviour.SayItThenConversationEnds;
				return ConversationSegmentBehaviour.SayItThenShowChoices;
			}
            set
            {
            }
		}

	    /// <summary>
	    /// Gets or sets whether or not hang up is available
	    /// </summary>
	    public bool HangupAvailable
	    {
	        get { return hasChoiceOfType(ConversationChoiceType.HangupChoice); }
	        set
	        {

	            bool wanted_hangup = value;
	            if (hasChoiceOfType(ConversationChoiceType.HangupChoice) != wanted_hangup)
	            {
	                if (wanted_hangup)
	                {
	                    addChoice(ConversationChoice.NewHangupChoice());
	                }
	                else
	                {
	                    for (int i = 0; i < choices.Count; i++)
	                    {
	                        if (choices[i].Type == ConversationChoiceType.HangupChoice)
	                        {
	                            choices.RemoveAt(i);
	                            break;
	                        }
	                    }
	                }
	            }	        
	        }
	    }

		/// <summary>
		/// Get whether this segment is a start of a new potential conversation path that was formerly played back.
		/// </summary>
		public bool IsStartOfNewConversation
		{
			// Both this and IsEndOfConversation require bounceBack to be off. A bouncing segment
			// is neither a start nor an end.
			get { return !bounceBack && choices.Count > 0; }
		}

		/// <summary>
		/// Get whether this segment is the end of a new potential conversation path that was formerly played back.
		/// </summary>
		public bool IsEndOfConversation
		{
			get { return !bounceBack && choices != null && choices.Count == 0; }
		}

		private bool hasChoiceOfType(ConversationChoiceType choiceType)
		{
			foreach (ConversationChoice choice in choices)
			{
				if (choice.Type == choiceType) return true;
			}
			return false;
		}

		private ConversationChoice findFirstChoiceOfType(ConversationChoiceType choiceType)
		{
			foreach (ConversationChoice choice in choices)
			{
				if (choice.Type == choiceType) return choice;
			}
			return null;
		}

		/// <summary>
		/// Locates the conversation choice of the specified type in this conversation segment
		/// </summary>
		public ConversationChoice FindFirstChoiceOfType(ConversationChoiceType choiceType)
		{
			return findFirstChoiceOfType(choiceType);
		}

		internal void AddChoice(ConversationChoice choice)
		{
			addChoice(choice);
		}

		/// <summary>
		/// Every add goes through the reorder, which keeps ordinary choices first, then default
		/// continue, then hangup.
		/// </summary>
		private void addChoice(ConversationChoice choice)
		{
			choices.Add(choice);
			reorderChoicesAppropriately();
		}

		private void reorderChoicesAppropriately()
		{
			ConversationChoice default_continue = null;
			ConversationChoice hangup = null;

			// Walks backwards so RemoveAt does not shift unvisited items. Because earlier matches
			// overwrite later ones, only the lowest-index default continue and hangup survive; any
			// extra ones are dropped. Example: [Hangup, A, DefaultContinue, B] becomes [A, B,
			// DefaultContinue, Hangup].
			for (int i = choices.Count - 1; i >= 0; i--)
			{
				if (choices[i].Type == ConversationChoiceType.DefaultContinue)
				{
					default_continue = choices[i];
					choices.RemoveAt(i);
				}
				else if (choices[i].Type == ConversationChoiceType.HangupChoice)
				{
					hangup = choices[i];
					choices.RemoveAt(i);
				}
			}

			if (default_continue != null) choices.Add(default_continue);
			if (hangup != null) choices.Add(hangup);
		}

		/// <summary>
		/// Remove a choice from this conversation segment.
		/// </summary>
		public void RemoveChoice(ConversationChoice choice)
		{
			// Removes only the first equal entry and does nothing if the choice is absent.
			choices.Remove(choice);
		}

		public void InsertChoice(ConversationChoice choice, int index)
		{
			// Unlike AddChoice, this skips reordering, so a choice can land after the default
			// continue or hangup. The index must be between 0 and Count, or List.Insert throws.
			choices.Insert(index, choice);
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Conversation
{
	/// <summary>
	/// This class defines the content and flow of a scripted conversation.
	/// </summary>
	[Serializable]
	public class ConversationPlan : ISerializable
	{
		public const string AUDIO_NAME_PHONE_HELLO = "[default_hello]";
		public const string AUDIO_NAME_PHONE_BYE   = "[default_bye]";

		private string notes;
		private readonly Dictionary<string, byte[]> audioClips;  // Maps the audio clip names of segments to raw audio data
		private ConversationSegment startSegment;

		public event EventHandler OnChanged;

		#region Construction
		// BEGIN Serialisation

		protected ConversationPlan(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ConversationPlan));
			notes              = info.GetString("ConversationPlan_notes", "");
			audioClips         = (Dictionary<string, byte[]>)info.GetValue("ConversationPlan_audioClips", typeof(Dictionary<string, byte[]>));
			startSegment       = (ConversationSegment)info.GetValue("ConversationPlan_startSegment", typeof(ConversationSegment));
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ConversationPlan));
			info.AddValue("ConversationPlan_notes",              notes);
			info.AddValue("ConversationPlan_audioClips",         audioClips);
			info.AddValue("ConversationPlan_startSegment",       startSegment);
		}

		// END Serialisation

	    public static ConversationPlan NewOutgoingPhoneConversation()
		{
			ConversationPlan conv = new ConversationPlan();

	        ConversationSegment start_segment = new ConversationSegment();
	        start_segment.Description   = "Default Greeting";
			start_segment.AudioClipName = AUDIO_NAME_PHONE_HELLO;  // By default, there is no good way to autogenerate customized audio for a segment - this is a special audio clip name that we know will have been loaded when the phone call is started.

		    // And then there is a standard segment with just a hang-up on it.
			ConversationSegment hangup_segment = new ConversationSegment();
		    hangup_segment.Description   = "Default Farewell";
		    hangup_segment.AudioClipName = AUDIO_NAME_PHONE_BYE;

			// Link the greeting to the hang-up initially.
			ConversationChoice initial_hangup_choice = ConversationChoice.NewHangupChoice();
			initial_hangup_choice.TargetSegment = hangup_segment;
			start_segment.AddChoice(initial_hangup_choice);

		    conv.startSegment    = start_segment;

	        return conv;
		}

		/// <summary>
		/// Assumption is that the conversation to use is always owned by the scene, and the ConversationPlayer allows the user to switch between multiple scenes.
		/// </summary>
		public static ConversationPlan NewIncomingConversation()
		{
			ConversationPlan conv = new ConversationPlan();

			ConversationSegment start_segment = new ConversationSegment();
			start_segment.Description   = "Enter a description of what the speaker is saying";
			start_segment.AudioClipName = null;
			start_segment.BounceBack    = false;

			conv.startSegment    = start_segment;

			return conv;
		}

		/// <summary>
		/// Load an AgentConversationPlan object from a file.  Although AgentConversationPlans can contain references to multiple conversations, only one
		/// conversation in this plan will be loaded.
		/// </summary>
		public static ConversationPlan LoadFromFile(string fileName)
		{
			return loadFromBytes(File.ReadAllBytes(fileName));
		}

		/// <summary>
		/// Load an AgentConversationPlan object from a byte array.  Although AgentConversationPlans can contain references to multiple conversations, only one
		/// conversation in this plan will be loaded.
		/// </summary>
		public static ConversationPlan LoadFromBytes(byte[] data)
		{
			return loadFromBytes(data);
		}

		private static ConversationPlan loadFromBytes(byte[] data)
		{
            try
            {
                // Deserialising data with .NET serialisation makes use of the default constructor, which we can't allow to be used as the above
                // factory methods are the correct way, so deserialise the data this way.
                return SerializeUtils<ConversationPlan>.FromByteArray(data);
            }
            catch(Exception)
            {
                // Normally, this is because this plan is corrupted
                return null;
            }
		}

		/// <summary>
		/// Save this to a file
		/// </summary>
		public void SaveToFile(string fileName)
		{
			File.WriteAllBytes(fileName, SerializeUtils<ConversationPlan>.ToByteArray(this));
		}

		#endregion

		#region Deserialisation
		private ConversationPlan()
		{
			notes = "";
			audioClips    = new Dictionary<string, byte[]>();

		    ConversationSegment start_segment = new ConversationSegment();
		    start_segment.Description   = "Default Greeting";
		    start_segment.AudioClipName = AUDIO_NAME_PHONE_HELLO;

		    // And then there is a standard segment with just a hang-up on it.
		    ConversationSegment hangup_segment = new ConversationSegment();
            hangup_segment.AudioClipName = AUDIO_NAME_PHONE_BYE;
			ConversationChoice initial_hangup_choice = new ConversationChoice("Hang up", "Hang up the phone", hangup_segment);
		    start_segment.AddChoice(initial_hangup_choice);

	        startSegment = start_segment;
		}
		#endregion

		/// <summary>
		/// Get the first segment that is to be played in a conversation
		/// </summary>
		public ConversationSegment StartSegment
		{
			get { return startSegment; }
		}

	    /// <summary>
	    /// Get or set the notes for this conversation.  These notes are only used 
	    /// by the design tool and have no application to runtime.
	    /// </summary>
	    public string Notes
	    {
	        get { return notes; }
	        set { notes = value; }
	    }

	    /// <summary>
		/// Add a new choice to a conversation segment
		/// </summary>
		public void AddChoice(ConversationSegment segment, ConversationChoice choice)
		{
			segment.AddChoice(choice);
			fireChanged();
		}

	    private void fireChanged()
	    {
	        if (OnChanged != null) OnChanged(this, null);
	    }

	    /// <summary>
	    /// Get the audio data for the specified audio clip
	    /// </summary>
	    public byte[] GetAudioClipData(string audioClipName)
	    {
			if (string.IsNullOrEmpty(audioClipName)) return null;
			if (!audioClips.ContainsKey(audioClipName)) return null;
	        return audioClips[audioClipName];
	    }

	    /// <summary>
		/// Gets the segment that is targeted by a particular choice
		/// </summary>
		public ConversationSegment GetSegmentForChoice(ConversationChoice choice)
		{
			return getSegmentForChoice(choice);
		}

		private ConversationSegment getSegmentForChoice(ConversationChoice choice)
		{
			// Oops, O(n) search
			foreach (ConversationSegment conv in getAllConversationSegments(true))
			{
				if (conv.Choices.Contains(choice)) return conv;
			}
			return null;
		}

		/// <summary>
		/// Find all the conversation segments that are reachable from the start segment. This will include ones
		/// that have been discarded into the ExpansionBranchContainer, unless include_discarded_branches is false.
		/// Note that this does not include the ExpansionBranchContainer objects themselves
		/// </summary>
		private Set<ConversationSegment> getAllConversationSegments(bool include_discarded_branches)
		{
			Set<ConversationSegment> all_conv = new Set<ConversationSegment>();
			addSegmentAndChildren(startSegment, all_conv, include_discarded_branches);
			return all_conv;
		}

        /// <summary>
        /// Find all the conversation choices that are reachable from the start segment.  This will include choices
        /// that have been discarded into the ExpansionBranchContainer.  Note that this does not include
        /// the ExpansionBranchContainer objects themselves.
        /// </summary>
        private Set<ConversationChoice> getAllConversationChoices(bool recurringOnly)
        {
            Set<ConversationChoice> all_choices = new Set<ConversationChoice>();
            addSegmentChoicesAndChildrenChoices(startSegment, recurringOnly, all_choices, new List<ConversationSegment>());
            return all_choices;
        }

	    public List<ConversationChoice> AllChoices
	    {
	        get { return new List<ConversationChoice>(getAllConversationChoices(false)); }
	    }

        public int SegmentCount
        {
            get { return getAllConversationSegments(true).Count; }
        }

        public int ChoiceCount
        {
            get { return getAllConversationChoices(false).Count; }
        }

	    /// <summary>
	    /// Check that if conversation plan is valid (up to the level supported so far!)
	    /// </summary>
	    public bool IsValid(out List<string> errors, out List<string> warnings)
	    {
	        errors   = new List<string>();
	        warnings = new List<string>();

	        if (startSegment.BounceBack)
	        {
	            errors.Add("Start segment shouldn't have any back stepping feature.");
	        }

	        bool potentialInfiniteLoop;
	        bool isValid = ConversationPlan.isValidSegment(startSegment, ref errors, ref warnings, new Set<ConversationSegment>(),
	            out potentialInfiniteLoop);

	        if (potentialInfiniteLoop)
	        {
	            warnings.Add("Avalanche has detected a potential infinite loop within a conversation plan.");
	        }

	        return isValid;
	    }

        private static bool isValidSegment(ConversationSegment segment,
            ref List<string> errors, ref List<string> warnings,
            Set<ConversationSegment> stackedConversationSegment, out bool potentialInfiniteLoop)
        {
            potentialInfiniteLoop = segment.Choices.Count > 0;

            if (string.IsNullOrEmpty(segment.AudioClipName))
            {
                warnings.Add("A conversation contains a segment without any audio clip attached to it.");
            }

            if (string.IsNullOrEmpty(segment.Description))
            {
                warnings.Add("A conversation contains a segment without an assessable description.");
            }

	        bool defaultContinueAvailable = segment.DefaultContinueAvailable;
            bool atLeastOnOneChoiceIsRecurring = false;

            Set<string> choiceNames = new Set<string>();

            foreach (ConversationChoice choice in segment.Choices)
            {
                if (string.IsNullOrEmpty(choice.BriefPrompt))
                {
                    errors.Add("A conversation contains a choice that has no description.");
                }
                else if (choiceNames.Contains(choice.BriefPrompt))
                {
                    errors.Add("Multiple choices within a conversation segment have the same name.");
                }
                else
                {
                    choiceNames.Include(choice.BriefPrompt);
                }

                if (!atLeastOnOneChoiceIsRecurring)
                {
                    atLeastOnOneChoiceIsRecurring = choice.Recurring;
                }

                if(choice.TargetSegment == null)
                {
                    if(choice.Type != ConversationChoiceType.HangupChoice)
                    {
                        errors.Add("A conversation choice has no link to a subsequent segment.");
                    }
                    potentialInfiniteLoop = false;
                }
                else if (!stackedConversationSegment.Contains(segment))
                {
                    stackedConversationSegment.Include(segment);

                    bool target_potential_infinite_loop;
                    isValidSegment(choice.TargetSegment, ref errors, ref warnings, stackedConversationSegment,
                        out target_potential_infinite_loop);

                    potentialInfiniteLoop = potentialInfiniteLoop & target_potential_infinite_loop;

                    //Reset variable
                    stackedConversationSegment.Exclude(segment);
                }
            }

            return errors.Count == 0;
        }

        private static void addSegmentAndChildren(ConversationSegment segment, Set<ConversationSegment> all_segments, bool include_discarded_branches)
        {		
            if (segment != null)
            {
                all_segments.Include(segment);
            }
            else
            {
                return;
            }

            if (segment.Choices.Count > 0)
            {
                foreach (ConversationChoice choice in segment.Choices)
                {
                    if (!include_discarded_branches && choice.Type == ConversationChoiceType.DiscardedBranchHolder)
                    {
                        continue;
                    }
                    if (choice.TargetSegment != null && !all_segments.Contains(choice.TargetSegment))
                    {
                        addSegmentAndChildren(choice.TargetSegment, all_segments, include_discarded_branches);
                    }
                }
            }
        }

        private static void addSegmentChoicesAndChildrenChoices(ConversationSegment segment, bool recurringOnly,
            Set<ConversationChoice> all_choices, List<ConversationSegment> checkedSegment)
        {
            if (segment != null)
            {
                checkedSegment.Add(segment);

                if (segment.Choices.Count > 0)
                {
                    foreach (ConversationChoice choice in segment.Choices)
                    {
                        if (!recurringOnly || choice.Recurring)
                        {
                            if (!all_choices.Contains(choice)) all_choices.Include(choice);
                        }

                        if (choice.TargetSegment != null && !checkedSegment.Contains(choice.TargetSegment))
                        {
                            addSegmentChoicesAndChildrenChoices(choice.TargetSegment, recurringOnly, all_choices, checkedSegment);
                        }
                    }
                }
            }
        }

	    public void RemoveChoice(ConversationChoice choice)
	    {
	        removeChoice(choice);
	    }

		/// <summary>
		/// Remove a certain choice from the model, including its source and target ends.
		/// </summary>
		public void RemoveChoiceFromSegment(ConversationChoice choice, ConversationSegment segment)
		{
			removeChoiceFromSegment(choice, segment);
		}

		private void removeChoice(ConversationChoice choice)
		{
			ConversationSegment segment = this.GetSegmentForChoice(choice);
			removeChoiceFromSegment(choice, segment);
		}

		private void removeChoiceFromSegment(ConversationChoice choice, ConversationSegment segment)
		{
			if (segment != null && segment.Choices.Contains(choice))
			{
				segment.RemoveChoice(choice);
				this.fireChanged();
			}
		}

	    public void NotifyChanged()
	    {
	        fireChanged();
	    }

	    public void SetAudioClipForSegment(ConversationSegment segment, string audioClipName)
	    {
			segment.AudioClipName = audioClipName;
			this.fireChanged();
	    }

		public void SetAudioClipForSegment(ConversationSegment segment, string audioClipName, byte[] audioData)
		{
			// Look for possibly obsolete audio clips
			string old_audio_clip_name = segment.AudioClipName;

			// Set the new one
			segment.AudioClipName = audioClipName;
			if (!string.IsNullOrEmpty(audioClipName)) audioClips[audioClipName] = audioData;

			// Clean up any obsolete entries in the audioClips array
			if (old_audio_clip_name != null && !this.isAudioClipNameUsed(old_audio_clip_name)) audioClips.Remove(old_audio_clip_name);

			this.fireChanged();
		}

		private bool isAudioClipNameUsed(string old_audio_clip_name)
		{
			if (old_audio_clip_name != null)
			{
				foreach (ConversationSegment seg in getAllConversationSegments(true))
				{
					if (seg.AudioClipName == old_audio_clip_name) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Links a choice to a segment and returns some additional information to be used in
		/// undoing the link operation.
		/// </summary>
		public void LinkChoiceToSegment(ConversationChoice choice, ConversationSegment targetSegment, out ConversationSegment targetSegmentOldDiscardOwner)
		{
			choice.TargetSegment = targetSegment;
			Dictionary<ConversationSegment, ConversationSegment> discarded_branches = removeUnnecessaryDiscardedBranchHolderChoices();
			targetSegmentOldDiscardOwner = discarded_branches.ContainsKey(targetSegment) ? discarded_branches[targetSegment] : null;
			this.fireChanged();
		}

		public void UndoLinkChoiceToSegment(ConversationChoice choice, ConversationSegment targetSegment, ConversationSegment oldChoiceTargetSegment, ConversationSegment targetSegmentOldDiscardOwner)
		{
			choice.TargetSegment = oldChoiceTargetSegment;
			if (targetSegmentOldDiscardOwner != null)
			{
				ConversationChoice new_discarded_branch_marker_choice = ConversationChoice.NewDiscardedBranchHolderChoice();
				new_discarded_branch_marker_choice.TargetSegment = targetSegment;
				targetSegmentOldDiscardOwner.AddChoice(new_discarded_branch_marker_choice);
			}
			this.fireChanged();
		}

        /// <summary>
        /// As links are made and unmade, we need to start deleting unnecessary markers for discarded branch holding.
        /// </summary>
        private Dictionary<ConversationSegment, ConversationSegment> removeUnnecessaryDiscardedBranchHolderChoices()
        {
            Dictionary<ConversationSegment, ConversationSegment> discarded_branches = new Dictionary<ConversationSegment, ConversationSegment>();
            bool choice_removed = false;
            foreach (ConversationChoice choice in getAllConversationChoices(false))
            {
                if (choice.Type == ConversationChoiceType.DiscardedBranchHolder)
                {
                    if (choice.TargetSegment == null || isSegmentReachableViaNonDiscardedBranches(choice.TargetSegment))
                    {
						if (choice.TargetSegment != null) discarded_branches[choice.TargetSegment] = getSegmentForChoice(choice);
                        removeChoice(choice);
                        choice_removed = true;
                    }
                }
            }
            if (choice_removed) fireChanged();
			return discarded_branches;
        }

        private bool isSegmentReachableViaNonDiscardedBranches(ConversationSegment segment)
        {
            Set<ConversationSegment> currently_reachable_segments = getAllConversationSegments(false);
            return currently_reachable_segments.Contains(segment);
        }

        public bool DoesAudioClipExist(string audioClipName)
        {
            return audioClips.ContainsKey(audioClipName);
        }

        public void InsertSegueFollowingChoice(ConversationChoice choice, bool move_choice_after_segue, out ConversationChoice generatedDefaultContinueChoice)
        {
            ConversationSegment parent_seg = getSegmentForChoice(choice);
            ConversationSegment new_seg    = new ConversationSegment();
	        generatedDefaultContinueChoice = ConversationChoice.NewDefaultContinueChoice();

            if (move_choice_after_segue)
            {
                /*
                 * The following diagram explains visually what happens if 'move_choice_after_segue' is true:
                 *          choice        target              choice       target
                 *   .....................                     ....................
                 *   . parent_seg  >(1)---> new_seg     ->     parent_seg >(2)---> new_seg >(3)--->
                 *   .....................                     ....................
                 */

                parent_seg.RemoveChoice(choice);
                parent_seg.AddChoice(generatedDefaultContinueChoice);
                generatedDefaultContinueChoice.TargetSegment = new_seg;
                new_seg.AddChoice(choice);
            }
            else
            {
                /*
                 * The following diagram explains visually what this segue accomplishes if 'move_choice_after_segue' is false:
                 *          choice        target                   choice       target                target
                 *   .....................               ->     ...................           ..................
                 *   . parent_seg >(1)--->(2)                   parent_seg  >(2)---> new_seg >(3)---> (2) >(4)--->
                 *   .....................                    ...................  .................
                 */
                ConversationSegment choice_target_segment_old = choice.TargetSegment;

                choice.TargetSegment = new_seg;
                new_seg.AddChoice(generatedDefaultContinueChoice);
                generatedDefaultContinueChoice.TargetSegment = choice_target_segment_old;
            }

            fireChanged();
        }

        public void UndoInsertSegueFollowingChoice(ConversationChoice choice, bool move_choice_after_segue, ConversationChoice generatedDefaultChoice)
        {
            ConversationSegment parent_seg = getSegmentForChoice(move_choice_after_segue ? generatedDefaultChoice : choice);

            if (move_choice_after_segue)
            {
                if (generatedDefaultChoice.TargetSegment != null) generatedDefaultChoice.TargetSegment.RemoveChoice(choice);
                parent_seg.RemoveChoice(generatedDefaultChoice);
                parent_seg.AddChoice(choice);
            }
            else
            {
                choice.TargetSegment = generatedDefaultChoice.TargetSegment;
            }

            fireChanged();
        }

		/// <summary>
		/// Get a set of all the recurring choices that lie on a path that can lead to the specified segment.  Used
		/// when we need to hide the validated choices in a recurring loop that we are insert a new segue into - we can't
		/// just hide every recurring choice as then no choices would be available.
		/// </summary>
		public Set<ConversationChoice> GetAllPossiblePreviousChoicesForSegment(ConversationSegment segment)
		{
			Set<ConversationChoice> result = new Set<ConversationChoice>();
			Set<ConversationSegment> consideredSegments = new Set<ConversationSegment>();

			this.addAllChoicesInSegmentsThatConnectToMe(result, segment, consideredSegments);

			return result;
		}

		private void addAllChoicesInSegmentsThatConnectToMe(Set<ConversationChoice> result, ConversationSegment me, Set<ConversationSegment> consideredSegments)
		{
			Set<ConversationSegment> targetingSegments = this.getSegmentsThatTarget(me);
			consideredSegments.Include(me);

			// Search for my parent segments
			if (targetingSegments != null)
			{
				foreach (ConversationSegment targetingSegment in targetingSegments)
				{
					// Add any recurring choices in it to the results.
					foreach (ConversationChoice choice in targetingSegment.Choices)
					{
						if (choice.Recurring) result.Include(choice);
					}

					// Recursively search its parents
					if (!consideredSegments.Contains(targetingSegment)) addAllChoicesInSegmentsThatConnectToMe(result, targetingSegment, consideredSegments);
				}
			}
		}

		private Set<ConversationSegment> getSegmentsThatTarget(ConversationSegment targetSegment)
		{
			Set<ConversationSegment> result = new Set<ConversationSegment>();

			foreach (ConversationSegment segment in getAllConversationSegments(true))
			{
				foreach (ConversationChoice choice in segment.Choices)
				{
					if (choice.TargetSegment == targetSegment)
					{
						result.Include(segment);
						break;
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Provides a way to create a clone, with the same data, but separate objects and identifiers. 
        /// </summary>
        public static ConversationPlan CreateUniqueClone(ConversationPlan conversation)
        {    
            return SerializeUtils<ConversationPlan>.FromByteArray(SerializeUtils<ConversationPlan>.ToByteArray(conversation));
        }

		/// <summary>
		/// Check if an item by a given guid is owned by this conversation scene
		/// </summary>
		public bool ContainsItem(Guid guid)
		{
			return getAllItemGuids().Contains(guid);
		}

		private List<Guid> getAllItemGuids()
		{
			List<Guid> result = new List<Guid>();

			foreach (ConversationChoice choice in getAllConversationChoices(false))
			{
				result.Add(choice.Guid);
			}

			foreach (ConversationSegment segment in getAllConversationSegments(true))
			{
				result.Add(segment.Guid);
			}

			return result;
		}

	    public static string GetUndoTempStorageDirectory()
	    {
	        string undo_directory = (Path.GetTempPath() + "ConversationDesign/State/").Replace(
	            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

	        FileUtils.EnsureDirectoryExists(undo_directory);
	        return undo_directory;
	    }

		public void DeleteSegment(ConversationSegment segmentToDelete)
		{
			Set<ConversationChoice> allChoices = this.getAllConversationChoices(false);
			bool fire_change_event = false;
			foreach (ConversationChoice choice in allChoices)
			{
				if (choice.TargetSegment == segmentToDelete)
				{
					choice.TargetSegment = null;
					fire_change_event = true; 
				}
			}
			if (fire_change_event) fireChanged();
		}

		public List<ConversationChoice> GetChoicesForSegment(ConversationSegment segment)
		{
			List<ConversationChoice> result = new List<ConversationChoice>();

			Set<ConversationChoice> allChoices = this.getAllConversationChoices(false);
			foreach (ConversationChoice choice in allChoices)
			{
				if (choice.TargetSegment == segment) result.Add(choice);
			}

			return result;
		}

		/// <summary>
		/// Determine if one conversation segment is the post-direct-parent of another choice.  As conversations are not symmetrical, this is not comparable
		/// by calling the other IsAncestor, regardless of segment and choice orders!
		/// </summary>
		/// <param name="potentialAncestor">The segment which may have the specified conversation choice in its descendents by following choice target segments.</param>
		/// <param name="potentialDescendant">The conversation choice which may be a descendent of the specified segment.</param>
		public bool IsAncestor(ConversationSegment potentialAncestor, ConversationChoice potentialDescendant)
		{
			return isAncestor(potentialAncestor, potentialDescendant, new Set<ConversationSegment>());
		}

		private bool isAncestor(ConversationSegment potentialAncestor, ConversationChoice potentialDescendant, Set<ConversationSegment> visited)
		{
			if (potentialAncestor == null || visited.Contains(potentialAncestor)) return false;
			visited.Include(potentialAncestor);
			
			foreach (ConversationChoice choice in potentialAncestor.Choices)
			{
				if (choice == potentialDescendant) return true;
				if (isAncestor(choice.TargetSegment, potentialDescendant, visited)) return true;
			}

			return false;
		}

		/// <summary>
		/// Determine if one conversation choice is a descendent of another segment.  As conversations are not symmetrical, this is not comparable
		/// by calling the other IsAncestor, regardless of segment and choice orders!
		/// </summary>
		/// <param name="potentialAncestor">The conversation choice that may contain the specified segment as a descendant by following target segments of choices.</param>
		/// <param name="potentialDescendant">The conversation segment in question, which may be a descendant of the specified choice.</param>
		public bool IsAncestor(ConversationChoice potentialAncestor, ConversationSegment potentialDescendant)
		{
			return isAncestor(potentialAncestor, potentialDescendant, new Set<ConversationSegment>());
		}

		private bool isAncestor(ConversationChoice potentialAncestor, ConversationSegment potentialDescendant, Set<ConversationSegment> visited)
		{
			if (potentialAncestor == null) return false;
			if (potentialAncestor.TargetSegment == null) return false;
			if (potentialAncestor.TargetSegment == potentialDescendant) return true;
			if (visited.Contains(potentialAncestor.TargetSegment)) return false;
			visited.Include(potentialAncestor.TargetSegment);

			foreach (ConversationChoice choice in potentialAncestor.TargetSegment.Choices)
			{
				if (isAncestor(choice, potentialDescendant, visited)) return true;
			}

			return false;
		}



	}
}

/*
 * Backs an assessment review screen for objective-based exercises. Scenario objectives and
 * capabilities, plus the assessment's strengths, improvements, lessons, corrective actions,
 * contacts, exercise details and capability ratings, are read from custom data. The class then
 * offers lookups, 1-based numbering and edits over them. The overrides handle loading, timeline
 * drops and moves, and add, change and delete requests for the base extension. Each edit path,
 * including rating changes, sends a changing notice, mutates _assessmentData, writes the whole
 * object back to the assessment's custom data and then sends a changed notice. View expansion and
 * "new item" timing live only in two in-memory dictionaries and are never written to custom data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	public class ObjectivesV1ReviewController : AssessmentScreenControllerExtensionBase
	{
		private ObjectivesV1ScenarioData _scenarioData;
		private ObjectivesV1AssessmentData _assessmentData;
		/// <summary>
		/// Per-item expansion flags, keyed by item Guid, used only for display; a missing key reads
		/// as collapsed in IsItemViewExpanded.
		/// </summary>
		private readonly Dictionary<Guid, bool> _itemViewExpandedState = new Dictionary<Guid, bool>();
		/// <summary>
		/// First time each item Guid was asked about in IsItemNew; entries are added there and
		/// never removed by this class.
		/// </summary>
		private readonly Dictionary<Guid, DateTime> _itemCreationTimes = new Dictionary<Guid, DateTime>();

		#region Constructor and data initialization

		public ObjectivesV1ReviewController(IDisplayNameLookup displayNameLookup, IScenarioContext scenarioContext,
			ISessionReviewContext sessionReviewContext)
			: base(displayNameLookup, scenarioContext, sessionReviewContext)
		{
		}

		protected override void fetchScenarioData()
		{
			// Falls back to an empty scenario object when no custom data of this type exists, so
			// later members can dereference _scenarioData after loading.
			_scenarioData = ScenarioContext.Details.CustomData.GetCustomData<ObjectivesV1ScenarioData>() ?? new ObjectivesV1ScenarioData();
		}

		protected override void fetchLatestAssessmentData()
		{
			base.fetchLatestAssessmentData();

			// Reads _assessment only after the base fetch has run, and substitutes an empty object
			// when the assessment carries no data of this type yet.
			_assessmentData = _assessment.CustomData.GetCustomData<ObjectivesV1AssessmentData>() ?? new ObjectivesV1AssessmentData();
		}

		protected override void performDataValidation()
		{
			// placeholder to easily change validation behavior later 
			base.performDataValidation();
		}

		#endregion

		#region General public API

		public string ExerciseFrameworkId
		{
			get { return ScenarioContext.Details.FrameworkId; }
		}

		public ObjectivesV1ScenarioData ScenarioData
		{
			get { return _scenarioData; }
		}

		public ObjectivesV1AssessmentData AssessmentData
		{
			get { return _assessmentData; }
		}

		public IEnumerable<string> AvailableCapabilityLevels
		{
			get { return new[] {"Full", "Partial"}; }
		}

		/// <summary>
		/// Switch on a string compares exactly, so only these two ids, with this casing, enable
		/// advanced assessment; a null id falls to the default and gives false.
		/// </summary>
		public bool IsAdvancedAssessmentEnabled
		{
			get
			{
				var frameworkId = ScenarioContext.Details.FrameworkId;

				switch (frameworkId)
				{
					case "HSEEP2013":
					case "Advanced":
						return true;
					default:
						return false;
				}
			}
		}


		#endregion

		#region Timeline and manipulation

		/// <summary>
		/// Rejects any track outside the login zone with a reason. Otherwise it allows the drop
		/// only for an observation item whose Guid is still found among the strengths, improvements
		/// and lessons; other items are refused with a null reason.
		/// </summary>
		protected override bool isManagedItemDropAllowedOnTimeline(IGuiEditableItem item, double proposedTime,
			TrackReference proposedTrack, out string reasonNotAllowed)
		{
			reasonNotAllowed = null;

			if (proposedTrack.ZoneType != UserAssignedZoneTypes.Login)
			{
				reasonNotAllowed = "Only allowed on tracks for participants";
				return false;
			}

			var observationItem = item as ManagedObservationItem;
			return observationItem != null && getObservationItem(observationItem.Guid) != null;
		}

		protected override IGuiEditableItem getManagedItem(Type itemType, Guid itemGuid)
		{
			return getObservationItem(itemGuid);
		}

		/// <summary>
		/// Timeline items may arrive wrapped, so the wrapped item is unwrapped before membership is
		/// tested with Contains, which uses the items' default equality.
		/// </summary>
		protected override bool isItemManagedByExtension(IGuiEditableItem item)
		{
			var timelineWrapper = item as IGuiEditableItemTimelineItemWrapper;
			return timelineWrapper != null
				? getObservationItems().Contains(timelineWrapper.EditableItemBeingWrapped)
				: getObservationItems().Contains(item);
		}

		/// <summary>
		/// Sets the item's time from seconds (for example 90.5 gives 1 min 30.5 s) and ties it to
		/// the track's login title, or clears the login for a non-login track. It then goes through
		/// processEditableItems with changeItem, so a move is notified and saved like any other
		/// edit.
		/// </summary>
		protected override void processItemMove(IGuiEditableItem item, double proposedTime, TrackReference proposedTrack)
		{
			var observation = item as ManagedObservationItem;
			if (observation != null)
			{
				observation.ObservationTime = TimeSpan.FromSeconds(proposedTime);
				observation.AppliesToLogin = proposedTrack.ZoneType == UserAssignedZoneTypes.Login ? proposedTrack.ZoneTitle : null;

				processEditableItems(this, new List<IGuiEditableItem> { observation }, changeItem);
			}
		}

		#endregion

		#region Extension specific public API

		/// <summary>
		/// Returns null when the capability has never been rated.
		/// </summary>
		public string GetRatingForCapability(Guid capabilityId)
		{
			if (!_assessmentData.CapabilityRatings.ContainsKey(capabilityId)) return null;
			return _assessmentData.CapabilityRatings[capabilityId];
		}

		/// <summary>
		/// Does nothing, and sends no notification, when the Guid is not a capability in the
		/// scenario data. Otherwise it stores the rating and writes the assessment data back
		/// between the changing and changed notices.
		/// </summary>
		public void SetRatingForCapability(object executor, Guid capabilityId, string rating)
		{
			var capability = _scenarioData.Capabilities.FirstOrDefault(c => c.Guid == capabilityId);
			if (capability != null)
			{
				ExtensionUtils.NotifyItemsChanging(executor);
				_assessmentData.CapabilityRatings[capabilityId] = rating;
				_assessment.CustomData.SetCustomData(_assessmentData);
				ExtensionUtils.NotifyItemsChanged(executor, capability);
			}
		}

		#region Item View Configuration

		/// <summary>
		/// The requested item's own state is put into the change set first; the helper may add more
		/// entries, and all of them are then applied to the in-memory flags.
		/// </summary>
		public void SetItemViewExpanded(object executor, Type itemType, Guid itemId, bool isViewExpanded)
		{
			// Find out what other view state changes should happen
			var viewExpansionChanges = new Dictionary<Guid, bool>();
			viewExpansionChanges[itemId] = isViewExpanded;
			calculateOtherAffectedViewExpansionsAndContractions(itemType, itemId, isViewExpanded, viewExpansionChanges);

			// Apply those changes
			foreach (var guid in viewExpansionChanges.Keys)
			{
				_itemViewExpandedState[guid] = viewExpansionChanges[guid];
				ExtensionUtils.NotifyItemViewConfigurationChanged(executor, itemType, itemId);
			}
		}

		/// <summary>
		/// Only expanding an objective has side effects. If the objective has capabilities and none
		/// is expanded yet, its first capability in scenario order is also marked expanded. For
		/// example, an objective with capabilities A and B, both collapsed, expands A as well.
		/// Collapsing an objective leaves its capabilities unchanged.
		/// </summary>
		private void calculateOtherAffectedViewExpansionsAndContractions(Type itemType, Guid itemId, bool isViewExpanding,
		                                                                 Dictionary<Guid, bool> viewExpansionChanges)
		{
			if (itemType == typeof (ScenarioObjectiveV1) && isViewExpanding)
			{
				// Expand the first capability of this objective if none is expanded yet
				var capabilities = GetCapabilitiesForObjective(itemId);
				if (capabilities.Any() && !capabilities.Any(c => IsItemViewExpanded(c.Guid)))
					viewExpansionChanges[capabilities.First().Guid] = true;
			}
		}


		public bool IsItemViewExpanded(Guid itemId)
		{
			return _itemViewExpandedState.ContainsKey(itemId) ? _itemViewExpandedState[itemId] : false;
		}

		// returns true if the item was first seen in the last 200ms
		public bool IsItemNew(Guid itemId)
		{
			if (!_itemCreationTimes.ContainsKey(itemId))
				_itemCreationTimes[itemId] = DateTime.UtcNow;

			return (DateTime.UtcNow - _itemCreationTimes[itemId]) < TimeSpan.FromMilliseconds(200);
		}

		#endregion


		/// <summary>
		/// FindIndex gives -1 for an unknown id, so the result is 0 for a missing objective; the
		/// third objective (index 2) gives 3.
		/// </summary>
		public int GetObjectiveNumber(Guid objectiveId)
		{
			if (_scenarioData == null || _scenarioData.Objectives == null) return 0;
			return _scenarioData.Objectives.FindIndex(o => o.Guid == objectiveId) + 1;
		}

		/// <summary>
		/// Numbers follow list order among the capabilities of that objective only; an id not found
		/// there gives 0. The strength and improvement numbering below uses the same scheme.
		/// </summary>
		public int GetCapabilityNumberWithinObjective(Guid capabilityId, Guid objectiveId)
		{
			return _scenarioData.Capabilities.Where(c => c.ObjectiveId == objectiveId).Select(c => c.Guid).ToList().IndexOf(capabilityId) + 1;
		}

		public int GetStrengthNumberWithinCapability(Guid strengthId, Guid capabilityId)
		{
			return _assessmentData.Strengths.Where(s => s.CapabilityId == capabilityId).Select(s => s.Guid).ToList().IndexOf(strengthId) + 1;
		}
		public int GetImprovementNumberWithinCapability(Guid improvementId, Guid capabilityId)
		{
			return _assessmentData.Improvements.Where(i => i.CapabilityId == capabilityId).Select(i => i.Guid).ToList().IndexOf(improvementId) + 1;
		}

		public List<ScenarioCapabilityV1> GetCapabilitiesForObjective(Guid objectiveId)
		{
			return _scenarioData.Capabilities.Where(c => c.ObjectiveId == objectiveId).ToList();
		}

		public ExerciseDetailsV1 GetExerciseDetails()
		{
			// Creates and stores empty details on first access. This only changes _assessmentData
			// in memory; it reaches the assessment when a later edit or rating change writes the
			// data back.
			return _assessmentData.ExerciseDetails ?? (_assessmentData.ExerciseDetails = new ExerciseDetailsV1());
		}

		public List<AssessmentStrengthV1> GetStrengthsForCapability(Guid capabilityId)
		{
			return _assessmentData.Strengths.Where(s => s.CapabilityId == capabilityId).ToList();
		}

		public List<AssessmentStrengthV1> GetStrengths()
		{
			return _assessmentData.Strengths.ToList();
		}

		public List<AssessmentImprovementV1> GetImprovementsForCapability(Guid capabilityId)
		{
			return _assessmentData.Improvements.Where(i => i.CapabilityId == capabilityId).ToList();
		}

		public List<AssessmentImprovementV1> GetImprovements()
		{
			return _assessmentData.Improvements.ToList();
		}

		public List<AssessmentCorrectiveActionV1> GetCorrectiveActionsForImprovement(Guid improvementId)
		{
			return _assessmentData.CorrectiveActions.Where(c => c.ImprovementId == improvementId).ToList();
		}

		/// <summary>
		/// Works in two steps: it collects the capability's improvements, then keeps each
		/// corrective action whose ImprovementId matches one of them.
		/// </summary>
		public List<AssessmentCorrectiveActionV1> GetCorrectiveActionsForCapability(Guid capabilityId)
		{
			var improvements = GetImprovementsForCapability(capabilityId);
			return _assessmentData.CorrectiveActions.Where(ca => improvements.Any(i => i.Guid == ca.ImprovementId)).ToList();
		}

		public List<AssessmentLessonV1> GetLessonsForCapability(Guid capabilityId)
		{
			return _assessmentData.Lessons.Where(i => i.CapabilityId == capabilityId).ToList();
		}
		public List<AssessmentLessonV1> GetLessons()
		{
			return _assessmentData.Lessons.ToList();
		}

		#region Managed Timeline Item API

	    public List<ManagedObservationItem> GetObservationItems()
		{
            return getObservationItems().ToList();
		}

        public ManagedObservationItem GetObservationItem(Guid itemGuid)
        {
            return getObservationItem(itemGuid);
        }

		private IEnumerable<ManagedObservationItem> getObservationItems()
		{
			// LINQ Union drops duplicates by default equality, and Cast lets lessons join the
			// strengths and improvements as ManagedObservationItem.
			return _assessmentData.Strengths.Union(_assessmentData.Improvements.Union(_assessmentData.Lessons.Cast<ManagedObservationItem>()));
		}

		/// <summary>
		/// Applies the same capability filter to each of the three lists before taking their union.
		/// </summary>
		private IEnumerable<ManagedObservationItem> getObservationItemsForCapability(Guid capabilityId)
		{
			return _assessmentData.Strengths.Where(s => s.CapabilityId == capabilityId)
                .Union(_assessmentData.Improvements.Where(i => i.CapabilityId == capabilityId)
                .Union(_assessmentData.Lessons.Where(l => l.CapabilityId == capabilityId).Cast<ManagedObservationItem>()));
		}

        private ManagedObservationItem getObservationItem(Guid itemGuid)
		{
			return getObservationItems().FirstOrDefault(i => i.Guid == itemGuid);
		}

		public bool HasUnlinkedObservationItems
		{
			get { return getObservationItemsForCapability(Guid.Empty).Any(); }
		}

		#endregion

		#endregion

		#region Editable Item API

		protected override void processItemAddRequest(EditableItemsAddRequest addRequest)
		{
			processEditableItems(addRequest.Executor, addRequest.Items, addItem);
		}

		protected override void processItemChangeRequest(EditableItemsChangeRequest changeRequest)
		{
			processEditableItems(changeRequest.Executor, changeRequest.Items, changeItem);
		}

		protected override void processItemDeleteRequest(EditableItemsDeleteRequest deleteRequest)
		{
			processEditableItems(deleteRequest.Executor, deleteRequest.Items, deleteItem);
		}

		/// <summary>
		/// Sends the changing notice once, applies processMethod to each item in order, saves the
		/// whole assessment data once and then sends the changed notice with the full list. An
		/// empty list still triggers both notices and the save.
		/// </summary>
		private void processEditableItems(object executor, List<IGuiEditableItem> items, Action<IGuiEditableItem> processMethod)
		{
			ExtensionUtils.NotifyItemsChanging(executor);

			foreach (var item in items)
			{
				processMethod(item);
			}

			_assessment.CustomData.SetCustomData(_assessmentData);

			ExtensionUtils.NotifyItemsChanged(executor, items);
		}

		/// <summary>
		/// Each item is added to every list whose type it matches. Items of other types, including
		/// exercise details, are ignored. There is no Guid check, so adding the same item twice
		/// leaves two entries.
		/// </summary>
		private void addItem(IGuiEditableItem item)
		{
			var strength = item as AssessmentStrengthV1;
			var improvement = item as AssessmentImprovementV1;
			var lesson = item as AssessmentLessonV1;
			var corrective = item as AssessmentCorrectiveActionV1;
			var contact = item as ExerciseContactV1;

			if (strength != null) _assessmentData.Strengths.Add(strength);
			if (improvement != null) _assessmentData.Improvements.Add(improvement);
			if (lesson != null) _assessmentData.Lessons.Add(lesson);
			if (corrective != null) _assessmentData.CorrectiveActions.Add(corrective);
			if (contact != null) _assessmentData.Contacts.Add(contact);
		}

		/// <summary>
		/// Unlike add and delete, this also accepts exercise details, which replace the stored
		/// details object as a whole.
		/// </summary>
		private void changeItem(IGuiEditableItem item)
		{
			var strength = item as AssessmentStrengthV1;
			var improvement = item as AssessmentImprovementV1;
			var lesson = item as AssessmentLessonV1;
			var corrective = item as AssessmentCorrectiveActionV1;
			var contact = item as ExerciseContactV1;
			var details = item as ExerciseDetailsV1;

			if (strength != null) _assessmentData.Strengths.UpdateOrAddToList(strength, false);
			if (improvement != null) _assessmentData.Improvements.UpdateOrAddToList(improvement, false);
			if (lesson != null) _assessmentData.Lessons.UpdateOrAddToList(lesson, false);
			if (corrective != null) _assessmentData.CorrectiveActions.UpdateOrAddToList(corrective, false);
			if (contact != null) _assessmentData.Contacts.UpdateOrAddToList(contact, false);
			if (details != null) 
				_assessmentData.ExerciseDetails = details;
		}

		private void deleteItem(IGuiEditableItem item)
		{
			var strength = item as AssessmentStrengthV1;
			var improvement = item as AssessmentImprovementV1;
			var lesson = item as AssessmentLessonV1;
			var corrective = item as AssessmentCorrectiveActionV1;
			var contact = item as ExerciseContactV1;

			// Removal is by Guid, so every entry with that Guid is removed and an unknown Guid
			// changes nothing.
			if (strength != null) _assessmentData.Strengths.RemoveAll(s => s.Guid == strength.Guid);
			if (improvement != null) _assessmentData.Improvements.RemoveAll(i => i.Guid == improvement.Guid);
			if (lesson != null) _assessmentData.Lessons.RemoveAll(i => i.Guid == lesson.Guid);
			if (corrective != null) _assessmentData.CorrectiveActions.RemoveAll(c => c.Guid == corrective.Guid);
			if (contact != null) _assessmentData.Contacts.RemoveAll(c => c.Guid == contact.Guid);
		}

		public bool IsStrengthKnown(Guid strengthId)
		{
			return _assessmentData.Strengths.Any(s => s.Guid == strengthId);
		}

		public bool IsImprovementKnown(Guid improvementId)
		{
			return _assessmentData.Improvements.Any(i => i.Guid == improvementId);
		}

		public bool IsLessonKnown(Guid lessonId)
		{
			return _assessmentData.Lessons.Any(i => i.Guid == lessonId);
		}

		public bool IsCorrectiveActionKnown(Guid correctiveId)
		{
			return _assessmentData.CorrectiveActions.Any(c => c.Guid == correctiveId);
		}

		public bool IsContactKnown(Guid contactId)
		{
			return _assessmentData.Contacts.Any(c => c.Guid == contactId);
		}
		
		public AssessmentStrengthV1 GetStrength(Guid strengthId)
		{
			return _assessmentData.Strengths.FirstOrDefault(s => s.Guid == strengthId);
		}

		public AssessmentLessonV1 GetLesson(Guid lessonId)
		{
			return _assessmentData.Lessons.FirstOrDefault(i => i.Guid == lessonId);
		}

		public AssessmentImprovementV1 GetImprovement(Guid improvementId)
		{
			return _assessmentData.Improvements.FirstOrDefault(i => i.Guid == improvementId);
		}

		public AssessmentCorrectiveActionV1 GetCorrectiveAction(Guid correctiveId)
		{
			return _assessmentData.CorrectiveActions.FirstOrDefault(c => c.Guid == correctiveId);
		}

		public ExerciseContactV1 GetExerciseContact(Guid contactId)
		{
			// Creates an empty contacts list if none exists before searching; the method returns
			// null when no contact has the Guid.
			if (_assessmentData.Contacts == null) _assessmentData.Contacts = new List<ExerciseContactV1>();
			return _assessmentData.Contacts.FirstOrDefault(c => c.Guid == contactId);
		}
		#endregion
	}
}

/*
 * Builds the set of timeline tracks for each editor mode and writes it into the shared
 * TracksModel. In EditScenario mode it first computes an ordered list of TrackSpecification values
 * from the roles, the locations and the scenario region's items. It then compares that list with
 * the one applied last time and either does nothing, renames tracks in place, or clears and
 * rebuilds the model. Other modes clear and refill the model directly. Items whose track no longer
 * matches a current role or location are either moved onto the matching new track or listed under
 * discarded tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Timeline
{
  public class TracksModelHelper
  {
    private readonly TracksModel _tracksModel;
    /// <summary>
    /// The specification list that was last written into the model in EditScenario mode. It is the
    /// baseline that buildTrackModelForEditScenarioMode compares against.
    /// </summary>
    private List<TrackSpecification> previousTrackSpecificationForEditScenarioModeOnly = new List<TrackSpecification>();
    /// <summary>
    /// A cloned copy of the previous list whose track references are changed when old tracks are
    /// matched to new ones. Because it holds clones, those changes leave the previous list
    /// untouched, so the two can be diffed.
    /// </summary>
    private List<TrackSpecification> adjustedPreviousTrackSpecificationForEditScenarioModeOnly = new List<TrackSpecification>();

    public TracksModelHelper(TracksModel tracksModel)
    {
      _tracksModel = tracksModel;
    }

    /// <summary>
    /// Does nothing when the roles or the locations are null. EditScenario mode never clears the
    /// model here; it delegates to the change-aware path. Every other mode rebuilds from scratch.
    /// </summary>
    public void UpdateTracksFor(IEnumerable<ITimelineRegion> timelines, IRoleList rolesInvolved, ILocationList locationsInvolved, IParticipantList peopleInvolved, TimelineEditorMode mode, ScenarioType scenarioType, IRoleLookup roleLookup)
    {
      if (rolesInvolved == null) {
        return;
      }

      if (locationsInvolved == null) {
        return;
      }

      if (mode == TimelineEditorMode.EditScenario) {
        // The adjusted copy must be taken before the track lists are built, because
        // reusePotentialOldTrack rewrites its references while they are computed.
        adjustedPreviousTrackSpecificationForEditScenarioModeOnly = StructureUtils.ConvertAll(previousTrackSpecificationForEditScenarioModeOnly,
                                                                                              (spec) => spec.Clone());
        List<TrackSpecification> trackSpecifications;
        if (ScenarioUtils.IsFunctionalExercise(scenarioType)) {
          trackSpecifications = addFunctionalExerciseEditorModeTracks(timelines, rolesInvolved, locationsInvolved);
        } else {
          trackSpecifications = addTabletopExerciseEditorModeTracks(timelines, rolesInvolved, locationsInvolved);
        }
        buildTrackModelForEditScenarioMode(mode, trackSpecifications);
      } else {
        // EndUpdate runs in the finally block, so the update bracket is closed even when an
        // unhandled mode throws after BeginUpdate.
        try {
          _tracksModel.BeginUpdate();

          _tracksModel.Clear();

          switch (mode) {
            case TimelineEditorMode.AssessHistory:
              addAssessModeTracks(peopleInvolved, rolesInvolved, scenarioType, roleLookup);
              break;
            case TimelineEditorMode.FacilitatorControlPanel:
              if (ScenarioUtils.IsFunctionalExercise(scenarioType)) {
                addFunctionalFacilitatorControlTracks(rolesInvolved, locationsInvolved);
              } else {
                addTabletopFacilitatorControlTracks(rolesInvolved);
              }
              break;
            default:
              throw new Exception("Unhandled editor mode: " + mode);
          }
        } finally {
          _tracksModel.EndUpdate();
        }
      }
    }

    /// <summary>
    /// Produces, in order: Control, Global, a Roles separator with one track per role, a Locations
    /// separator with one track per location, and, only if some old tracks still hold items, a
    /// Discarded tracks separator with those tracks. Only the first ScenarioRegion among the
    /// timelines is considered.
    /// </summary>
    private List<TrackSpecification> addFunctionalExerciseEditorModeTracks(IEnumerable<ITimelineRegion> timelines, IRoleList rolesInvolved, ILocationList locationsInvolved)
    {
      ITimelineRegion timeline = (timelines != null) ? timelines.FirstOrDefault(t => t is ScenarioRegion) : null;

      List<TrackSpecification> result = new List<TrackSpecification>();

      Set<TrackReference> known_tracks = new Set<TrackReference>();

      //Control and global are always present in this mode.
      known_tracks.Include(TrackReference.CONTROL_TRACK);
      result.Add(TrackSpecification.CreateControlTrack());

      known_tracks.Include(TrackReference.GLOBAL_TRACK);
      result.Add(TrackSpecification.CreateGlobalTrack(false));

      //Everything what was used or unused (but present in the timeline model)
      Set<TrackReference> used_old_tracks_with_items, unused_old_tracks_with_items;
      // This must run before the role and location tracks are added, because adding them moves
      // matching entries out of the unused set.
      calculateUsedAndUnusedTracks(timeline, rolesInvolved, locationsInvolved, out used_old_tracks_with_items, out unused_old_tracks_with_items);

      result.Add(TrackSpecification.CreateSeparatorTrack("Roles"));
      addsRolesTracks(rolesInvolved, timeline, known_tracks, used_old_tracks_with_items, unused_old_tracks_with_items, result);

      result.Add(TrackSpecification.CreateSeparatorTrack("Locations"));
      addsLocationsTracks(locationsInvolved, timeline, known_tracks, used_old_tracks_with_items, unused_old_tracks_with_items, result);

      if (unused_old_tracks_with_items.Count > 0) {
        result.Add(TrackSpecification.CreateSeparatorTrack("Discarded tracks"));
        addsDiscardTracks(unused_old_tracks_with_items, result);
      }

      return result;
    }

//Everything what was used or unused (but present in the timeline model)
    private void calculateUsedAndUnusedTracks(ITimelineRegion timeline, IRoleList rolesInvolved, ILocationList locationsInvolved, out Set<TrackReference> used_old_tracks_with_items, out Set<TrackReference> unused_old_tracks_with_items)
    {
      // Classifies the track of every item in the timeline. Control and Global are used. A role or
      // location track is used only when its id is still present and its stored title equals the
      // current title or name. A changed title, a missing id or any other zone makes the track
      // unused.
      used_old_tracks_with_items = new Set<TrackReference>();
      unused_old_tracks_with_items = new Set<TrackReference>();

      // Returning here also skips the second loop, which would otherwise query a null timeline.
      if (timeline == null) {
        //nothing to do
        return;
      }

      foreach (ITimelineItem item in timeline.GetAllItems()) {
        TrackReference itemTrack = item.Track;
        if (itemTrack == TrackReference.CONTROL_TRACK) {
          // Always include the Control Track
          used_old_tracks_with_items.Include(itemTrack);
        } else if (itemTrack == TrackReference.GLOBAL_TRACK) {
          // Always include the Global Track
          used_old_tracks_with_items.Include(itemTrack);
        } else if (itemTrack.ZoneType == ScenarioEventZone.Role) {
          RoleSummary roleTrack = rolesInvolved.GetRoleByGuid(itemTrack.TrackId);
          if (roleTrack == null) {
            unused_old_tracks_with_items.Include(itemTrack);
          } else if (roleTrack.Title == itemTrack.ZoneTitle) {
            used_old_tracks_with_items.Include(itemTrack);
          } else {
            unused_old_tracks_with_items.Include(itemTrack);
          }
        } else if (itemTrack.ZoneType == ScenarioEventZone.Location) {
          LocationSummary locationTrack = locationsInvolved.GetLocationByGuid(itemTrack.TrackId);
          if (locationTrack == null) {
            unused_old_tracks_with_items.Include(itemTrack);
          } else if (locationTrack.Name == itemTrack.ZoneTitle) {
            used_old_tracks_with_items.Include(itemTrack);
          } else {
            unused_old_tracks_with_items.Include(itemTrack);
          }
        } else {
          unused_old_tracks_with_items.Include(itemTrack);
        }
      }

      // Role and location tracks from the previous specification that still have items in the
      // timeline, but were not classified as used, are also added to the unused set.
      foreach (TrackSpecification spec in previousTrackSpecificationForEditScenarioModeOnly) {
        TrackSpecification.TrackSpecificationType tsType = spec.SpecificationType;

        bool lookInsideOldModelAlso = tsType == TrackSpecification.TrackSpecificationType.RoleTrack
                                    || tsType == TrackSpecification.TrackSpecificationType.LocationTrack;

        if (lookInsideOldModelAlso) {
          bool trackWasNotpreviouslyFoundAsUsed = !used_old_tracks_with_items.Contains(spec.TrackReference);
          // The timeline query runs only when the track is not already known as used.
          bool trackWasFoundUsedInsideOldTimelineModel = trackWasNotpreviouslyFoundAsUsed // short path to improve performance
                                                         && timeline.GetAllItemsOnTrack(new[] { spec.TrackReference }).Length > 0;
          if (trackWasFoundUsedInsideOldTimelineModel) {
            unused_old_tracks_with_items.Include(spec.TrackReference);
          }
        }
      }
    }

    /// <summary>
    /// Appends one discarded-track specification per unused track, in the set's enumeration order.
    /// </summary>
    private void addsDiscardTracks(Set<TrackReference> unused_old_tracks_with_items, List<TrackSpecification> result)
    {
      if (unused_old_tracks_with_items.Count > 0) {
        foreach (TrackReference oldTrackWithItems in unused_old_tracks_with_items) {
          result.Add(TrackSpecification.CreateDiscardedTrack(oldTrackWithItems));
        }
      }
    }

    /// <summary>
    /// Has three outcomes. If the new list equals the previous one, nothing is done. If it equals
    /// the adjusted copy, the only differences come from matched old tracks, which can be applied
    /// as renames. Otherwise the model is cleared and refilled.
    /// </summary>
    private void buildTrackModelForEditScenarioMode(TimelineEditorMode mode, List<TrackSpecification> trackSpecifications)
    {
      //Implementation tailored specifically for EditScenario mode. If I need this method from another mode, it means this code has to be more generic
      if (mode != TimelineEditorMode.EditScenario) {
        Devel.DebuggerBreak();
        throw new ArgumentException("This code hasn't been tested for mode non other than " + TimelineEditorMode.EditScenario);
      }

      if (StructureUtils.IsEnumerableEquals(trackSpecifications, previousTrackSpecificationForEditScenarioModeOnly)) {
        return;
      }

      // When the only differences are modified entries at the same indexes, each is applied as a
      // rename in the model, and the new list is stored as the previous one. Storing it makes the
      // next call with unchanged inputs take the early return above instead of diffing again.
      if (StructureUtils.IsEnumerableEquals(trackSpecifications, adjustedPreviousTrackSpecificationForEditScenarioModeOnly)) {
        //We check only the indexes where there were changes and don't look to the rest
        Dictionary<int, TrackSpecification> removed;
        Dictionary<int, ChangedValues<TrackSpecification>> modified;
        Dictionary<int, TrackSpecification> added;
        StructureUtils.CalculateDiff(previousTrackSpecificationForEditScenarioModeOnly, adjustedPreviousTrackSpecificationForEditScenarioModeOnly, out removed, out modified, out added);
        // Any added or removed entry falls through to the full rebuild below.
        if (removed.Count == 0 && added.Count == 0 && modified.Count > 0) {
          foreach (KeyValuePair<int, ChangedValues<TrackSpecification>> keyValuePair in modified) {
            ChangedValues<TrackSpecification> changedValue = keyValuePair.Value;
            _tracksModel.RenameTrackReference(changedValue.OldValue, changedValue.NewValue);
          }
          //We need to set therefore previous with adjusted because lootin at the first block: StructureUtils.IsEnumerableEquals(trackSpecifications, previousTrackSpecificationForEditScenarioModeOnly). Otherwise each time the procedures is called we will enter in the expensive edI was not able to make the code more maintanble
          previousTrackSpecificationForEditScenarioModeOnly = new List<TrackSpecification>(trackSpecifications);
          return;
        }
      }

      try {
        _tracksModel.BeginUpdate();
        _tracksModel.Clear();

        // Each specification type maps to one model call, so the model's track order matches the
        // list order. Role and location tracks are always added with false.
        foreach (TrackSpecification trackSpecification in trackSpecifications) {
          switch (trackSpecification.SpecificationType) {
            case TrackSpecification.TrackSpecificationType.ControlTrack:
              _tracksModel.AddControlTrack();
              break;
            case TrackSpecification.TrackSpecificationType.GlobalTrack:
              _tracksModel.AddGlobalTrack(trackSpecification.Assessable);
              break;
            case TrackSpecification.TrackSpecificationType.RoleTrack:
              _tracksModel.AddRoleTrack(trackSpecification.TrackReference, false, 0);
              break;
            case TrackSpecification.TrackSpecificationType.LocationTrack:
              _tracksModel.AddLocationTrack(trackSpecification.TrackReference, false);
              break;
            case TrackSpecification.TrackSpecificationType.SeparatorTrack:
              _tracksModel.AddSeparatorTrack(trackSpecification.SeparatorName);
              break;
            case TrackSpecification.TrackSpecificationType.DiscardedTrack:
              _tracksModel.AddUnusedItemsTrack(trackSpecification.TrackReference);
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
        // The baseline is copied only after every track was added. If an exception is thrown, the
        // old baseline stays and the next call rebuilds again.
        previousTrackSpecificationForEditScenarioModeOnly = new List<TrackSpecification>(trackSpecifications);
      } finally {
        _tracksModel.EndUpdate();
      }
    }

    /// <summary>
    /// Adds location tracks in the order the list enumerates them. Each new reference may claim an
    /// old unused track with the same zone type and id.
    /// </summary>
    private void addsLocationsTracks(ILocationList locationsInvolved, ITimelineRegion timeline, Set<TrackReference> known_tracks, Set<TrackReference> used_old_tracks_with_items, Set<TrackReference> unused_old_tracks_with_items, List<TrackSpecification> result)
    {
      if (locationsInvolved != null) {
        foreach (LocationSummary location in locationsInvolved) {
          TrackReference newTrack = location.CreateTrackReference();
          result.Add(TrackSpecification.CreateLocationTrack(newTrack));
          known_tracks.Include(newTrack);
          reusePotentialOldTrack(timeline, used_old_tracks_with_items, unused_old_tracks_with_items, newTrack);
        }
      }
    }

    /// <summary>
    /// Mirrors addsLocationsTracks for roles.
    /// </summary>
    private void addsRolesTracks(IRoleList rolesInvolved, ITimelineRegion timeline, Set<TrackReference> known_tracks, Set<TrackReference> used_old_tracks_with_items, Set<TrackReference> unused_old_tracks_with_items, List<TrackSpecification> result)
    {
      if (rolesInvolved != null) {
        foreach (RoleSummary role in rolesInvolved) {
          TrackReference newTrack = role.CreateTrackReference();
          TrackReference trackToAdd = newTrack;
          result.Add(TrackSpecification.CreateRoleTrack(trackToAdd));
          known_tracks.Include(trackToAdd);
          reusePotentialOldTrack(timeline, used_old_tracks_with_items, unused_old_tracks_with_items, newTrack);
        }
      }
    }

    /// <summary>
    /// Matches a current role or location track with an old unused track of the same zone type and
    /// id, ignoring the title. For example, items stored under a role's former title were
    /// classified unused. Here their items are renamed in the timeline onto the new reference, and
    /// the track is removed from the unused set, so it no longer appears under Discarded tracks.
    /// </summary>
    private void reusePotentialOldTrack(ITimelineRegion timeline, Set<TrackReference> used_old_tracks_with_items, Set<TrackReference> unused_old_tracks_with_items, TrackReference potentialNewTrack)
    {
      if (!used_old_tracks_with_items.Contains(potentialNewTrack)) {
        //Not contained so far
        TrackReference oldTrackRef = TrackReference.UNKNOWN_TRACK;
        // If several unused tracks match, the last one enumerated wins.
        foreach (TrackReference trackRef in unused_old_tracks_with_items) {
          if (trackRef.ZoneType == potentialNewTrack.ZoneType
              && trackRef.TrackId == potentialNewTrack.TrackId) {
            oldTrackRef = trackRef;
          }
        }
        if (oldTrackRef != TrackReference.UNKNOWN_TRACK) {
          //AVADEV-8057 However if we change the name of the role a track is reference, we have to use the new name, and not the old old name. That in the function in this if
          unused_old_tracks_with_items.Exclude(oldTrackRef);
          timeline.RenameTrackOfAllItems(oldTrackRef, potentialNewTrack);
          // Updates matching role and location specifications in the adjusted copy to the new
          // reference. Control, Global and Unknown references are never changed. This is what lets
          // the adjusted list equal the new list when only titles changed.
          foreach (TrackSpecification trackSpecification in adjustedPreviousTrackSpecificationForEditScenarioModeOnly) {
            TrackReference trackReference = trackSpecification.TrackReference;
            bool shouldUpdateTrackReference = !Utilities.IsValueEqualsToAnyOf(trackReference, new[] { TrackReference.CONTROL_TRACK, TrackReference.GLOBAL_TRACK, TrackReference.UNKNOWN_TRACK })
                                              && trackReference.ZoneType == potentialNewTrack.ZoneType
                                              && trackReference.TrackId == potentialNewTrack.TrackId;
            if (shouldUpdateTrackReference) {
              trackSpecification.TrackReference = potentialNewTrack;
            }
          }
        }
      }
    }

    /// <summary>
    /// Tabletop lists have no Control track. The Presentation Sites section is added only when more
    /// than one role has its own inject track, when an old non-Global track is used, or when any
    /// old track is unused. In that case each presentation site is followed by its child roles that
    /// have their own inject track.
    /// </summary>
    private List<TrackSpecification> addTabletopExerciseEditorModeTracks(IEnumerable<ITimelineRegion> timelines, IRoleList rolesInvolved, ILocationList locationsInvolved)
    {
      ITimelineRegion timeline = (timelines != null) ? timelines.FirstOrDefault(t => t is ScenarioRegion) : null;

      List<TrackSpecification> result = new List<TrackSpecification>();

      Set<TrackReference> known_tracks = new Set<TrackReference>();

      //Control is not present
      known_tracks.Include(TrackReference.GLOBAL_TRACK);
      result.Add(TrackSpecification.CreateGlobalTrack(false));

      //Everything what was used or unused (but present in the timeline model)
      Set<TrackReference> used_old_tracks_with_items, unused_old_tracks_with_items;
      calculateUsedAndUnusedTracks(timeline, rolesInvolved, locationsInvolved, out used_old_tracks_with_items, out unused_old_tracks_with_items);
      // The null-conditional comparisons evaluate to false when the left side is null.
      // rolesInvolved is non-null here, because UpdateTracksFor returns early when it is null.
      if (rolesInvolved?.Count(r => r.HasOwnInjectTrack) > 1
          || used_old_tracks_with_items?.Count(t => t.ZoneType != ScenarioEventZone.Global) > 0
          || unused_old_tracks_with_items?.Count > 0) {
        result.Add(TrackSpecification.CreateSeparatorTrack("Presentation Sites"));
        // Sites are ordered by role type, then title. Their children keep the order of
        // rolesInvolved.
        foreach (RoleSummary role in rolesInvolved.OrderBy(r => r.RoleType).ThenBy(r => r.Title)) {
          if (ScenarioUtils.IsPresentationSite(role.RoleType)) {
            TrackReference newTrack = role.CreateTrackReference();
            result.Add(TrackSpecification.CreateRoleTrack(newTrack));
            known_tracks.Add(newTrack);
            foreach (RoleSummary r in rolesInvolved) {
              if (r.ParentRoleId == role.Guid && r.HasOwnInjectTrack) {
                TrackReference newTrack2 = r.CreateTrackReference();
                result.Add(TrackSpecification.CreateRoleTrack(newTrack2));
                known_tracks.Add(newTrack2);
              }
            }
          }
        }
      }

      // unused_old_tracks_with_items is always created by calculateUsedAndUnusedTracks, so Count
      // is safe even without a timeline.
      if (unused_old_tracks_with_items.Count > 0) {
        result.Add(TrackSpecification.CreateSeparatorTrack("Discarded tracks"));
        addsDiscardTracks(unused_old_tracks_with_items, result);
      }

      return result;
    }

    /// <summary>
    /// Starts with a simulation warnings track and an unnamed separator. It then adds one person
    /// track for each role in the alphabetical hierarchy that has a person assigned, passing that
    /// person's role list.
    /// </summary>
    private void addAssessModeTracks(IParticipantList peopleInvolved, IRoleList rolesInvolved, ScenarioType scenarioType, IRoleLookup roleLookup)
    {
      // Add a person track for each person-role pairing from scenario
      _tracksModel.AddSimulationWarningsTrack();
      _tracksModel.AddSeparatorTrack(null);

      if (peopleInvolved != null && rolesInvolved != null) {
        foreach (RoleSummary role in rolesInvolved.GetAlphabeticallySortedHierarchy()) {
          string personGuid = roleLookup.GetPersonAssignedToRole(role.Guid, rolesInvolved);
          if (personGuid != null) {
            string[] sortedRoleList = roleLookup.GetRolesForPerson(personGuid);
            _tracksModel.AddPersonTrack(personGuid, sortedRoleList, true, scenarioType);
          }
        }
      }

      // Add the group track
      if (peopleInvolved != null && peopleInvolved.Count > 1) {
        // The group assessment track appears only when there are at least two participants.
        _tracksModel.AddGroupAssessmentTrack(scenarioType);
      }
    }

    /// <summary>
    /// Track order: Control, Global, Roles separator, one track per role title, Locations
    /// separator, then the location tracks. Each role is looked up again by its title.
    /// </summary>
    private void addFunctionalFacilitatorControlTracks(IRoleList rolesInvolved, ILocationList locationsInvolved)
    {
      string[] roleTitles = rolesInvolved.GetRoleTitles();
      _tracksModel.AddControlTrack();
      _tracksModel.AddGlobalTrack(false);
      _tracksModel.AddSeparatorTrack("Roles");
      if (roleTitles != null) {
        foreach (string roleTitle in roleTitles) {
          RoleSummary role = rolesInvolved.GetRoleByTitle(roleTitle);
          _tracksModel.AddRoleTrack(role.CreateTrackReference(), false, 0);
        }
      }
      _tracksModel.AddSeparatorTrack("Locations");
      if (locationsInvolved != null) {
        foreach (LocationSummary location in locationsInvolved) {
          _tracksModel.AddLocationTrack(location.CreateTrackReference(), false);
        }
      }
    }

    /// <summary>
    /// With exactly one role, the Global track carries that role's name and comes after the
    /// separator. Otherwise Global comes first and each role gets its own track.
    /// </summary>
    private void addTabletopFacilitatorControlTracks(IRoleList rolesInvolved)
    {
      string[] names = rolesInvolved.GetRoleTitles();
      if (names != null && names.Length == 1) {
        _tracksModel.AddSeparatorTrack("Presentation Sites");
        _tracksModel.AddGlobalTrackWithRoleName(false, names[0]);
      } else {
        _tracksModel.AddGlobalTrack(false);
        _tracksModel.AddSeparatorTrack("Presentation Sites");
        if (names != null) {
          foreach (string role in names) {
            RoleSummary roleSum = rolesInvolved.GetRoleByTitle(role);
            _tracksModel.AddRoleTrack(roleSum.CreateTrackReference(), false, 0);
          }
        }
      }
    }
  }

  [Serializable]
  public class TrackSpecification
  {
    [Serializable]
    public enum TrackSpecificationType
    {
      ControlTrack,
      GlobalTrack,
      RoleTrack,
      LocationTrack,
      SeparatorTrack,
      DiscardedTrack
    }

    public readonly TrackSpecificationType SpecificationType;
    public TrackReference TrackReference;
    public readonly string SeparatorName;
    public readonly bool Assessable;

    /// <summary>
    /// Copy constructor. It copies the TrackReference through its own constructor, so later
    /// reassignment or editing of a clone does not reach the original specification.
    /// </summary>
    public TrackSpecification(TrackSpecification reference) : this(
      reference.SpecificationType,
      new TrackReference(reference.TrackReference),
      reference.SeparatorName,
      reference.Assessable) { }

    public TrackSpecification(TrackSpecificationType specificationType, TrackReference track, string separatorName, bool assessable)
    {
      SpecificationType = specificationType;
      TrackReference = track;
      SeparatorName = separatorName;
      Assessable = assessable;
    }

    public static TrackSpecification CreateControlTrack()
    {
      return new TrackSpecification(TrackSpecificationType.ControlTrack, TrackReference.CONTROL_TRACK, null, false);
    }

    public static TrackSpecification CreateGlobalTrack(bool assesable)
    {
      return new TrackSpecification(TrackSpecificationType.GlobalTrack, TrackReference.GLOBAL_TRACK, null, assesable);
    }

    public static TrackSpecification CreateSeparatorTrack(string separatorName)
    {
      return new TrackSpecification(TrackSpecificationType.SeparatorTrack, TrackReference.UNKNOWN_TRACK, separatorName, false);
    }

    public static TrackSpecification CreateRoleTrack(TrackReference roleTrack)
    {
      return new TrackSpecification(TrackSpecificationType.RoleTrack, roleTrack, null, false);
    }

    public static TrackSpecification CreateLocationTrack(TrackReference locationTrack)
    {
      return new TrackSpecification(TrackSpecificationType.LocationTrack, locationTrack, null, false);
    }

    public static TrackSpecification CreateDiscardedTrack(TrackReference discardedTrack)
    {
      return new TrackSpecification(TrackSpecificationType.DiscardedTrack, discardedTrack, null, false);
    }

    /// <summary>
    /// Two specifications are equal when the type, the track reference, the separator name and the
    /// assessable flag are all equal. The list comparisons in buildTrackModelForEditScenarioMode
    /// depend on this.
    /// </summary>
    public override bool Equals(object obj)
    {
      TrackSpecification item = obj as TrackSpecification;

      if (item == null) {
        return false;
      }

      if (!Equals(SpecificationType, item.SpecificationType)) {
        return false;
      }

      if (!Equals(TrackReference, item.TrackReference)) {
        return false;
      }

      if (!Equals(SeparatorName, item.SeparatorName)) {
        return false;
      }

      if (!Equals(Assessable, item.Assessable)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Sums the hashes of the same fields that Equals compares. An empty separator name is skipped,
    /// just like a null one.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = SpecificationType.GetHashCode();
      hash += TrackReference.GetHashCode();
      if (!string.IsNullOrEmpty(SeparatorName)) {
        hash += SeparatorName.GetHashCode();
      }
      hash += Assessable.GetHashCode();
      return hash;
    }

    public TrackSpecification Clone()
    {
      return new TrackSpecification(this);
    }
  }
}

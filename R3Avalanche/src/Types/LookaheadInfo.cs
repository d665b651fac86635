/*
 * Holds the lookahead state of a running scenario: timeline items that have occurred, upcoming
 * items, two maps from inject to a number, the remaining duration, a hold time and elapsed
 * seconds. The seven fields are shared through ObjectSynchronization. HandleSyncFieldUpdated
 * copies incoming remote state into them and then raises OnRemotelyUpdated on the thread pool.
 * GenerateDiff and ApplyDiff turn the difference between two instances into bytes and back, one
 * single-letter key per field. The copy constructor and Clone give callers a copy they can read or
 * change without touching the shared instance, and GetLastInject and HasInjectHasChanged find and
 * compare the latest occurred premonition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Utils;
using ObjectSynchronization;
using Devel = R3.Avalanche.Utils.Devel;

namespace R3.Avalanche.Types
{
	[Serializable]
    [SharingMode(SharingMode.ManualSharing)]
    public class LookaheadInfo : ISharedObject, IDiffValueType
	{
		#region constants
		public const string LOOK_AHEAD_INFO_SYNC_ID ="LAUI";
		#endregion

		#region interface implementation

		/// <summary>
		/// The attribute targets the compiler-generated delegate field, so subscribers are not
		/// dragged into serialization.
		/// </summary>
		[field: NonSerialized]
		public event Action<LookaheadInfo> OnRemotelyUpdated;

        // sync fields

        [SharedField] private SharedList<ITimelineItem> alreadyOccurredEvents;
        [SharedField] private SharedList<ITimelineItem> upcomingEvents;
        [SharedField] private SharedDictionary<ScenarioEvent, double> injectsBeingHeldOn;
        [SharedField] private SharedDictionary<ScenarioEvent, double> overdueInjects;
        [SharedField] private double remainingDuration;
        [SharedField] private double holdingAtTime;
        [SharedField] private double totalSecondsElapsed;
        
        // implementation

        [NonSerialized] private ISharingController sharingController;

        /// <summary>
        /// When no controller has been assigned, a fresh SimpleSharingController is returned on
        /// each call and never stored in the field.
        /// </summary>
        public ISharingController SharingController { get { return sharingController ?? new SimpleSharingController(); } set { sharingController = value; } }
        
        /// <summary>
        /// Each name string must match the field's name exactly, since it is the key looked up in
        /// latestStates.
        /// </summary>
        public void HandleSyncFieldUpdated(Dictionary<string, object> latestStates)
        {
 	        // for each updated field state, update our field
	        SyncUtils.FillState("alreadyOccurredEvents", latestStates, ref alreadyOccurredEvents);
            SyncUtils.FillState("upcomingEvents", latestStates, ref upcomingEvents);
            SyncUtils.FillState("injectsBeingHeldOn", latestStates, ref injectsBeingHeldOn);
            SyncUtils.FillState("overdueInjects", latestStates, ref overdueInjects);
            SyncUtils.FillState("remainingDuration", latestStates, ref remainingDuration);
            SyncUtils.FillState("holdingAtTime", latestStates, ref holdingAtTime);
            SyncUtils.FillState("totalSecondsElapsed", latestStates, ref totalSecondsElapsed);

            // Raised only after all seven fields are filled, so handlers see a complete state;
            // queuing keeps handler work off the synchronization caller's thread.
            ThreadPoolInvoker.Queue(fireOnChanged);
        }
        private void fireOnChanged()
        {
            if(OnRemotelyUpdated != null)
                OnRemotelyUpdated(this);
        }


        public void HandleSyncObjectUnsubscribed()
        {
            
        }

        #endregion interface implementation
        
        #region diffs

        /// <summary>
        /// Builds a dictionary of changes toward toValue. Collection keys "a", "u", "i" and "o" are
        /// added only when the generator yields a non-null result. Keys "r", "h" and "t" are added
        /// only when the double differs, and they carry the new value. For example, if only
        /// remainingDuration goes from 120 to 90, then "r" holds the bytes of 90. Returns false
        /// only when toValue is not a LookaheadInfo; otherwise the serialized dictionary is
        /// returned, even when it is empty.
        /// </summary>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            var toRef = toValue as LookaheadInfo;
            if (toRef == null)
            {
                result = null;
                return false;
            }

            var diffs = new Dictionary<string, byte[]>();

            byte[] intermediateResult;
            diffGenerator.GenerateDiff(alreadyOccurredEvents, toRef.alreadyOccurredEvents, out intermediateResult);
            if (intermediateResult != null) diffs["a"] = intermediateResult;

            diffGenerator.GenerateDiff(upcomingEvents, toRef.upcomingEvents, out intermediateResult);
            if (intermediateResult != null) diffs["u"] = intermediateResult;

            diffGenerator.GenerateDiff(injectsBeingHeldOn, toRef.injectsBeingHeldOn, out intermediateResult);
            if (intermediateResult != null) diffs["i"] = intermediateResult;

            diffGenerator.GenerateDiff(overdueInjects, toRef.overdueInjects, out intermediateResult);
            if (intermediateResult != null) diffs["o"] = intermediateResult;

            if(remainingDuration != toRef.remainingDuration) diffs["r"] = toRef.remainingDuration.ConvertDoubleToByteArray();

            if (holdingAtTime != toRef.holdingAtTime) diffs["h"] = toRef.holdingAtTime.ConvertDoubleToByteArray();

            if (totalSecondsElapsed != toRef.totalSecondsElapsed) diffs["t"] = toRef.totalSecondsElapsed.ConvertDoubleToByteArray();

            result = customSerializerGroup.ToByteArray(diffs);
            return true;
        }

        /// <summary>
        /// Works on a copy, so the instance the diff is applied to is left unchanged. The keys read
        /// here must stay the same as those written by GenerateDiff. A missing key keeps the copied
        /// value, and a payload that is not a dictionary yields a plain copy.
        /// </summary>
        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            var toRef = new LookaheadInfo(this);

            var diffs = customSerializerGroup.FromByteArray(diff) as Dictionary<string, byte[]>;

            if (diffs != null)
            {
                if (diffs.ContainsKey("a")) toRef.alreadyOccurredEvents.ApplyDiff(diffGenerator, customSerializerGroup, diffs["a"]);

                if (diffs.ContainsKey("u")) toRef.upcomingEvents.ApplyDiff(diffGenerator, customSerializerGroup, diffs["u"]);

                if (diffs.ContainsKey("i")) toRef.injectsBeingHeldOn.ApplyDiff(diffGenerator, customSerializerGroup, diffs["i"]);

                if (diffs.ContainsKey("o")) toRef.overdueInjects.ApplyDiff(diffGenerator, customSerializerGroup, diffs["o"]);

                if (diffs.ContainsKey("r")) toRef.remainingDuration = diffs["r"].ConvertByteArrayToDouble();

                if (diffs.ContainsKey("h")) toRef.holdingAtTime = diffs["h"].ConvertByteArrayToDouble();

                if (diffs.ContainsKey("t")) toRef.totalSecondsElapsed = diffs["t"].ConvertByteArrayToDouble();
            }

            return toRef;
        }

        #endregion
        
        #region properties
        
        public SharedList<ITimelineItem> AlreadyOccurredEvents {
			get { return alreadyOccurredEvents; }
			set { alreadyOccurredEvents = value; }
		}

        public SharedList<ITimelineItem> UpcomingEvents
		{
			get { return upcomingEvents; }
			set { upcomingEvents = value; }
		}
		public SharedDictionary<ScenarioEvent, double> InjectsBeingHeldOn
		{
			get { return injectsBeingHeldOn; }
			set { injectsBeingHeldOn = value; }
		}
		public SharedDictionary<ScenarioEvent, double> OverdueInjects { 
			get { return overdueInjects; }
			set { overdueInjects = value; }
		}
        
        public double RemainingDuration
        {
            get { return remainingDuration; }
            set { remainingDuration = value; }
        }

        public double HoldingAtTime
        {
            get { return holdingAtTime; }
            set { holdingAtTime = value; }
        }

        public double TotalSecondsElapsed
        {
            get { return totalSecondsElapsed; }
            set { totalSecondsElapsed = value; }
        }

		#endregion properties

		#region public interface
		/// <summary>
		/// Leaves all four collections null; the copy constructor, the equality members and
		/// GetLastInject all accept null collections.
		/// </summary>
		public LookaheadInfo() {}

        /** Copy constructor. A copy should not remain shared (there are currently no serialize/deserialize issues with shared objects but
         * there is no real way to know if a LookaheadInfo was a copy from the constructor).
         **/
        public LookaheadInfo(LookaheadInfo reference)
        {
            // Each non-null collection is handed to a new SharedList or SharedDictionary, so the
            // copy owns its own collection objects; null stays null and the three doubles are
            // copied by value.
            alreadyOccurredEvents = reference.alreadyOccurredEvents != null
                ? new SharedList<ITimelineItem>(reference.alreadyOccurredEvents)
                : null;
            upcomingEvents = reference.upcomingEvents != null
                ? new SharedList<ITimelineItem>(reference.upcomingEvents)
                : null;
            injectsBeingHeldOn = reference.injectsBeingHeldOn != null
                ? new SharedDictionary<ScenarioEvent, double>(reference.injectsBeingHeldOn)
                : null;
            overdueInjects = reference.overdueInjects != null
                ? new SharedDictionary<ScenarioEvent, double>(reference.overdueInjects)
                : null;
            remainingDuration = reference.remainingDuration;
            holdingAtTime = reference.holdingAtTime;
            totalSecondsElapsed = reference.totalSecondsElapsed;
        }

	    /// <summary>
	    /// Collections are compared element by element in enumeration order, so the same dictionary
	    /// entries enumerated in another order compare unequal; the doubles use Equals, under which
	    /// two NaN values are equal.
	    /// </summary>
	    protected bool Equals(LookaheadInfo other)
	    {
	        return 
                SequencesEqual(alreadyOccurredEvents, other.alreadyOccurredEvents) &&
	               SequencesEqual(upcomingEvents, other.upcomingEvents) &&
	               SequencesEqual(injectsBeingHeldOn, other.injectsBeingHeldOn) &&
	               SequencesEqual(overdueInjects, other.overdueInjects) &&
	               remainingDuration.Equals(other.remainingDuration) &&
	               holdingAtTime.Equals(other.holdingAtTime) &&
	               totalSecondsElapsed.Equals(other.totalSecondsElapsed);
	    }

	    /// <summary>
	    /// Two null sequences are equal; exactly one null makes them unequal, and SequenceEqual is
	    /// only reached when both are non-null.
	    /// </summary>
	    private static bool SequencesEqual<T>(IEnumerable<T> first, IEnumerable<T> second)
	    {
	        if (first == null || second == null) return first == null && second == null;
	        return first.SequenceEqual(second);
	    }

        public override bool Equals(object obj)
	    {
	        if (ReferenceEquals(null, obj)) return false;
	        if (ReferenceEquals(this, obj)) return true;
	        if (obj.GetType() != GetType()) return false;
	        return Equals((LookaheadInfo) obj);
	    }

	    /// <summary>
	    /// Uses the usual multiply-by-397-and-xor combination over the same seven fields as Equals;
	    /// unchecked lets the multiplication wrap instead of throwing on overflow.
	    /// </summary>
	    public override int GetHashCode()
	    {
	        unchecked
	        {
	            var hashCode = (alreadyOccurredEvents != null ? alreadyOccurredEvents.GetHashCode() : 0);
	            hashCode = (hashCode*397) ^ (upcomingEvents != null ? upcomingEvents.GetHashCode() : 0);
	            hashCode = (hashCode*397) ^ (injectsBeingHeldOn != null ? injectsBeingHeldOn.GetHashCode() : 0);
	            hashCode = (hashCode*397) ^ (overdueInjects != null ? overdueInjects.GetHashCode() : 0);
	            hashCode = (hashCode*397) ^ remainingDuration.GetHashCode();
	            hashCode = (hashCode*397) ^ holdingAtTime.GetHashCode();
	            hashCode = (hashCode*397) ^ totalSecondsElapsed.GetHashCode();
	            return hashCode;
	        }
	    }

        public LookaheadInfo Clone()
        {
            // The copy is taken under the controller's read lock, so it is not built from a
            // half-applied update.
            using (SharingController.ReadLock())
            {
                return new LookaheadInfo(this);
            }
        }

        /// <summary>
        /// Returns true if the last inject has changed (regardless of it's type), false otherwise.
        /// </summary>
        public bool HasInjectHasChanged(LookaheadInfo info)
        {
            // Throws when either argument is null or its upcoming list is null, even though the
            // comparison only uses occurred events.
            if (info == null || info.UpcomingEvents == null)
                throw new ArgumentNullException();


            var lastInject = GetLastInject();
            // Guid.Empty stands for "no premonition yet", so two infos that both have none compare
            // as unchanged.
            var lastGuid = lastInject == null ? Guid.Empty : lastInject.UniqueItemId;
            var otherLastInject = info.GetLastInject();
            var otherGuid = otherLastInject == null ? Guid.Empty : otherLastInject.UniqueItemId;

            return lastGuid != otherGuid;
        }

        /// <summary>
        /// Returns the last occurred item that is a ScenarioEventPremonition, or null when the list
        /// is null, empty, or holds no premonition.
        /// </summary>
        public ITimelineItem GetLastInject()
        {
            return AlreadyOccurredEvents == null || !AlreadyOccurredEvents.Any()
                ? null
                : AlreadyOccurredEvents.LastOrDefault(e => e is ScenarioEventPremonition);
        }

		#endregion public interface
	}
}

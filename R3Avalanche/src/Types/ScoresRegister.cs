/*
 * Tallies assessment markings per track. ResultsForTrack holds one track's points, maximum points,
 * correct and incorrect counts, and per-label counts. ScoresRegister builds a table of these from
 * a SessionMarkings timeline, one track per involved person plus the global track. Setting
 * Markings moves the register's change subscription from the old timeline to the new one and
 * recalculates. After that, each timeline change rebuilds every track's results from scratch and
 * raises ScoresChanged. Queries by assessable entity return zero or null when a track has no
 * results.
 */
using System;
using System.Collections;
using R3.Avalanche.Timeline;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Represents the number of 'correct' and 'incorrect' marks (and also
	/// the number of points) that have been given to a certain track in the 
	/// 'self-assessment' scoresTimeline.
	/// </summary>
	[Serializable]
	public class ResultsForTrack
	{
		private int points;
        private int maxPoints;
		private int correct;
		private int incorrect;
		/// <summary>
		/// Maps label text to its count, kept sorted by key with the default comparer, so
		/// LabelTallies lists labels in that order.
		/// </summary>
		private SortedList labelTallies;

		public ResultsForTrack()
		{
			labelTallies = new SortedList();
			points = 0;
			correct = 0;
			incorrect = 0;
		}
		public int Points
		{
			get { return this.points; }
			set { this.points = value; }
		}
        public int MaxPoints
        {
            get { return this.maxPoints; }
            set { this.maxPoints = value; }
        }
        public int Correct
		{
			get { return this.correct; }
			set { this.correct = value; }
		}
		public int Incorrect
		{
			get { return this.incorrect; }
			set { this.incorrect = value; }
		}
		public void AddLabelTally(string label)
		{
			// The first use of a label stores 1 and each later use adds one.
			if (labelTallies.ContainsKey(label)) 
			{
				labelTallies[label] = ((int)labelTallies[label]) + 1;
			}
			else
			{
				labelTallies[label] = 1;
			}
		}
		public LabelTally[] LabelTallies
		{
			get
			{
				// LabelTally is a struct, so each array element starts with a null label and zero
				// tally, and is filled in place.
				var allTallies = new LabelTally[labelTallies.Count];
				for(int i=0;i<labelTallies.Count;i++)
				{
					allTallies[i].Label = (string)labelTallies.GetKey(i);
					allTallies[i].Tally = (int)labelTallies.GetByIndex(i);
				}
				return allTallies;
			}
		}
	}

	/// <summary>
	/// Represents a single 'label' tally, i.e. this many times a particular red X label has been
	/// given to a particular track.
	/// </summary>
	public struct LabelTally
	{
		public string Label;
		public int Tally;

		public override string ToString()
		{
			return String.Format("{0} x {1}", Tally, Label);
		}
	}

	/// <summary>
	/// This class represents knows how to analyse the markings on a scores timeline object and
	/// present the overall results.
	/// </summary>
	public class ScoresRegister : ITimelineChangeTarget
	{
		private SessionMarkings markings;
		private SortedList resultsPerTrack;
		private IParticipantList peopleInvolved;

		public ScoresRegister(IParticipantList peopleInvolved)
		{
			resultsPerTrack = new SortedList();
			this.peopleInvolved = peopleInvolved;
		}
		public SessionMarkings Markings
		{
			get { return this.markings; }
			set 
			{ 
				if (markings != null) markings.DetachTimelineChangeTarget(this);
				markings = value; 
				if (markings != null) 
				{
					markings.AttachTimelineChangeTarget(this);
					this.recalculateResults();
				}
			}
		}
		public void HandleTimelineChanged(string changeSource, TimelineChangeType changeType, ITimelineItem changedItem)
		{
			this.recalculateResults();
		}
		private void recalculateResults()
		{
			// Without participants or markings the previous table is left as it was, but
			// ScoresChanged still fires.
			if ((peopleInvolved != null) && (markings != null))
			{
				resultsPerTrack.Clear();
				foreach (var person in peopleInvolved.GetPeopleInvolved())
				{
					TrackReference personTrack = new TrackReference(ScenarioEventZone.Person, person);
					addTrackMarkingResults(personTrack, resultsPerTrack);
				}
				addTrackMarkingResults(TrackReference.GLOBAL_TRACK, resultsPerTrack);
			}
			fireResultsChanged();
		}

        public event EventHandler ScoresChanged;
		private void fireResultsChanged()
		{
            if (ScoresChanged != null) ScoresChanged(this, null);
		}
      
		private void addTrackMarkingResults(TrackReference track, IDictionary resultsDictionary)
		{
			ResultsForTrack results = new ResultsForTrack();
            foreach (ITimelineItem timelineItem in markings.GetAllItemsOnTrack(track))
            {
                if (timelineItem is SessionMarkingScore)
                {
                    var score = timelineItem as SessionMarkingScore;
                    if (score.DoesScoreStyleIncludeLabel)
                    {
                        results.AddLabelTally(score.Label);
                    }
                    if (score.DoesScoreStyleIncludePoints)
                    {
                        // Negative points count as zero. When a score's MaxPoints is not positive,
                        // its Points stand in as the maximum: Points 3 with MaxPoints 0 adds 3 to
                        // both totals.
                        results.Points += score.Points > 0 ? score.Points : 0;
                        results.MaxPoints += score.MaxPoints > 0 ? score.MaxPoints : score.Points;
                    }
                }
				else if (timelineItem is SessionMarkingComment)
                {
                    var commentType = (timelineItem as SessionMarkingComment).CommentType;
					switch(commentType)
					{
						case CommentType.Correct: results.Correct++; break;
						case CommentType.Incorrect: results.Incorrect++; break;
                        // NOTE: Don't include other comment types in these tallies
					}
                }
            }
			
			// Replaces any earlier entry for the same track.
			resultsDictionary[track] = results;
            }

        /// <summary>
        /// Person-in-role entities read the person track keyed by their login; every other entity
        /// type reads the global track. The non-generic SortedList indexer returns null for an
        /// absent key, which the getters below turn into 0 or null.
        /// </summary>
        private ResultsForTrack getResultsForEntityTrack(AssessableEntity entity)
		{
			TrackReference track = TrackReference.GLOBAL_TRACK;
			if (entity.EntityType == AssessableEntityType.PersonInRole)
			{
				track = new TrackReference(ScenarioEventZone.Person, entity.Login);
			}
			return (ResultsForTrack)resultsPerTrack[track];
		}
		public int GetCorrectForEntity(AssessableEntity entity)
		{
            var results = getResultsForEntityTrack(entity);
            if (results == null) return 0;
			return results.Correct;
		}
		public int GetIncorrectForEntity(AssessableEntity entity)
        {
            var results = getResultsForEntityTrack(entity);
            if (results == null) return 0;
			return results.Incorrect;
		}
		public int GetPointsForEntity(AssessableEntity entity)
		{
            var results = getResultsForEntityTrack(entity);
            if (results == null) return 0;
			return results.Points;
		}
		public LabelTally[] GetLabelTalliesForEntity(AssessableEntity entity)
		{
            var results = getResultsForEntityTrack(entity);
            if (results == null) return null;
			return results.LabelTallies;
		}
    }
}

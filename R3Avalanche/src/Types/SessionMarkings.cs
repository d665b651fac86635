using System;
using System.Collections.Generic;
using System.Linq;

using R3.Avalanche.SimTypes;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This singleton timeline holds markings (comments and scores) for the
    /// overall session, as determined by the Instructor. Normally these can
    /// be marked only after the conclusion of the exercise, and will not be
    /// available to the student in-session.
    /// </summary>
    [Serializable()]
    public class SessionMarkings : TimelineRegionBase, ISessionMarkings, ISerializable
    {
        /// <summary>
        /// For creating a new timeline. Will not fire off change events.
        /// </summary>
        public SessionMarkings()
        {
        }

        /// <summary>
        /// For cloning--in normal event, this should not fire off change
        /// events since it is not registered in any parent-child relationships
        /// and should not notify anyone of its content changes until it is
        /// copied/replaced into a parent that would then fire off the appropriate
        /// change events.
        /// </summary>
        /// <param name="reference">a SessionMarkings timeline to base this
        /// one on</param>
        public SessionMarkings(SessionMarkings reference)
        {
            // Copy all the items
            CopySafelyAcrossAppDomains(reference, this);
        }

        /// <summary>
        /// Method for copying all details from another session markings timeline
        /// to this one. With this version, events are marked as changed,
        /// triggering cascading playback update events, etc.
        /// </summary>
        /// <param name="executorId">the current user name</param>
        /// <param name="reference">reference timeline from which to copy details</param>
        public void CopyDetailsFrom(string executorId, SessionMarkings reference)
        {
            // Copying from itself returns early, so no AllItemsReplaced event fires.
            if (this == reference)
            {
                return;
            }
            base.CopyDetailsFrom(executorId, reference);
            // The event fires after the base copy so listeners see the new contents.
            fireChangeEvent(executorId, TimelineChangeType.AllItemsReplaced, null);
        }

        #region Serialization
        /// <summary>
        /// Constructor for serialization
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        protected SessionMarkings(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context) :
            base(original_info, context)
        {
        }

        #endregion Serialization tracking and compatibility operations 

        /// <summary>
        /// Session markings timeline adds additional constraints about being
        /// able to coexist while at the same time as other markings. For
        /// example, two comments can't coexist even if there are not item
        /// collisions, etc., though a score and comment can.
        /// </summary>
        /// <param name="item">the item to consider placing at the
        /// specified location</param>
        /// <param name="track">the proposed track to place it on</param>
        /// <param name="existingItemsAtTime">any items that may exist
        /// at the requested time</param>
        /// <param name="collisionImmuneItems">items that are to be
        /// considered non-colliding because they're either already
        /// at this time or exist at a prior time and have a duration
        /// that would cause them to still be present at the requested time</param>
        protected override bool willCauseNoCollisions(ITimelineItem item,
            TrackReference track,
            List<ITimelineItem> existingItemsAtTime,
            List<ITimelineItem> collisionImmuneItems,
            out string reasonForCollision)
        {
            // Check that the track is valid for this type
            if (track.ZoneType != ScenarioEventZone.CriterionResponsesPrompting &&
                track.ZoneType != ScenarioEventZone.Global)
            {
                // Only the CriterionResponsesPrompting and Global zones take markings.
                // IsItemMoveLegal and IsItemCombineAllowedAt repeat this test and must stay in
                // step with it.
                reasonForCollision = SimTypesResources.MSG_ASSESSMENT_ITEMS_NOT_ALLOWED;
                return false;
            }

            // Check that only one of what is intended is present
            if (existingItemsAtTime != null)
            {
                // Remove collision-immune items from existingItemsAtTime
                if (collisionImmuneItems != null && collisionImmuneItems.Count > 0)
                {
                    foreach (ITimelineItem immuneItem in collisionImmuneItems)
                    {
                        if (existingItemsAtTime.Contains(immuneItem))
                        {
                            // This edits the caller's list in place.
                            existingItemsAtTime.Remove(immuneItem);
                        }
                    }
                }

                // Iterate over all items in the proposed move zone
                foreach (SessionMarkingItem otherItem in existingItemsAtTime)
                {
                    // Check whether markings conflict
                    if(otherItem.Track == track)
                    {
                        // On one track a slot may hold one comment and one score, but never two
                        // comments or two scores, whatever their types. Different-type comments
                        // are merged through CombineItem instead.
                        if ((otherItem is SessionMarkingComment) && (item is SessionMarkingComment))
                        {
                            reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
                            return false;
                        }
                        if ((otherItem is SessionMarkingScore) && (item is SessionMarkingScore))
                        {
                            reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
                            return false;
                        }
                    }
                }
            }
            // reasonForCollision is null whenever the placement is allowed.
            reasonForCollision = null;
            return true;
        }

        /// <summary>
        /// This implementation performs some cleverness when combining the
        /// new item with an older one: a comment of a different type updates the
        /// existing comment's type and appends its text, and a label-only or
        /// points-only score completes an existing score of the other kind.
        /// </summary>
        /// <param name="executorId">the current user name</param>
        /// <param name="item_to_combine">the new item that is to be added to the
        /// timeline, combined with the items already at its time and track</param>
        public override void CombineItem(string executorId, ITimelineItem item_to_combine)
        {
            // Retrieve the item that exists at the same location as is specified, proceed to combine
            // logic as necessary
            ITimelineItem[] itemsAt = GetItems(item_to_combine.TimeInSeconds, item_to_combine.Track);
            if (itemsAt == null || itemsAt.Length == 0)
            {
                // Precondition: at least one item already exists at the new item's time and track.
                throw new Exception("CombineItem called when no items exist to combine it with");
            }

            // True if the new item is a comment
            bool newItemIsComment = (item_to_combine as SessionMarkingComment) != null;
            // True if the new item is points only (score style)
            bool newItemIsPoints =
                (item_to_combine as SessionMarkingScore) != null &&
                ((item_to_combine as SessionMarkingScore) as SessionMarkingScore).ScoreStyle == ScoreStyle.Points;
            // True if the new item is label only (score style)
            bool newItemIsLabel =
                (item_to_combine as SessionMarkingScore) != null &&
                ((item_to_combine as SessionMarkingScore) as SessionMarkingScore).ScoreStyle == ScoreStyle.Label;

            bool hasPoints = false;
            bool hasLabel = false;
            bool hasComment = false;
            // If the slot held more than one comment or score, the last one enumerated is the one
            // combined with.
            SessionMarkingComment existingComment = null;
            SessionMarkingScore existingScore = null;
            foreach (SessionMarkingItem item in itemsAt)
            {
                if (item as SessionMarkingComment != null)
                {
                    hasComment = true;
                    existingComment = item as SessionMarkingComment;
                }
                if (item as SessionMarkingScore != null)
                {
                    switch ((item as SessionMarkingScore).ScoreStyle)
                    {
                        case ScoreStyle.Label:
                            hasLabel = true;
                            existingScore = item as SessionMarkingScore;
                            break;
                        case ScoreStyle.Points:
                            hasPoints = true;
                            existingScore = item as SessionMarkingScore;
                            break;
                        case ScoreStyle.LabelAndPoints:
                            hasPoints = true;
                            hasLabel = true;
                            existingScore = item as SessionMarkingScore;
                            break;
                    }
                }
            }
            bool hasScore = hasPoints || hasLabel;
            // A comment going into a slot that holds only a score, or a score going into a slot
            // that holds only a comment, is added as a separate item.
            if (!hasComment && newItemIsComment)
            {
                // Nothing to combine with, so the new comment is simply added
                base.AddItem(executorId, item_to_combine, false);
                return;
            }
            if (!hasScore && (newItemIsPoints || newItemIsLabel))
            {
                // Nothing to combine with, so the new score is simply added
                base.AddItem(executorId, item_to_combine, false);
                return;
            }
            
            // Case 1. Comment auto replace
            if (isAcceptableCommentChange(existingComment, item_to_combine))
            {
                SessionMarkingComment updatedComment = item_to_combine as SessionMarkingComment;

                // The edits are bracketed by BeginUpdate/EndUpdate, and the change event is raised
                // only after EndUpdate and only if something changed.
                existingComment.BeginUpdate();
                bool changeMade = false;
                if (existingComment.CommentType != updatedComment.CommentType)
                {
                    existingComment.CommentType = updatedComment.CommentType;
                    changeMade = true;
                }
                // Empty or null text changes only the type. Otherwise the text is appended on a
                // new line, for example "Late" plus "Recovered" gives "Late\nRecovered".
                if (updatedComment.Comment != null && updatedComment.Comment.Length > 0)
                {
                    // A null existing comment is treated as empty by string concatenation, which
                    // gives a leading newline.
                    existingComment.Comment = existingComment.Comment + "\n" + updatedComment.Comment;
                    changeMade = true;
                }
                existingComment.EndUpdate();
                if (changeMade)
                {
                    fireChangeEvent(executorId, TimelineChangeType.ItemContentsModified, existingComment);
                }
            }

            // Case 2. Score upgrade
            if (isAcceptableScoringUpgrade(existingScore, item_to_combine))
            {
                SessionMarkingScore updatedScore = item_to_combine as SessionMarkingScore;

                // Check which sides are the same, and whether we can still combine
                existingScore.BeginUpdate();
                // After this branch sets LabelAndPoints, the next condition is false, so at most
                // one of the two branches runs.
                if (existingScore.ScoreStyle == ScoreStyle.Label &&
                    updatedScore.ScoreStyle == ScoreStyle.Points)
                {
                    existingScore.Points = updatedScore.Points;
                    existingScore.ScoreStyle = ScoreStyle.LabelAndPoints;
                }
                if (existingScore.ScoreStyle == ScoreStyle.Points &&
                    updatedScore.ScoreStyle == ScoreStyle.Label)
                {
                    existingScore.Label = updatedScore.Label;
                    existingScore.ScoreStyle = ScoreStyle.LabelAndPoints;
                }
                existingScore.EndUpdate();
                // This fires unconditionally because an accepted upgrade always changes the style
                // to LabelAndPoints.
                fireChangeEvent(executorId, TimelineChangeType.ItemContentsModified, existingScore);
            }
        }

        /// <summary>
        /// Checks whether the item may be moved to the proposed track and time
        /// without colliding with the markings already there.
        /// </summary>
        /// <param name="item">the item to move</param>
        /// <param name="proposedTrack">the proposed track to place it on</param>
        /// <param name="proposedTime">the proposed time to place it at</param>
        /// <param name="reasonNotAllowed">the reason, if the move is not allowed</param>
        public override bool IsItemMoveLegal(ITimelineItem item, TrackReference proposedTrack, double proposedTime, out string reasonNotAllowed)
        {
            if (proposedTrack.ZoneType != ScenarioEventZone.CriterionResponsesPrompting &&
                proposedTrack.ZoneType != ScenarioEventZone.Global)
            {
                reasonNotAllowed = SimTypesResources.MSG_ASSESSMENT_ITEMS_NOT_ALLOWED;
                return false;
            }

            // Do a "collisionless move test", trying out the base class on the proposed track and location
            List<ITimelineItem> existingItems = this.getItemsListForTime(proposedTime,false);
            // This works on a copy, because willCauseNoCollisions removes items from the list it
            // is given.
            List<ITimelineItem> remainingItems = new List<ITimelineItem>();
            if (existingItems != null)
            {
                remainingItems.AddRange(existingItems);
            }
            // The moved item is taken out so it does not collide with itself when it moves within
            // its own slot.
            remainingItems.Remove(item);
            // No items are collision-immune during a move test.
            if (willCauseNoCollisions(item, proposedTrack, remainingItems, null, out reasonNotAllowed))
            {
                return true;
            }
            return false;
        }

        public override bool IsItemCombineAllowedAt(ITimelineItem item, TrackReference proposedTrack, double proposedTime)
        {
            // Check that the track is valid for this type
            if (proposedTrack.ZoneType != ScenarioEventZone.CriterionResponsesPrompting &&
                proposedTrack.ZoneType != ScenarioEventZone.Global)
            {
                return false;
            }

            // Retrieve the item that exists at the same location as is specified, proceed to combine
            // logic as necessary
            ITimelineItem[] itemsAt = GetItems(proposedTime, proposedTrack);
            if (itemsAt == null || itemsAt.Length == 0)
            {
                // An empty slot is refused here, because CombineItem throws when there is nothing
                // to combine with.
                return false;
            }

            // True if the new item is a comment
            bool newItemIsComment = (item as SessionMarkingComment) != null;
            // True if the new item is a score with all points, no label
            bool newItemIsPoints =
                (item as SessionMarkingScore) != null &&
                ((item as SessionMarkingScore) as SessionMarkingScore).ScoreStyle == ScoreStyle.Points;
            // True if the new item is a score with all label, no points
            bool newItemIsLabel =
                (item as SessionMarkingScore) != null &&
                ((item as SessionMarkingScore) as SessionMarkingScore).ScoreStyle == ScoreStyle.Label;

            bool hasPoints = false;
            bool hasLabel = false;
            SessionMarkingComment comment = null;
            SessionMarkingScore score = null;
            foreach (SessionMarkingItem anItem in itemsAt)
            {
                if (anItem as SessionMarkingComment != null)
                {
                    comment = anItem as SessionMarkingComment;
                }
                if (anItem as SessionMarkingScore != null)
                {
                    switch ((anItem as SessionMarkingScore).ScoreStyle)
                    {
                        case ScoreStyle.Label:
                            hasLabel = true;
                            score = anItem as SessionMarkingScore;
                            break;
                        case ScoreStyle.Points:
                            hasPoints = true;
                            score = anItem as SessionMarkingScore;
                            break;
                        case ScoreStyle.LabelAndPoints:
                            hasPoints = true;
                            hasLabel = true;
                            score = anItem as SessionMarkingScore;
                            break;
                    }
                }
            }

            if (newItemIsComment)
            {
                return comment == null || (!comment.AutoGenerated && isAcceptableCommentChange(comment, item));
            }
            if (newItemIsLabel && !hasLabel)
            {
                return score == null || !score.AutoGenerated;
            }
            if (newItemIsPoints && !hasPoints)
            {
                return score == null || !score.AutoGenerated;
            }

            // Case 1. Comment auto replace
            if (isAcceptableCommentChange(comment, item))
            {
                return true;
            }

            // Case 2. Score upgrade
            if (isAcceptableScoringUpgrade(score, item))
            {
                return true;
            }

            // Couldn't be combined with existing item (out of the available cases)
            return false;
        }

        /// <summary>
        /// An upgrade only completes a half score: Label plus Points, or Points plus Label. Full
        /// scores, repeats of the same style and a null existing item give false.
        /// </summary>
        private bool isAcceptableScoringUpgrade(SessionMarkingItem existing, ITimelineItem item)
        {
            // A score can be upgraded by the receipt of another score as long as the existing one is incomplete
            if (existing is SessionMarkingScore && item is SessionMarkingScore)
            {
                SessionMarkingScore existingScore = existing as SessionMarkingScore;
                SessionMarkingScore updatedScore = item as SessionMarkingScore;
                if (existingScore.ScoreStyle == ScoreStyle.LabelAndPoints)
                {
                    return false;
                }
                if (existingScore.ScoreStyle == ScoreStyle.Label)
                {
                    return updatedScore.ScoreStyle == ScoreStyle.Points;
                }
                if (existingScore.ScoreStyle == ScoreStyle.Points)
                {
                    return updatedScore.ScoreStyle == ScoreStyle.Label;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a comment of a different CommentType counts. The same type or a null existing item
        /// gives false.
        /// </summary>
        private bool isAcceptableCommentChange(SessionMarkingItem existing, ITimelineItem item)
        {
            // A comment can be changed to any other comment as long as the CommentType is different
            if (existing is SessionMarkingComment && item is SessionMarkingComment)
            {
                SessionMarkingComment existingComment = existing as SessionMarkingComment;
                SessionMarkingComment updatedComment = item as SessionMarkingComment;
                return existingComment.CommentType != updatedComment.CommentType;
            }
            return false;
        }
    }
}

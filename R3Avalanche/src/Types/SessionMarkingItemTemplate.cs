/*
 * Describes and creates session-marking timeline items of one SessionMarkingItemType. The
 * isForWholeGroup flag controls zone placement: a whole-group template is accepted only on the
 * Global zone and recommends it, while any other template is accepted on every zone and recommends
 * None. Every template targets the timeline named "SessionMarkings". IconNickname and
 * CreateTimelineItemFromTemplate each map the item type through their own switch, and both throw
 * NotImplementedException for a type they do not list.
 */
using System;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    [Serializable()]
    public class SessionMarkingItemTemplate : ITimelineItemTemplate
    {
        /// <summary>
        /// Builds a template that is not for the whole group, so AllowAddToZone accepts any zone.
        /// </summary>
        public SessionMarkingItemTemplate(SessionMarkingItemType itemType)
        {
            this.itemType = itemType;
            this.isForWholeGroup = false;
        }

        public SessionMarkingItemTemplate(SessionMarkingItemType itemType, bool isForWholeGroup)
        {
            this.itemType = itemType;
            this.isForWholeGroup = isForWholeGroup;
        }

        #region ITimelineItemTemplate Members

        /// <summary>
        /// For a whole-group template only Global passes. For example, a Comment template built
        /// with isForWholeGroup true is refused on any other zone with the resource message. Other
        /// templates accept every zone and leave the reason null.
        /// </summary>
        public bool AllowAddToZone(ScenarioEventZone zone, out string reasonNotAllowed)
        {
            if (isForWholeGroup)
            {
                if (zone == ScenarioEventZone.Global)
                {
                    reasonNotAllowed = null;
                    return true;
                }
                else
                {
                    reasonNotAllowed = SimTypesResources.MSG_ITEM_TYPE_NOT_ALLOWED_ON_TRACK;
                    return false;
                }
            }
            reasonNotAllowed = null;
            return true;
        }

        /// <summary>
        /// Agrees with AllowAddToZone: a whole-group template recommends Global, the only zone it
        /// accepts.
        /// </summary>
        public ScenarioEventZone RecommendedZone
        {
            get
            {
                if (isForWholeGroup)
                {
                    return ScenarioEventZone.Global;
                }
                else
                {
                    return ScenarioEventZone.None;
                }
            }
        }

        /// <summary>
        /// Each item type has a fixed icon key. An enum value that has no case here makes this
        /// getter throw.
        /// </summary>
        public string IconNickname
        {
            get
            {
                switch (itemType)
                {
                    case SessionMarkingItemType.Label:
                        return "MarkingLabel";
                    case SessionMarkingItemType.Comment:
                        return "MarkingComment";
                    case SessionMarkingItemType.Points:
                        return "MarkingPoints";
                    case SessionMarkingItemType.Correct:
                        return "MarkingCorrect";
                    case SessionMarkingItemType.Incorrect:
                        return "MarkingIncorrect";
                    case SessionMarkingItemType.Ideas:
                        return "MarkingIdeas";
                    case SessionMarkingItemType.Observation:
                        return "MarkingObservation";
                    default:
                        throw new NotImplementedException("Unknown marking type: " + itemType);
                }
            }
        }

        public string TargetTimelineName
        {
            get
            {
                return "SessionMarkings";
            }
        }

        /// <summary>
        /// Label and Points give SessionMarkingScore items, holding the placeholder label "NO
        /// LABEL" or zero points. The other types give SessionMarkingComment items: Comment starts
        /// with empty text, and the rest use the matching CommentType. This switch covers the same
        /// types as IconNickname.
        /// </summary>
        public ITimelineItem CreateTimelineItemFromTemplate()
        {
            switch (itemType)
            {
                case SessionMarkingItemType.Label:
                    return new SessionMarkingScore("NO LABEL");
                case SessionMarkingItemType.Points:
                    return new SessionMarkingScore(0);
                case SessionMarkingItemType.Comment:
                    return new SessionMarkingComment("");
                case SessionMarkingItemType.Correct:
                    return new SessionMarkingComment(CommentType.Correct);
                case SessionMarkingItemType.Incorrect:
                    return new SessionMarkingComment(CommentType.Incorrect);
                case SessionMarkingItemType.Ideas:
                    return new SessionMarkingComment(CommentType.Ideas);
                case SessionMarkingItemType.Observation:
                    return new SessionMarkingComment(CommentType.Observation);
                default:
                    throw new NotImplementedException("Unknown marking type: " + itemType);
            }
        }
        #endregion

        #region private

        protected SessionMarkingItemType itemType;

        #endregion private

        #region protected

        /// <summary>
        /// Selects between Global-only placement and unrestricted placement in AllowAddToZone and
        /// RecommendedZone.
        /// </summary>
        protected bool isForWholeGroup;

        #endregion protected
    }
}

/*
 * Serializable timeline marking that scores a moment with a label, points or both. A ScoreStyle
 * field says which of these is shown and drives the icon, caption text, caption colour and
 * ToString. Changing label, points or max points recomputes the style from the label and points,
 * while assigning ScoreStyle directly sets it without recomputing. Every change made through a
 * setter raises the inherited change notification, and custom serialization writes the base data
 * first and then the label, points and style under type-prefixed keys.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class SessionMarkingScore : SessionMarkingItem, ISerializable
    {
        private string label;
        /// <summary>
        /// -1 marks no points; recalculateStyle treats any negative value as absent when a label is
        /// present.
        /// </summary>
        private int points = -1;
        private int maxPoints = -1;
        private ScoreStyle scoreStyle;

        /// <summary>
        /// Starts with ScoreStyle.None, for which IconNickname, LongCaption, LongCaptionColor and
        /// ToString all throw until a style is set.
        /// </summary>
        public SessionMarkingScore() : this(ScoreStyle.None, null, -1, -1)
        {}

        public SessionMarkingScore(string label) : this(ScoreStyle.Label, label, -1, -1)
        {}

        /// <summary>
        /// A single value is used as both the points and the maximum, so 5 gives 5 out of 5.
        /// </summary>
        public SessionMarkingScore(int points) : this(ScoreStyle.Points, null, points, points)
        {}

        public SessionMarkingScore(int points, int maxPoints) : this(ScoreStyle.Points, null, points, maxPoints)
        {}

        public SessionMarkingScore(string label, int points, int maxPoints) : this(ScoreStyle.LabelAndPoints, label, points, maxPoints)
        {}

        public SessionMarkingScore(ScoreStyle style, string label, int points, int maxPoints)
        {
            scoreStyle = style;
            this.label = label;
            this.points = points;
            this.maxPoints = maxPoints;
        }

        /// <summary>
        /// Reads label, points and style; maxPoints is not among the keys read, so it keeps its
        /// initializer value of -1 after loading.
        /// </summary>
        protected SessionMarkingScore(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SessionMarkingScore));
            label = info.GetString("SessionMarkingScore_label");
            points = info.GetInt32("SessionMarkingScore_points");
            scoreStyle = (ScoreStyle)info.GetValue("SessionMarkingScore_scoreStyle", typeof(ScoreStyle));
        }

        /// <summary>
        /// Base data goes first so the deserializing constructor, which also starts with the base,
        /// finds it; the keys must match those read above.
        /// </summary>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SessionMarkingScore));
            info.AddValue("SessionMarkingScore_label", label);
            info.AddValue("SessionMarkingScore_points", points);
            info.AddValue("SessionMarkingScore_scoreStyle", scoreStyle);
        }

        /// <summary>
        /// A null label always gives Points, whatever the points value; a label with points 0 or
        /// more gives LabelAndPoints; a label with negative points gives Label. Example: label "ok"
        /// and points -1 give Label, then setting points to 3 gives LabelAndPoints.
        /// </summary>
        private void recalculateStyle()
        {
            if (label == null)
                scoreStyle = ScoreStyle.Points;
            else if (points >= 0)
                scoreStyle = ScoreStyle.LabelAndPoints;
            else
                scoreStyle = ScoreStyle.Label;
        }

        public string Label
        {
            get { return label; }
            // Only a real change recomputes the style and notifies; setting the same label again
            // does nothing.
            set
            {
                if (label != value)
                {
                    label = value;
                    recalculateStyle();
                    handleItemChanged();
                }
            }
        }

        public int Points
        {
            get { return points; }
            set
            {
                if (points != value)
                {
                    points = value;
                    recalculateStyle();
                    handleItemChanged();
                }
            }
        }

        public int MaxPoints
        {
            get { return maxPoints; }
            set
            {
                if (maxPoints != value)
                {
                    // MaxPoints plays no part in recalculateStyle, but the style is still
                    // recomputed here, which can overwrite a style set directly through
                    // ScoreStyle.
                    maxPoints = value;
                    recalculateStyle();
                    handleItemChanged();
                }
            }
        }

        public ScoreStyle ScoreStyle
        {
            get { return scoreStyle; }
            // Sets the style as given and notifies even when unchanged; it is not checked against
            // the label and points, and a later change to label or points replaces it.
            set
            {
                scoreStyle = value;
                handleItemChanged();
            }
        }

        public bool DoesScoreStyleIncludeLabel
        {
            get { return scoreStyle == ScoreStyle.Label || scoreStyle == ScoreStyle.LabelAndPoints; }
        }

        public bool DoesScoreStyleIncludePoints
        {
            get { return scoreStyle == ScoreStyle.Points || scoreStyle == ScoreStyle.LabelAndPoints; }
        }

        public override string IconNickname
        {
            get
            {
                switch (scoreStyle)
                {
                    case ScoreStyle.Label:
                        return TimelineIconIds.MarkingLabel;
                    case ScoreStyle.Points:
                        return TimelineIconIds.MarkingPoints;
                    case ScoreStyle.LabelAndPoints:
                        return TimelineIconIds.MarkingLabelPoints;
                    default:
                        throw new NotImplementedException("Unknown scoreStyle - can't get IconID");
                }
            }
        }

        public override TrackRowId RowPlacement
        {
            get { return TrackRowId.ScoresRow; }
        }

        public override TimelineIconTreatment[] IconTreatments
        {
            get
            {
                return debriefVisibility == DebriefVisibility.Never ? new []{ TimelineIconTreatment.CrossedOut} : null;
            }
        }

        public override TimelineCaptionTreatment CaptionTreatment
        {
            get
            {
                return debriefVisibility == DebriefVisibility.Never ? TimelineCaptionTreatment.CrossedOut : TimelineCaptionTreatment.Plain;
            }
        }

        public override string TinyCaption
        {
            get { return null; }
        }

        /// <summary>
        /// Example: points 1 and label "good" give "1 point, good"; points 3 give "3 points, good";
        /// an empty label drops the comma part, leaving "3 points". Style Points ignores the label,
        /// and style Label returns it as is, possibly null.
        /// </summary>
        public override string LongCaption
        {
            get
            {
                ScoreStyle style = scoreStyle;
                switch (style)
                {
                    case ScoreStyle.Label:
                        return label;
                    case ScoreStyle.Points:
                        return points == 1 ? "1 point" : string.Format("{0} points", points);
                    case ScoreStyle.LabelAndPoints:
                        string labelStringBit = label != "" ? string.Format(", {0}", label) : "";
                        return points == 1 ? "1 point" + labelStringBit : string.Format("{0} points", points) + labelStringBit;
                    default:
                        throw new NotImplementedException("Unknown scoreStyle - can't get LongCaption");
                }
            }
        }

        /// <summary>
        /// Label and LabelAndPoints share one colour, so only a points-only score looks different
        /// in the caption.
        /// </summary>
        public override Color LongCaptionColor
        {
            get
            {
                switch (scoreStyle)
                {
                    case ScoreStyle.Label:
                        return Color.MediumOrchid;
                    case ScoreStyle.Points:
                        return Color.DeepPink;
                    case ScoreStyle.LabelAndPoints:
                        return Color.MediumOrchid;
                    default:
                        throw new NotImplementedException("Unknown scoreStyle - can't get LongCaptionColor");
                }
            }
        }

        /// <summary>
        /// Shallow copy; the fields of this type are strings, ints and an enum, so edits to the
        /// copy's own fields do not reach the original.
        /// </summary>
        public override ITimelineItem Clone()
        {
            return MemberwiseClone() as ITimelineItem;
        }

        public SessionMarkingScore CloneSpecific()
        {
            return (SessionMarkingScore) MemberwiseClone();
        }

        /// <summary>
        /// Puts points before the label, the reverse of LongCaption's order; None and any other
        /// style throw.
        /// </summary>
        public override string ToString()
        {
            switch (scoreStyle)
            {
                case ScoreStyle.Label:
                    return label;
                case ScoreStyle.Points:
                    return points.ToString();
                case ScoreStyle.LabelAndPoints:
                    return string.Format("{0}: {1}", points, label);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Compares the base part first, then label, points, maximum and style, so two scores with
        /// the same caption can still differ on maxPoints.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            var other = obj as SessionMarkingScore;
            if (other == null)
                return false;

            if (!base.Equals(obj))
                return false;

            if (!Equals(label, other.label)) return false;
            if (points != other.points) return false;
            if (maxPoints != other.maxPoints) return false;
            if (!Equals(scoreStyle, other.scoreStyle)) return false;

            return true;
        }

        /// <summary>
        /// Folds the base hash with every field Equals compares, using multiplier 29; a null label
        /// adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = (29*hash) + (label != null ? label.GetHashCode() : 0);
            hash = (29 * hash) + points;
            hash = (29 * hash) + maxPoints;
            hash = (29 * hash) + scoreStyle.GetHashCode();
            return hash;
        }
    }
}

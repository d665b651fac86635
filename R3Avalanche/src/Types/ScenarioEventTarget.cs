/*
 * Names who a scenario event is aimed at: a track reference (zone plus title) and a quantity rule.
 * It is a value type with member-wise equality, so two targets are equal when both the track
 * reference and the quantity match, and the hash sums the hashes of the two parts. Serialization
 * writes the track reference as one entry. On reading, if the reference comes back as
 * UNKNOWN_TRACK, it is rebuilt from separate zone and title entries.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public struct ScenarioEventTarget : ISerializable
    {
        /// <summary>
        /// Both presets use an empty title and AllInZone; they differ only in zone, None versus
        /// Global.
        /// </summary>
        public static ScenarioEventTarget UNKNOWN = new ScenarioEventTarget(ScenarioEventZone.None, "", ScenarioTargetQuantity.AllInZone);
        public static ScenarioEventTarget GLOBAL = new ScenarioEventTarget(ScenarioEventZone.Global, "", ScenarioTargetQuantity.AllInZone);

        private TrackReference trackReference;
        private ScenarioTargetQuantity targetQuantity;

        public ScenarioEventTarget(ScenarioEventZone targetZone, String targetTitle, ScenarioTargetQuantity targetQuantity)
            : this(new TrackReference(targetZone, targetTitle), targetQuantity)
        {
        }

        public ScenarioEventTarget(TrackReference trackReference, ScenarioTargetQuantity targetQuantity)
        {
            this.trackReference = trackReference;
            this.targetQuantity = targetQuantity;
        }


        public ScenarioEventTarget(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = original_info.GetDeserializer(context, typeof(ScenarioEventTarget));
            targetQuantity = (ScenarioTargetQuantity)info.GetValue("targetQuantity", typeof(ScenarioTargetQuantity));
            // UNKNOWN_TRACK is given as the fallback value for this read, and it is also the value
            // that triggers rebuilding from targetZone and targetTitle below.
            trackReference = (TrackReference)info.GetValue("trackReference", typeof(TrackReference), TrackReference.UNKNOWN_TRACK);
            if (trackReference == TrackReference.UNKNOWN_TRACK)
            {
                ScenarioEventZone zone = (ScenarioEventZone)info.GetValue("targetZone", typeof(ScenarioEventZone));
                String title = info.GetString("targetTitle");
                trackReference = new TrackReference(zone, title);
            }
        }

        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Only targetQuantity and trackReference are written; targetZone and targetTitle are
            // read solely by the fallback path of the constructor.
            ISerializationInfo info = original_info.GetSerializer(context, typeof(ScenarioEventTarget));
            info.AddValue("targetQuantity", targetQuantity);
            info.AddValue("trackReference", trackReference);
        }

        #region equality
        public static bool operator ==(ScenarioEventTarget a, ScenarioEventTarget b)
        {
            return a.trackReference == b.trackReference && a.targetQuantity == b.targetQuantity;
        }
        public static bool operator !=(ScenarioEventTarget a, ScenarioEventTarget b)
        {
            return !(a == b);
        }
        public override bool Equals(object obj)
        {
            return obj is ScenarioEventTarget && this == (ScenarioEventTarget)obj;
        }

        public override int GetHashCode()
        {
            return trackReference.GetHashCode() + targetQuantity.GetHashCode();
        }
        #endregion

        public TrackReference TrackReference
        {
            get { return trackReference; }
            set { trackReference = value; }
        }
        public ScenarioTargetQuantity TargetQuantity
        {
            get { return targetQuantity; }
            set { targetQuantity = value; }
        }


        /// <summary>
        /// Returns "Everyone" for the Global zone whatever the title, otherwise the zone title as
        /// stored, which for UNKNOWN is empty.
        /// </summary>
        public string Humanize()
        {
            if (trackReference.ZoneType == ScenarioEventZone.Global)
				return "Everyone";

            return trackReference.ZoneTitle;
        }




    }
}

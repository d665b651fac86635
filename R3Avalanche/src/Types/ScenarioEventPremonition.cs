/*
 * Extends ScenarioEvent with a likelihood, so an event can be shown as certain, conditional,
 * already happened, skipped or being skipped. Serialization writes each member under a
 * one-character key through Versioning, and reading supplies defaults for keys missing from older
 * data. For synchronization, a move in time alone is sent as a flag byte plus the new time; any
 * other change sends the whole serialized object. The likelihood also drives the caption prefix,
 * the icon treatment, IsFutureEvent and equality.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using ObjectSynchronization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable()]
    public class ScenarioEventPremonition : ScenarioEvent, ISerializable, IDiffValueType
	{
	    /// <summary>
		/// Likelihood part of this premonition
		/// </summary>
		private PremonitionLikelihood likelihood = PremonitionLikelihood.FullyGonnaHappen;
		
		/// <summary>
		/// Copy constructor
		/// </summary>
		public ScenarioEventPremonition( ScenarioEventPremonition reference )
        {
			// Copies members one by one instead of chaining to the base copy constructor;
			// eventContents is a reference, so the copy shares the same contents object.
			uniqueId = reference.uniqueId;
            eventType = reference.eventType;
			secondsIntoRegion = reference.secondsIntoRegion;
			durationInSeconds = reference.durationInSeconds;
			target = reference.target;

			synopsis = reference.synopsis;
			details = reference.details;

			likelihood = reference.likelihood;

            isEnabled = reference.isEnabled;
            eventContents = reference.eventContents;
            facilitatorNotes = reference.facilitatorNotes;
        }
        #region serialization

	    /// <summary>
	    /// Constructor
	    /// </summary> 
        protected ScenarioEventPremonition(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Keys "1" to "B" must match those written in GetObjectData; the Guid is read back
            // from its string form and the enums from single bytes.
            ISerializationInfo info= Versioning.GetDeserializer(original_info, context, typeof(ScenarioEventPremonition));

            uniqueId = new Guid(info.GetString("1"));
	        eventType = (ScenarioEventType) info.GetByte("2");
	        secondsIntoRegion = info.GetDouble("3");
            durationInSeconds = info.GetDouble("4");
            // Data without a target falls back to GLOBAL.
            target = (ScenarioEventTarget)info.GetValue("5", typeof(ScenarioEventTarget), ScenarioEventTarget.GLOBAL);
            //will fill in with a default value of global if missing.

            synopsis = info.GetString("6");
            details = info.GetString("7");

            //sometimes we've seen the duration be missing, depending on when the event was saved (probably making a new excercise)
            //NaN is the default value of this.
            if (double.IsNaN(durationInSeconds))
                durationInSeconds = 0;
			// Likelihood is read from a byte with no default, so it must be present in the data.
			likelihood = (PremonitionLikelihood)info.GetByte("8");
			
	        eventContents = (IScenarioEventContents) info.GetValue("9", typeof (IScenarioEventContents), null);

	        facilitatorNotes = info.GetString("A");

		    // This used to not exist in the serialized data (which was just ignored when getting the value)
		    // Putting in a default value (true) in case it's not there when deserializing.
		    isEnabled = info.GetBoolean("B", true);
        }
        
        /// <summary>
        /// Implements the ISerializable interface
        /// </summary> 
        override public void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
         
            // Changing a key, its order of meaning or a stored type such as the byte casts would
            // stop earlier files from loading.
            ISerializationInfo info= Versioning.GetSerializer(original_info, context, typeof(ScenarioEventPremonition));

            // save out each member, with a key defined for each version
			info.AddValue("1", uniqueId.ToString());
            info.AddValue("2", (byte) eventType);
            info.AddValue("3", secondsIntoRegion);
            info.AddValue("4", durationInSeconds);
            info.AddValue("5", target);

            info.AddValue("6", synopsis);
            info.AddValue("7", details);

            info.AddValue("8", (byte) likelihood);

            info.AddValue("9", eventContents);
            
            info.AddValue("A", facilitatorNotes);
            
            info.AddValue("B", isEnabled);
        }
        #endregion serialization
        
        #region constructors

	    public ScenarioEventPremonition(ScenarioEvent actualEvent, PremonitionLikelihood eventLikelihood)
            : base(actualEvent)
        {
            likelihood = eventLikelihood;
        }
        #endregion constructors
        
        #region diff impl

        /// <summary>
        /// These are the first byte of every non-null diff and tell ApplyDiff how to read the rest.
        /// </summary>
        private const byte TIME_CHANGE_FLAG_BYTE = 2;
        private const byte FULL_OBJECT_FLAG_BYTE = 0;

        /// <summary>
        /// Null result with true means the two are equal. If only secondsIntoRegion differs, for
        /// example 10 to 25, the result is byte 2 followed by the bytes of 25. Any other change
        /// gives byte 0 followed by the full serialized target. The return is false only when
        /// toValue is not a premonition.
        /// </summary>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            var toRef = toValue as ScenarioEventPremonition;
            if (toRef == null)
            {
                result = null;
                return false;
            }

            var hasTimeChanged = secondsIntoRegion != toRef.secondsIntoRegion;
            var hasOtherStateChanged =
                uniqueId != toRef.uniqueId ||
                eventType != toRef.eventType ||
                durationInSeconds != toRef.durationInSeconds ||
                target != toRef.target ||

                synopsis != toRef.synopsis ||
                details != toRef.details ||

                likelihood != toRef.likelihood ||
                isEnabled != toRef.isEnabled ||
                !Equals(eventContents, toRef.eventContents) ||
                facilitatorNotes != toRef.facilitatorNotes;

            if (!hasTimeChanged && !hasOtherStateChanged)
            {
                result = null;
                return true;
            }
            
            if ( hasTimeChanged && !hasOtherStateChanged )
            {
                var list = new List<byte>();
                list.Add(TIME_CHANGE_FLAG_BYTE);
                list.AddRange(toRef.secondsIntoRegion.ConvertDoubleToByteArray());
                result = list.ToArray();
                return true;
            }


            var rewriteList = new List<byte>();
            rewriteList.Add(FULL_OBJECT_FLAG_BYTE);
            rewriteList.AddRange(customSerializerGroup.ToByteArray(toRef));
            result = rewriteList.ToArray();
            return true;
        }

        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            if (diff == null)
                return this;

            // An empty array throws IndexOutOfRangeException here; the time path expects exactly 8
            // bytes after the flag.
            if (diff[0] == TIME_CHANGE_FLAG_BYTE)
            {
                // time only has changed
                var time = new byte[8];
                Array.Copy(diff, 1, time, 0, 8);

                var newTime = time.ConvertByteArrayToDouble();
                
                // Copies this event and swaps only the time, so the receiver is left unchanged.
                return new ScenarioEventPremonition(this) { secondsIntoRegion = newTime };
            }
            
            // full object serialization
            if (diff[0] == FULL_OBJECT_FLAG_BYTE)
            {
                // Drops the flag byte so the rest is exactly what customSerializerGroup wrote.
                var adjustedDiff = new List<byte>(diff);
                adjustedDiff.RemoveAt(0);

                var obj = customSerializerGroup.FromByteArray( adjustedDiff.ToArray() ) as ScenarioEventPremonition;
                if (obj != null)
                    return obj;
            }

            // Reached for an unknown flag, or when the payload does not deserialize into a
            // premonition.
            throw new ArgumentException("The diff received is not valid");
        }


        #endregion
        
        #region properties

        public PremonitionLikelihood Likelihood
		{
			get { return likelihood; }
		}

        /// <summary>
        /// Returns the base nickname unchanged.
        /// </summary>
        public override string IconNickname
        {
	        get
	        {
		        var nickname = base.IconNickname;
                //for future types of premonitions, put limiters here (i.e., append something to the end)

                return nickname;
	        }
        }

	    /// <summary>
	    /// A partial likelihood replaces the base treatments with the ConditionsFlag alone, in a
	    /// new array on each read.
	    /// </summary>
	    public override TimelineIconTreatment[] IconTreatments
	    {
	        get
	        {
	            if (likelihood == PremonitionLikelihood.PartiallyGonnaHappen)
	                return new TimelineIconTreatment[]{TimelineIconTreatment.ConditionsFlag};

	            return base.IconTreatments;
	        }
	    }
	    #endregion properties
        
        #region public interface

        public override string LongCaption
        {
	        get
	        {
                var baseCaption = base.LongCaption;
                // DidntHappen gets "Skipped: " and CanceledManually gets "Skipping: "; every other
                // likelihood shows the base caption.
                if (likelihood == PremonitionLikelihood.DidntHappen) // Only did NOT happen
                {
                    return "Skipped: " + baseCaption;
                }
                else if (likelihood == PremonitionLikelihood.CanceledManually)
                {
                    return "Skipping: " + baseCaption;                    
                }
                else
                {
                    return baseCaption;
                }
			}
        }

		/// <summary>
		/// CanceledManually still counts as future; only AlreadyHappened and DidntHappen do not.
		/// </summary>
		public bool IsFutureEvent
		{
			get { return likelihood != PremonitionLikelihood.AlreadyHappened && likelihood != PremonitionLikelihood.DidntHappen; }
		}

	    protected bool Equals(ScenarioEventPremonition other)
	    {
	        return base.Equals(other) && likelihood.Equals(other.likelihood);
	    }

        /// <summary>
        /// Requires the exact same runtime type, so a premonition never equals a plain
        /// ScenarioEvent with the same data.
        /// </summary>
        public override bool Equals(object obj)
	    {
	        if (ReferenceEquals(null, obj)) return false;
	        if (ReferenceEquals(this, obj)) return true;
	        if (obj.GetType() != GetType()) return false;
	        return Equals((ScenarioEventPremonition) obj);
	    }

	    public override int GetHashCode()
	    {
	        unchecked
	        {
	            // Mixes the likelihood into the base hash with the same factor 397, matching the
	            // fields Equals compares.
	            return (base.GetHashCode()*397) ^ likelihood.GetHashCode();
	        }
	    }

	    #endregion public interface
    }
}

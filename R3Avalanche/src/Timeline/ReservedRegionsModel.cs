/*
 * Keeps one reserved span at the start of the timeline, measured from time zero, together with a
 * text reason. Each setter raises OnChanged with null args. IsRegionReserved answers whether a
 * proposed time falls inside that span.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Timeline
{
	public class ReservedRegionsModel
	{
		private double reservedDuration;
		private string reservedReason;


		public event EventHandler OnChanged;


		public ReservedRegionsModel()
		{
		}


        public ReservedRegionsModel(double reservedDuration, string reservedReason)
        {
            this.reservedDuration = reservedDuration;
            this.reservedReason = reservedReason;
        }


		public double ReservedDuration
		{
			get { return reservedDuration; }
			set {
				reservedDuration = value;
				fireChanged();
			}
		}


		public string ReservedReason
		{
			get { return reservedReason; }
			set {
				reservedReason = value;
				fireChanged();
			}
		}
		
		
		private void fireChanged()
		{
			if (OnChanged != null) {
				OnChanged(this, null);
			}
		}
		
			
		/// <summary>
		/// The span is reserved only when the duration is positive and the time is at or before it.
		/// With a duration of 10, a time of 10 is reserved and 10.5 is not. A duration of 0
		/// reserves nothing, not even time 0. When nothing is reserved, the reason comes back null.
		/// </summary>
		public bool IsRegionReserved(TrackReference proposedTrack, double proposedTime, out string reasonForBeingReserved)
		{
            if (reservedDuration > 0 && proposedTime <= reservedDuration)
            {
                reasonForBeingReserved = reservedReason;
                return true;
            }
            else
            {
                reasonForBeingReserved = null;
                return false;
            }
		}
	}
}

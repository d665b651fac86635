/*
 * Exception that signals server maintenance, with an optional expected UTC end time that decides
 * which user-facing message it gives.
 */
using System;
using System.Runtime.Serialization;


namespace R3.Avalanche.Cloud
{
	[Serializable]
    public class CloudMaintenanceException : Exception
    {
		public DateTime? ExpectedMaintenanceEndTimeUtc { get; private set; }

        public CloudMaintenanceException(DateTime? expectedMaintenanceEndTimeUtc)
        {
            ExpectedMaintenanceEndTimeUtc = expectedMaintenanceEndTimeUtc;
        }

        protected CloudMaintenanceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override string Message
        {
            get
            {
                // The specific time is used only while it is still in the future. With an end of
                // 14:00 UTC and the clock at 13:00 UTC, the message shows 14:00 converted to local
                // time; at 15:00 UTC, or with no end time, it falls back to the one-hour wording.
                if (ExpectedMaintenanceEndTimeUtc != null && DateTime.UtcNow < ExpectedMaintenanceEndTimeUtc.Value)
                {
                    var localEstimateTime = ExpectedMaintenanceEndTimeUtc.Value.ToLocalTime();
                    return string.Format("The Obnotix servers are undergoing routine maintenance and should be back online by {0}. If you are still unable to connect at that time, please contact Obnotix support.", localEstimateTime);
                }

                return string.Format("The Obnotix servers are undergoing routine maintenance and should be back online in one hour. If you are still unable to connect at that time, please contact Obnotix support.");
            }
        }
    }
}

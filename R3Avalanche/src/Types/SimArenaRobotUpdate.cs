/*
 * Describes one robot change together with its summary and the logins that can see it. It is
 * delivered by delayed notification with other updates and marked as required for reassembly on
 * rejoin.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class SimArenaRobotUpdate : ISimArenaUpdate
	{
	    // The list of all users currently in the session that can see this robot.
	    public readonly string[] WhoCanSeeIt;
        public readonly ModificationType Type;
		public readonly string RobotId;
		public readonly RobotSummary RobotSummary;

		public SimArenaRobotUpdate(ModificationType type, string robotId, string[] whoCanSeeIt, RobotSummary robotSummary)
		{
			Type = type;
			RobotId = robotId;
		    WhoCanSeeIt = whoCanSeeIt;
		    this.RobotSummary = robotSummary;
		}

		#region ISimArenaUpdate Members

		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.DelayedNotifyAllUpdates; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return true; }
		}

		#endregion
	}
}

/*
 * Holds a modification type and the names of the changed variables. SimArenaStateLog counts these
 * names for its synopsis, and the update uses delayed notification.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class SimArenaVariablesUpdate : ISimArenaUpdate
	{
		public readonly ModificationType Type;
		public readonly string[] VariableNames;

		public SimArenaVariablesUpdate(ModificationType type, string[] variableNames)
		{
			Type = type;
			VariableNames = variableNames;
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

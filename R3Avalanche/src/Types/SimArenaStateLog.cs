/*
 * Records one timeline entry: the arena's state taken at construction, plus a private copy of the
 * updates behind it. Both are serialized through Versioning under two keys. UpdatesSynopsis
 * summarizes the updates on first read and caches the text. The cache is not written out, so a
 * deserialized log builds the text again when first read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Stores a change to the Sim Arena
	/// </summary>
	[Serializable]
	public class SimArenaStateLog : ISimArenaStateLog
	{
		private readonly SimArenaState simArenaState;
		private readonly IList<ISimArenaUpdate> latestStateUpdates;
		
		// Updates synopsis is cached because the object is expected to be effectively immutable.
		private string cachedSynopsis;

		public SimArenaStateLog(ISimArena simArenaState, IList<ISimArenaUpdate> latestStateUpdates)
		{
			// The snapshot is taken here, so later changes to the arena do not alter this log.
			this.simArenaState = simArenaState.GetCurrentState();
			this.latestStateUpdates = new List<ISimArenaUpdate>(latestStateUpdates);	// save a copy so caller doesn't accidentally change it.
		}

		protected SimArenaStateLog(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimArenaStateLog));
			simArenaState = (SimArenaState)	info.GetValue("simArenaState", typeof(SimArenaState));
			// The cast to List holds for data this class wrote, because the constructor always
			// stores a List copy.
			latestStateUpdates = (List<ISimArenaUpdate>) info.GetValue("latestStateUpdates", typeof(List<ISimArenaUpdate>));
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimArenaStateLog));
			info.AddValue("simArenaState", simArenaState);
			info.AddValue("latestStateUpdates", latestStateUpdates);
		}

		public void OnDeserialization(object sender)
		{
		}

		public SimArenaState SimArenaState
		{
			get { return simArenaState; }
		}

		public IList<ISimArenaUpdate> LatestStateUpdates
		{
			get { return latestStateUpdates; }
		}

		public string IconNickname
		{
			get { return TimelineIconIds.ArenaStateUpdate; }
		}

		

		public string UpdatesSynopsis
		{
			get
			{
				// Built on the first read and reused after that.
				if (cachedSynopsis == null)
				{
					var movedPerson = new List<string>();
					var changeVariables = new List<string>();
					var changedRobots = new List<string>();
					if (latestStateUpdates != null)
					{
						foreach (ISimArenaUpdate update in latestStateUpdates)
						{
							var movedPersonUpdate = update as SimArenaParticipantLocationUpdate;
							var changeVariableUpdate = update as SimArenaVariablesUpdate;
							var changedRobotsUpdate = update as SimArenaRobotUpdate;

							if (movedPersonUpdate != null && movedPersonUpdate.MoverLogins != null)
								movedPerson.AddRange(movedPersonUpdate.MoverLogins);
							if (changeVariableUpdate != null && changeVariableUpdate.VariableNames != null)
								changeVariables.AddRange(changeVariableUpdate.VariableNames);
							// Robots are counted per update, not per distinct id, so two updates
							// for the same robot give "2 robots updated.".
							if (changedRobotsUpdate != null)
								changedRobots.Add(changedRobotsUpdate.RobotId);
						}

						// Example: two movers and one changed variable "alarm" give the fragments
						// "2 people moved location" and "Variable 'alarm' changed", which are then
						// joined into one string.
						var fragments = new List<string>();
						if (movedPerson.Count > 1)
							fragments.Add(string.Format("{0} people moved location", movedPerson.Count));
						else if (movedPerson.Count == 1)
							fragments.Add(string.Format("{0} moved location", movedPerson[0]));

						if (changeVariables.Count > 1)
							fragments.Add(string.Format("{0} variables changed.", changeVariables.Count));
						else if (changeVariables.Count == 1)
							fragments.Add(string.Format("Variable '{0}' changed", changeVariables[0]));

						if (changedRobots.Count > 1)
							fragments.Add(string.Format("{0} robots updated.", changedRobots.Count));
						else if (changedRobots.Count == 1)
							fragments.Add(string.Format("Robot '{0}' updated.", changedRobots[0]));

						cachedSynopsis = R3.Avalanche.Utils.Utilities.StringArrayToCommaSeparatedString(fragments.ToArray());
					} else
					{
						// Only a null update list gets this generic text; an empty list still goes
						// through the join, with no fragments.
						cachedSynopsis = "Simulation State Updated";
					}
				}
				return cachedSynopsis;
			}
		}
	}
}

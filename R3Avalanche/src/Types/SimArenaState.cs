/*
 * A snapshot of a sim arena: variable states, a string-to-string map of people locations and a
 * whiteboard pool. All three go through Versioning's serializer wrappers. Deserialization reads
 * the same three keys that GetObjectData writes, so a key renamed on only one side breaks stored
 * snapshots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Stores the state of a Sim Arena at a point in time.
	/// </summary>
	[Serializable]
	public class SimArenaState : ISerializable
	{
		private IDictionary simVarStates;
		private Dictionary<string, string> peopleLocations;
		private WhiteboardPool whiteboards;

		/// <summary>
		/// Keeps the three references as given, without copying them, so later changes to those
		/// objects show up in this snapshot.
		/// </summary>
		public SimArenaState(IDictionary simVarStates, Dictionary<string, string> peopleLocations, WhiteboardPool whiteboards)
		{
			this.simVarStates = simVarStates;
			this.peopleLocations = peopleLocations;
			this.whiteboards = whiteboards;
		}

		/// <summary>
		/// Called by the formatter through ISerializable; the keys must match those written in
		/// GetObjectData.
		/// </summary>
		protected SimArenaState(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimArenaState));
			simVarStates = (IDictionary)info.GetValue("simVarStates", typeof(IDictionary));
			peopleLocations = (Dictionary<string,string>)info.GetValue("peopleLocations", typeof(Dictionary<string, string>));
			whiteboards = (WhiteboardPool)info.GetValue("whiteboards", typeof(WhiteboardPool));
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimArenaState));

			info.AddValue("simVarStates", simVarStates);
			info.AddValue("peopleLocations", peopleLocations);
			info.AddValue("whiteboards", whiteboards);
		}

		public void OnDeserialization(object sender)
		{
		}

		/// <summary>
		/// Returns the stored dictionary itself, so changes made through it alter this snapshot.
		/// </summary>
		public IDictionary SimVarStates
		{
			get { return simVarStates; }
		}

		public Dictionary<string, string> PeopleLocations
		{
			get { return peopleLocations; }
		}

		public WhiteboardPool Whiteboards
		{
			get { return whiteboards; }
		}
	}
}

using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Welcome task is inserted by the wizard at the top of the task list, and provides a welcome message to get the user going.
	/// There should only ever be one Welcome task in a task tree. It is always considered 'completed' and its completion status cannot be changed.
	/// </summary>
	[Serializable]
	public class WelcomeTask : AssessmentTaskBase, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Backing field - the heading to show on the first task in the task tree UI
		/// </summary>
		private string heading=null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="heading">The heading to show on the first task in the task tree UI</param>
		public WelcomeTask(string heading)
		{
			// The heading may be null. GetHeading returns it unchanged.
			this.heading=heading;
		}

		/// <summary>
		/// Deserializer for a welcome task object
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		protected WelcomeTask(SerializationInfo original_info,StreamingContext context) : base(original_info,context)
		{
			ISerializationInfo info=Versioning.GetDeserializer(original_info,context,typeof(CriterionEvaluationTask));
			// This key name is part of saved archives.
			heading=info.GetString("WelcomeTask_heading");
		}

		/// <summary>
		/// Serializer for a welcome task object
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info,context);
			ISerializationInfo info=Versioning.GetSerializer(original_info,context,typeof(CriterionEvaluationTask));
			info.AddValue("WelcomeTask_heading",heading);
		}

		/// <summary>
		/// Retrieves the heading/title of this task. May change depending on position and role of the person who is asking.
		/// </summary>
		/// <param name="userDetailsLookup">Source of user details for named person being reviewed (used only if task is a container of other tasks and might return
		/// a header like 'Alpha 6's performance as Bradley Driver' which requires their name and entity. Can be null for other tasks that return static headings.</param>
		/// <returns>The title or heading to use for the task</returns>
		public override string GetHeading(IUserDetailsSource userDetailsLookup)
		{
			// The lookup is ignored, so null is accepted.
			return heading;
		}

		/// <summary>
		/// Welcome tasks are always 'completed'. It is essentially an '<INTRO>' task and there is no 'hide welcome message' button
		/// </summary>
		public override bool Completed
		{
			// Always true, so a container holding a welcome task is never kept incomplete by it.
			get{return true;}
		}

		/// <summary>
		/// The completion status of welcome tasks cannot be changed. It is essentially an '<INTRO>' task and there is no 'hide welcome message' button
		/// </summary>
		/// <param name="executorId">The username of the person that instigated this completion change (for audit trail purposes)</param>
		/// <param name="nowCompleted">Whether or not the task should be ticked off as completed/handled/done/dealt-with</param>
		public override void SetCompleted(string executorId, bool nowCompleted)
		{
			// Throws for either value, including true. Code that walks a task tree setting
			// completion must skip welcome tasks.
			throw new NotImplementedException("The welcome task completion status cannot be changed");
		}

		/// <summary>
		/// Welcome tasks are info-only
		/// </summary>
		public override string IconNickname
		{
			// Uses the same icon as GeneralTask, since there is nothing to tick off.
			get { return TaskIconNicknames.InfoOnly; }
		}
	}
}

using System;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This task asks the executor to perform a general task that is not automatically trackable by the system. It is up to the user to decide when they have completed the task,
	/// at which point they are asked to check a 'handled' checkbox and press SAVE.
	/// </summary>
	[Serializable]
	public class GeneralTask : AssessmentTaskBase, ISerializable
	{
		/// <summary>
		/// Backing field - Indicates whether the task has been completed
		/// </summary>
		protected bool completed = false;

		/// <summary>
		/// Backing field - The heading (title) to show in the UI for this task
		/// </summary>
		protected string heading = "General Task";

		/// <summary>
		/// Deserializer
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		protected GeneralTask(SerializationInfo original_info,StreamingContext context)
			: base(original_info,context)
		{
			// Keys carry the class name as a prefix because base and derived classes write into
			// the same SerializationInfo. The key strings are part of saved archives, so renaming
			// one stops older files from loading.
			ISerializationInfo info=Versioning.GetDeserializer(original_info,context,typeof(GeneralTask));
			heading=info.GetString("GeneralTask_heading");
			completed=info.GetBoolean("GeneralTask_completed");
		}

		/// <summary>
		/// Serializer
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			// The base fields must be written as well, or the base deserialization constructor
			// finds no keys to read on load.
			base.GetObjectData(original_info,context);
			ISerializationInfo info=Versioning.GetSerializer(original_info,context,typeof(GeneralTask));
			info.AddValue("GeneralTask_heading",heading);
			info.AddValue("GeneralTask_completed",completed);
		}

		/// <summary>
		/// Constructor takes the title to show in the UI
		/// </summary>
		/// <param name="heading">The title and description of this task</param>
		public GeneralTask(string heading)
		{
			this.heading=heading;
		}

		/// <summary>
		/// Retrieves the heading/title of this task. May change depending on position and role of the person who is asking.
		/// </summary>
		/// <param name="userDetailsLookup">Source of user details for named person being reviewed (used only if task is a container of other tasks and might return
		/// a header like 'Alpha 6's performance as Bradley Driver' which requires their name and entity. Can be null for other tasks that return static headings.</param>
		/// <returns>The title or heading to use for the task</returns>
		public override string GetHeading(IUserDetailsSource userDetailsLookup)
		{
			// The lookup is ignored, so null is accepted here.
			return heading;
		}

		/// <summary>
		/// Indicates whether the task has been completed
		/// </summary>
		public override bool Completed
		{
			get{return completed;}
		}

		/// <summary>
		/// Allows you to change whether the task is completed or not. It is up to the call to make sure the UI gets updated.
		/// </summary>
		/// <param name="executorId">Username of the person completing the task</param>
		/// <param name="nowCompleted">Whether the task is completed or not (does nothing if the value is already appropriate)</param>
		public override void SetCompleted(string executorId, bool nowCompleted)
		{
			// Setting the value it already holds raises no event, so callers may repeat the call
			// without causing duplicate notifications.
			if (completed!=nowCompleted)
			{
				completed=nowCompleted;
				// The event names only this task. Container parents listening to it recompute
				// their own completion from it.
				AssessmentTaskEventArgs tea=new AssessmentTaskEventArgs(AssessmentTaskEventType.CompletionChanged,this);
				fireTaskEvent(executorId,tea);
			}
		}

		/// <summary>
		/// The general task is always info-only and can always be completed straight away. Other tasks such as assesment of session competencies or statements
		/// must include more sophisticated logic and cannot be completed straight away
		/// </summary>
		public override string IconNickname
		{
			// The icon is fixed whatever the completion state. FinaliseAssessmentTask overrides
			// this to show completion.
			get { return TaskIconNicknames.InfoOnly; }
		}
	}
}

using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Event argument class for Task update events
	/// </summary>
	public class AssessmentTaskEventArgs : EventArgs
	{

		private AssessmentTaskCollection tasksAffected;
		private AssessmentTaskEventType type;

		public AssessmentTaskEventArgs(AssessmentTaskEventType type,IAssessmentTask task)
		{
			this.type=type;
			tasksAffected=new AssessmentTaskCollection();
			// Always a new one-element collection holding the given task.
			tasksAffected.Add(task);
		}

		public AssessmentTaskEventArgs(AssessmentTaskEventType type, AssessmentTaskCollection tasks)
		{
			this.type = type;
			// Keeps the caller's collection itself, so later changes to it show through
			// TasksAffected.
			this.tasksAffected = tasks;
		}

		/// <summary>
		///  The type of event being raised
		/// </summary>
		public AssessmentTaskEventType Type
		{
			get{return type;}
		}


		/// <summary>
		/// The collection of tasks involved in this event
		/// </summary>
		public AssessmentTaskCollection TasksAffected
		{
			get{return tasksAffected;}
		}
	}
}

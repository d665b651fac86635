using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Used in the review wizard's task tree to indicate a task you have to complete to say you're finished assessing the exercise
	/// </summary>
	[Serializable]
	public class FinaliseAssessmentTask : GeneralTask, ISerializable
	{
		/// <summary>
		/// No-arg constructor
		/// </summary>
		public FinaliseAssessmentTask() : base("Finalise assessment of this session")
		{
		}

		/// <summary>
		/// Deserializer
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		protected FinaliseAssessmentTask(SerializationInfo original_info,StreamingContext context)
			: base(original_info,context)
		{
		}

		/// <summary>
		/// Serialization/clone method
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			// Adds no fields of its own, so the saved data is exactly GeneralTask's, under
			// GeneralTask keys.
			base.GetObjectData(original_info,context);
		}

		/// <summary>
		/// Allows the task to toggle its state between completed/done and not-yet-complete/not-done.
		/// Only the wizard should call this method.
		/// </summary>
		public bool WizardPermitsCompletion
		{
			// Write-only. It records "Assessment Wizard" as the executor. Assigning the current
			// value raises no event, because GeneralTask.SetCompleted ignores unchanged values.
			set{SetCompleted("Assessment Wizard",value);}
		}

		/// <summary>
		/// Depending on completion state of this task, return relevant icon
		/// </summary>
		public override string IconNickname
		{
			get 
			{
				// Reads the backing field directly, so the icon follows SetCompleted at once.
				if (!completed)
				{
					return TaskIconNicknames.BigQuestionUnanswered;
				}
				else
				{
					return TaskIconNicknames.BigQuestionAnswered;
				}
			}
		}
	}
}

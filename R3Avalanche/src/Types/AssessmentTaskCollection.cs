using System;
using System.Collections;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Container strongly typed for IAssessmentTask objects. Deprecated.
	/// </summary>
	[Serializable]
	public class AssessmentTaskCollection :  System.Collections.CollectionBase
	{
		/// <summary>
		/// Enables indexed access to the collection using array notation
		/// </summary>
		public IAssessmentTask this[int index]
		{
			// Entries are cast on read. Only tasks can be added through this type's Add.
			get{return (IAssessmentTask)List[index];}
			set{List[index]=value;}
		}

		/// <summary>
		/// Copies the collection into the specified array
		/// </summary>
		/// <param name="array">Array to copy into</param>
		/// <param name="index">Index to start copying at</param>
		public void CopyTo(IAssessmentTask[] array,int index)
		{
			// The array must have room for Count items from index, or ArrayList throws.
			// TaskContainerTask sizes it to exactly Count.
			List.CopyTo(array,index);
		}

		/// <summary>
		/// Adds a task to the collection
		/// </summary>
		/// <param name="task">Task to be added</param>
		public void Add(IAssessmentTask task)
		{
			List.Add(task);
		}

		/// <summary>
		/// Removes the task from the collection
		/// </summary>
		/// <param name="task">Task to be removed</param>
		public void Remove(IAssessmentTask task)
		{
			// Removing a task that is absent does nothing.
			List.Remove(task);
		}

		/// <summary>
		/// Indicates whether the collection contains the specified task
		/// </summary>
		/// <param name="task">Task to search for</param>
		/// <returns>Value indicating whether the collection contains the specified task</returns>
		public bool Contains(IAssessmentTask task)
		{
			// Matching uses the tasks' Equals.
			return List.Contains(task);
		}
	}
}

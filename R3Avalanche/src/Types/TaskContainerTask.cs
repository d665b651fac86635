using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Container for a list of tasks.
	///
	/// Non-identifying
	/// </summary>
	[Serializable]
	public class TaskContainerTask : AssessmentTaskBase, IDisposable, ISerializable, IDeserializationCallback
	{
        protected string heading;
        protected List<IAssessmentTask> tasks;
        /// <summary>
        /// Holds tasks read from the older collection format until OnDeserialization converts them
        /// into the list.
        /// </summary>
        private AssessmentTaskCollection backcompatibility_old_tasks;
        /// <summary>
        /// An empty container starts as completed. This matches updateCompletedFlag, which yields
        /// true when there are no children.
        /// </summary>
        public TaskContainerTask()
            : this("", new List<IAssessmentTask>(), true)
        {
        }

        public TaskContainerTask(string heading)
            : this(heading, new List<IAssessmentTask>(), true)
        {
        }

        /// <summary>
        /// Goes through the main constructor, so the new container gets clones of the reference's
        /// children and its own subscriptions. The base guid is copied, so the clone keeps the same
        /// identity.
        /// </summary>
        public TaskContainerTask(TaskContainerTask reference)
            : this(reference.heading, reference.tasks, reference.completed)
        {
            guid = reference.guid;
        }
        /// <summary>
        /// Used to indicate whether the overall task object is 'completed'. This flag gets updated internally, don't change it 
        /// manually.
        /// </summary>
        protected bool completed = true;

        /// <summary>
        /// Constructor takes a title to show the executor in the UI, and an initial set of sub-tasks
        /// </summary>
        /// <param name="heading">Title to show the executor in the UI</param>
        /// <param name="subtasks">Subtasks to initialise with</param>
        public TaskContainerTask(string heading, List<IAssessmentTask> subtasks,bool completed)
		{
			this.heading=heading;
            // Children are the results of Clone, not the given instances. This container
            // subscribes to the clones, never to the caller's tasks.
            tasks = new List<IAssessmentTask>();
            if (subtasks != null)
            {
                foreach (IAssessmentTask subtask in subtasks)
                {
                    IAssessmentTask cloned = subtask.Clone();
                    tasks.Add(cloned);
                }
                subscribesOnTaskEventsForAllTasks();
            }

            // Stored as given rather than derived from the children. The Completed getter
            // recomputes from the children regardless.
            this.completed = completed;
		}

		public void Dispose()
		{
			// Unsubscribes before disposing each child, so events a child raises while being
			// disposed no longer reach this container.
			foreach (IAssessmentTask task in tasks)
			{
				task.OnTaskEvents-=handleTaskEvent;
				if (task is IDisposable)
				{
					((IDisposable)task).Dispose();
				}
			}
		}

	
		/// <summary>
		/// Deserializer
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		protected TaskContainerTask(SerializationInfo original_info,StreamingContext context)
			: base(original_info,context)
		{
			ISerializationInfo info=Versioning.GetDeserializer(original_info,context,typeof(TaskContainerTask));
            heading = info.GetString("TaskContainerTask_heading");
            // A failed read as List leaves tasks null, which selects the old-format fallback
            // below. The exception itself is discarded.
            try
            {
                tasks = (List<IAssessmentTask>)info.GetValue("TaskContainerTask_tasks", typeof(List<IAssessmentTask>));            
            }
            catch (Exception)
            {
                // Silently swallow
            }
            // back-compatibility for old 'tasks' format
			if (tasks == null)
			{
				backcompatibility_old_tasks=(AssessmentTaskCollection)info.GetValue("TaskContainerTask_tasks",typeof(AssessmentTaskCollection),
					new AssessmentTaskCollection());
				// We can't actually copy it over right away, because of the IDeserializationCallback lifecycle. There's no guarantee
				// that *our* objects have been deserialized already when this method is called. Fortunately there's a callback made once
				// every object is deserialized, so we store what we've got and do the update later in OnDeserialization
				// See http://msdn2.microsoft.com/en-us/library/system.runtime.serialization.ideserializationcallback(VS.80).aspx
			}
            // No event subscriptions are made in this constructor. OnDeserialization makes them
            // once the children exist.
            completed = info.GetBoolean("TaskContainerTask_completed");
		}

		/// <summary>
		/// Serializer
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info,context);
			ISerializationInfo info=Versioning.GetSerializer(original_info,context,typeof(TaskContainerTask));
            info.AddValue("TaskContainerTask_heading", heading);
			// Always written in the List format, so a file re-saved after loading an old archive
			// is read by the first branch next time.
			info.AddValue("TaskContainerTask_tasks",tasks);
            info.AddValue("TaskContainerTask_completed", completed);

		}

			/// <summary>
			/// Part of the deserialization lifecycle - attempts to back-fill old .assessment file format archives
			/// </summary>
			/// <param name="sender">Unused</param>
		public void OnDeserialization(object sender)
		{
			// Old-format data takes precedence over tasks. With neither present, the container
			// ends with an empty list, so later loops and AddSubTask never see null.
			if (backcompatibility_old_tasks != null)
			{
				IAssessmentTask[] temp=new IAssessmentTask[backcompatibility_old_tasks.Count];
				backcompatibility_old_tasks.CopyTo(temp,0);
				tasks=new List<IAssessmentTask>(temp);
			}
			else if (tasks==null)
			{
				tasks=new List<IAssessmentTask>();
			}

			// Child events are reconnected here after loading, not in the deserialization
			// constructor.
			subscribesOnTaskEventsForAllTasks();
		}

		/// <summary>
		/// Ensures all child nodes are subscribed to
		/// </summary>
		private void subscribesOnTaskEventsForAllTasks()
		{
			foreach (IAssessmentTask task in tasks)
			{
				task.OnTaskEvents+=handleTaskEvent;
			}
		}

		/// <summary>
		/// A Task Container object has child tasks which might need further processing to determine the appropriate status icon for the UI
		/// </summary>
		public override List<IAssessmentTask> SubTasks
		{
			get{return tasks;}
		}

		/// <summary>
		/// A Task Container object has child tasks which might need further processing to determine the appropriate status icon for the UI
		/// </summary>
		public override string IconNickname
		{
			get { return TaskIconNicknames.Heading; }
		}
		/// <summary>
		/// Adds a sub-task to the list
		/// </summary>
		/// <param name="task">The sub-task to be added</param>
		public void AddSubTask(IAssessmentTask task)
		{
			// Subscribes before adding. The cached flag is recomputed but no event is raised, so
			// listeners are not told if adding an incomplete task flips it.
			task.OnTaskEvents+=handleTaskEvent;
			tasks.Add(task);
			updateCompletedFlag();
		}

		/// <summary>
		/// Scans children and updates flags so that this is correct
		/// </summary>
		private void updateCompletedFlag()
		{
			// An empty list gives true. The loop stops at the first incomplete child.
			completed=true;
			foreach (IAssessmentTask task in tasks)
			{
				if (!task.Completed)
				{
					completed=false;
					break;
				}
			}
		}

		/// <summary>
		/// Event subscription method
		/// </summary>
		/// <param name="executorId">Username of the person that caused the event</param>
		/// <param name="e">Event metadata</param>
		private void handleTaskEvent(string executorId,AssessmentTaskEventArgs e)
		{			
			// Scan for whether our completion flag has changed
            bool fireParentEvent = false;
			// StateChanged is forwarded unchanged below.
			if (e.Type==AssessmentTaskEventType.StateChanged)
			{
				fireParentEvent=false; // Change of state does not necessitate a parent event, as the parent doesn't need to respond
			}
			else if (e.Type==AssessmentTaskEventType.CompletionChanged)
			{
				bool wasCompleted=completed;
				// The cached field still holds the value from before this event, which is what
				// lets a flip be detected. The Completed getter cannot serve here because it
				// always recomputes.
				updateCompletedFlag();
				if (completed!=wasCompleted)
				{
					fireParentEvent=true;
				}
			}

			// Fire off the event for our subscribers, to let our own parents know we've been updated
            if (fireParentEvent)
            {
                // We need to wrap the tasksAffected array in a new one that contains us as well as the children that were affected
                AssessmentTaskCollection tasksAffected = new AssessmentTaskCollection();
                foreach (IAssessmentTask aTask in e.TasksAffected)
                {
                    tasksAffected.Add(aTask);
                }
                // For example, the last incomplete child completes and this container flips to
                // completed. Its parent then receives [child, this container]. If the parent flips
                // too, its own parent receives [child, container, parent].
                tasksAffected.Add(this);
                AssessmentTaskEventArgs teanew = new AssessmentTaskEventArgs(e.Type, tasksAffected);
                fireTaskEvent(executorId, teanew);
            }
            else
            {
                // With no flip, the child's event is passed up unchanged. Parents still see the
                // change, but this container is not in the affected list.
                fireTaskEvent(executorId, e);
            }
		}


		/// <summary>
		/// Retrieves the title/heading to show to the user in the UI
		/// </summary>
		/// <param name="userDetailsLookup">Source of user details for named person being reviewed (used only if task is a container of other tasks and might return
		/// a header like 'Alpha 6's performance as Bradley Driver' which requires their name and entity. </param>
		/// <returns>The title/heading to show to the user in the UI</returns>
		public override string GetHeading(IUserDetailsSource userDetailsLookup)
		{
			return heading;
		}

		/// <summary>
		/// Indicates whether this task has been checked off as complete or not
		/// </summary>
		public override bool Completed
		{
			get
			{
				// Computed from the children on every read, not from the cached field. With no
				// children it returns true.
				foreach (IAssessmentTask task in tasks)
				{
					if (!task.Completed)
					{
						return false; // Found one incomplete, so we're done
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Method not supported - we calculate completedness automatically
		/// </summary>
		/// <param name="executorId">Username of the person making the change</param>
		/// <param name="nowCompleted">Whether the task is completed or not</param>
		public override void SetCompleted(string executorId, bool nowCompleted)
		{
			// Completion is only derived from the children, so any call throws.
			throw new NotImplementedException("Do not call this method. Task Containers' completion gets updated automatically.");
		}

        public override void RefreshCompetencies(SessionCompetencies competencies)
        {
            // Forwards to every child. Nested containers forward further down.
            for (int i = 0; i < tasks.Count; i++)
            {
                tasks[i].RefreshCompetencies(competencies);
            }
        }

        public override IAssessmentTask Clone()
        {
            // The copy constructor clones the children and keeps the guid.
            return new TaskContainerTask(this);
        }
	}
}

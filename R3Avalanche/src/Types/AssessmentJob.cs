using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A complete assessment task, consisting of all the subtasks it contains
    /// </summary>
    [Serializable]
    public class AssessmentJob : IDisposable, ITimelineItemAutoGeneratorLookup, ISerializable, IDeserializationCallback
    {
        // data
        private TaskContainerTask topLevelTask;
        
        /// <summary>
        /// An event to report when tasks are changed
        /// </summary>
        public event AssessmentTaskEventHandler OnTasksChanged;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public AssessmentJob()
        {
            // create the container
            topLevelTask = new TaskContainerTask("Session Assessment");

            // listen for changes to any of the child tasks; these will propogate up to the containers, eventually to us.
            topLevelTask.OnTaskEvents += handleTopLevelTaskChanges;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="reference"></param>
        public AssessmentJob(AssessmentJob reference)
            : this()
        {
            // copy the content of our reference
            CopyDetailsFrom(reference);
        }

        /// <summary>
        /// Replace the details of this job with the details of our reference
        /// </summary>
        /// <param name="reference"></param>
        public void CopyDetailsFrom(AssessmentJob reference)
        {
            // forget our old container
            if (topLevelTask != null)
            {
                // Unhook before disposing, so that events from the discarded container no longer
                // reach this job's subscribers once it is replaced.
                topLevelTask.OnTaskEvents -= handleTopLevelTaskChanges;
                topLevelTask.Dispose();
            }

            // take up a clone of the new container
            topLevelTask = (TaskContainerTask)reference.topLevelTask.Clone();

            // listen for changes
            topLevelTask.OnTaskEvents += handleTopLevelTaskChanges;
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AssessmentJob(SerializationInfo original_info, StreamingContext context)
        {
            // The versioning wrapper reads the fields that GetObjectData wrote. The key below must
            // match the one used there.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AssessmentJob));

            // The change handler is not attached here; OnDeserialization attaches it once the
            // object graph is complete. The "as" cast gives null rather than throwing if the
            // stored value is not a TaskContainerTask.
            topLevelTask = info.GetValue("AssessmentJob_topLevelTask", typeof(TaskContainerTask)) as TaskContainerTask;
        }

        /// <summary>
        /// Serialization support
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AssessmentJob));

            // Must use the same key the deserialization constructor reads.
            info.AddValue("AssessmentJob_topLevelTask", topLevelTask);
        }

        /// <summary>
        /// Support for deserialization, allowing us to hook up lost interconnections etc.
        /// </summary>
        /// <param name="sender"></param>
        public void OnDeserialization(object sender)
        {
            // The deserialization constructor leaves the container without this job's handler.
            // This restores the link that the normal constructors set up. Without it,
            // OnTasksChanged would stay silent after loading.
            topLevelTask.OnTaskEvents += handleTopLevelTaskChanges;
        }

        // Pass on changes of the top level task
        private void handleTopLevelTaskChanges(string executorId, AssessmentTaskEventArgs args)
        {
            // Forwarded unchanged, so executorId still names whoever made the change deep in the
            // tree.
            fireOnTaskChanged(executorId, args);
        }

        // Tell the standard way
        private void fireOnTaskChanged(string executorId, AssessmentTaskEventArgs args)
        {
            // Null while no one has subscribed.
            if (OnTasksChanged != null)
            {
                OnTasksChanged(executorId, args);
            }
        }

        // find the generator with the given id
        public ITimelineItemAutoGenerator GetGeneratorById(Guid generatorId)
        {
            // A task's generator id is its guid, as AssessmentTaskBase returns the same value for
            // both. So the guid lookup also serves as the generator lookup, returning null when
            // nothing matches.
            return GetAssessmentTaskFromId(generatorId);
        }

        /// <summary>
        /// All the assessment tasks here
        /// </summary>
        public List<IAssessmentTask> Tasks
        {
            // Only the top-level tasks. Nested tasks are reached through each task's own SubTasks.
            get { return topLevelTask.SubTasks; }
        }

        /// <summary>
        /// Has the assessment been completed, or are there unfinished items left?
        /// </summary>
        public bool Completed
        {
            get { return topLevelTask.Completed; }
        }

        /// <summary>
        /// Add a new task to the job
        /// </summary>
        /// <param name="task"></param>
        public void AddTask(IAssessmentTask task)
        {
            topLevelTask.AddSubTask(task);
        }

        /// <summary>
        /// Find the entity assessment task for a given entity, or null if there is no task
        /// for that entity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public EntityAssessmentTask FindEntityAssessmentTaskFor(AssessableEntity entity)
        {
            // Depth-first search; the first match in list order wins.
            return findEntityAssessmentTaskFor(topLevelTask, entity);
        }

        /// <summary>
        /// Helper, do lookup, return the entity first found
        /// </summary>
        /// <param name="withinTask"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static EntityAssessmentTask findEntityAssessmentTaskFor(IAssessmentTask withinTask, AssessableEntity entity)
        {
            // cycle through children, see if there is a matching entity
            foreach (IAssessmentTask subtask in withinTask.SubTasks)
            {
                // is this task a entity task?
                if (subtask is EntityAssessmentTask)
                {
                    // compare to find
                    var entityTask = subtask as EntityAssessmentTask;
                    if (entityTask.Entity == entity)
                    {
                        // return this one
                        return entityTask;
                    }
                }

                // recurse into containers
                if (subtask is TaskContainerTask)
                {
                    var containerTask = subtask as TaskContainerTask;

                    // The whole subtree is searched before moving to the next sibling. So if two
                    // tasks share an entity, the one met earliest in depth-first order is
                    // returned.
                    var recursivelyFoundEntityTask = findEntityAssessmentTaskFor(containerTask, entity);
                    if (recursivelyFoundEntityTask != null)
                    {
                        //we found it
                        return recursivelyFoundEntityTask;
                    }
                }
            }

            // Also reached for an empty container.
            return null;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Same unhook-then-dispose order as CopyDetailsFrom.
            topLevelTask.OnTaskEvents -= handleTopLevelTaskChanges;
            topLevelTask.Dispose();
        }

        #endregion

        /// <summary>
        /// Refresh our competencies
        /// </summary>
        /// <param name="competencies"></param>
        public void RefreshCompetencies(SessionCompetencies competencies)
        {
            // ask our container to do so
            topLevelTask.RefreshCompetencies(competencies);
        }

        /// <summary>
        /// find any assessment item with the given Guid
        /// </summary>
        /// <param name="guid">search for this Guid</param>
        /// <returns>the task with that id, or null if no such task</returns>
        public IAssessmentTask GetAssessmentTaskFromId(Guid guid)
        {
            // Only the tasks below the container are searched, so the container's own guid never
            // matches.
            return getSubTasksWithGuid(topLevelTask.SubTasks, guid);
        }

        /// <summary>
        /// Scan the given list of subtasks for an item with the given guid
        /// </summary>
        /// <param name="tasks"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        private IAssessmentTask getSubTasksWithGuid(List<IAssessmentTask> tasks, Guid guid)
        {
            // if there are tasks
            if (tasks != null)
            {
                // look for an exact match
                foreach (var task in tasks)
                {
                    //do the guids match?
                    if (task.Guid == guid)
                    {
                        // Each level is scanned completely before descending. A match at a
                        // shallower level therefore wins over one nested deeper inside an earlier
                        // sibling.
                        return task;
                    }
                }

                // failing that, scan recursively just in case
                foreach (var task in tasks)
                {
                    // Leaf tasks return null from SubTasks, which the null check at the top of
                    // this method absorbs.
                    var find = getSubTasksWithGuid(task.SubTasks, guid);
                    if (find != null)
                    {
                        // found it
                        return find;
                    }
                }
            }

            // failing all that, return null
            return null;
        }

        /// <summary>
        /// Find the item with the same identity as the updated task, and replace it with the updated task
        /// </summary>
        /// <param name="updatedTask"></param>
        public void UpdateAssessmentTask(IAssessmentTask updatedTask)
        {
            // Fires only when a task with the same guid was found and replaced. A null or unknown
            // task is ignored silently. The event always carries the scenario assessor executor
            // id, whoever called.
            if (updatedTask != null && updateAssessmentHelper(topLevelTask.SubTasks, updatedTask))
            {
                // something changed
                fireOnTaskChanged(ClientConstants.SCENARIO_ASSESSOR_EXECUTOR_ID, new AssessmentTaskEventArgs(AssessmentTaskEventType.StateChanged, updatedTask));
            }
        }

        /// <summary>
        /// Helper does the update magic, searching the given list recursively for the task item so we can update
        /// </summary>
        /// <param name="subtasks">tasks to search</param>
        /// <param name="updatedTask">the task to update</param>
        /// <returns>true if any change is made</returns>
        private static bool updateAssessmentHelper(List<IAssessmentTask> subtasks, IAssessmentTask updatedTask)
        {
            // if there are tasks
            if (subtasks != null)
            {
                // is there an exact match?
                int exactMatchIndex = getSubTaskIndexWithGuid(subtasks, updatedTask.Guid);
                // Same search order as getSubTasksWithGuid: this level first, then descent. Only
                // the first entry with the guid is replaced; other entries sharing it keep their
                // old objects.
                if (exactMatchIndex != -1)
                {
                    // update this index
                    subtasks[exactMatchIndex] = updatedTask;

                    // something changed
                    return true;
                }

                // check subtask lists
                for (int i = 0; i < subtasks.Count; i++)
                {
                    // check this item's subtasks for section
                    bool madeChange = updateAssessmentHelper(subtasks[i].SubTasks, updatedTask);
                    // Stops after the first replacement anywhere in the tree.
                    if (madeChange)
                    {
                        // something changed
                        return true;
                    }
                }
            }

            // no change made here
            return false;
        }

        /// <summary>
        /// Use this class only internally because we cannot be sure access to Guids is primary key access to an item 
        /// (that is, more than one item in this list can share the same guids).
        /// It doesn't seem sensible to expose internals of list index anywhere else...
        /// </summary>
        /// <param name="subtasks"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        private static int getSubTaskIndexWithGuid(List<IAssessmentTask> subtasks, Guid guid)
        {
            // if there are tasks
            if (subtasks != null)
            {
                // look for an exact match
                for (int i = 0; i < subtasks.Count; i++)
                {
                    //do the guids match?
                    if (subtasks[i].Guid == guid)
                    {
                        // First index only; per the summary, guids may repeat within a list.
                        return i;
                    }
                }
            }

            // no match
            return -1;
        }
    }
}

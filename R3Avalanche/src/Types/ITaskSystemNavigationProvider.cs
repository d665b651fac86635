namespace R3.Avalanche.Types
{
    /// <summary>
    /// A step in the "the current node in the scenario has been switched" type of chain of processing that is available
    /// in that mode of Avalanche.
    /// </summary>
    public interface ITaskSystemNavigationProvider
    {
        /// <summary>
        /// If there are scenario task elements following the current one, switch our component state over to present the
        /// scenario status (previous or next) as is done by a normal user who is sample-executing a task from the 
        /// GUI's task system.
        /// </summary>
        void GotoNextTask();

        /// <summary>
        /// If there are scenario task elements preceding the current one, switch our component state over to present the
        /// scenario status (previous or next) as is done by a normal user who is sample-executing a task from the
        /// GUI's task system.
        /// </summary>
        void GotoPreviousTask();

        /// <summary>
        /// Switch over to the firsst unexecuted scenario task in the TimelineItem list order.
        /// </summary>
        void GotoFirstIncompleteTask();

        /// <summary>
        /// End this exercise early!
        /// </summary>
        void SaveAndFinishAssessment();
    }
}

/*
 * Hands out one SubtaskProgressDisplay per subtask, in order, all sharing one weight list and one
 * wrapped display. Each call to GetNextTaskProgressDisplay moves on to the next subtask. Weights
 * are either given per task or all set to 1.
 */
using System.Collections.Generic;
using System.Linq;


namespace R3.Avalanche.Controls
{ 
    public class SubtaskProgressHelper
    {
        private IProgressActionDisplay actualProgressDisplay;

        private List<float> subtaskWeights;
        private int currentTask;

        private SubtaskProgressHelper(IProgressActionDisplay actualProgressDisplay, IEnumerable<float> subtaskWeights)
        {
            this.actualProgressDisplay = actualProgressDisplay;
            // A null weight list becomes empty, so the first GetNextTaskProgressDisplay call
            // throws, because index 0 is not below a count of 0.
            this.subtaskWeights = subtaskWeights == null ? new List<float>() : subtaskWeights.ToList();
            currentTask = 0;
        }

        public static SubtaskProgressHelper CreateForDifferentSizedTasks(IProgressActionDisplay actualProgressDisplay, params float[] subtaskWeights)
        {
            return new SubtaskProgressHelper(actualProgressDisplay, subtaskWeights);
        }

        public static SubtaskProgressHelper CreateForEqualSizedTasks(IProgressActionDisplay actualProgressDisplay, int numberOfTasks)
        {
            // Equal weights of 1: four tasks get a quarter of the range each.
            var subtaskWeights = Enumerable.Repeat(1f, numberOfTasks);
            return new SubtaskProgressHelper(actualProgressDisplay, subtaskWeights);
        }

        public SubtaskProgressDisplay GetNextTaskProgressDisplay()
        {
            // Post-increment: the first call gets index 0; asking for more displays than there are
            // weights makes the SubtaskProgressDisplay constructor throw.
            return new SubtaskProgressDisplay(actualProgressDisplay, subtaskWeights, currentTask++);
        }
    }
}

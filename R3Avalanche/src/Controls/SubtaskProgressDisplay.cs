/*
 * Shows the progress of one subtask as part of an overall 0-to-1 progress on another display. Each
 * subtask's weight, over the sum of all weights, gives it a contiguous slice of the overall range.
 * SetProgress hands that slice's bounds and the subtask's own progress to an interpolation helper
 * and forwards the result. Cancellation and message text go straight through to the wrapped
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace R3.Avalanche.Controls
{
    public class SubtaskProgressDisplay : IProgressActionDisplay
    {
        private readonly IProgressActionDisplay actualProgressDisplay;
        
        /// <summary>
        /// Contiguous (start, end) slices: weights 1 and 3 give (0, 0.25) and (0.25, 1).
        /// </summary>
        private readonly List<Tuple<float, float>> subtaskRanges;
        
        private readonly int taskIndex;

        public SubtaskProgressDisplay(IProgressActionDisplay actualProgressDisplay, IEnumerable<float> subtaskWeightings, int taskIndex)
        {
            this.actualProgressDisplay = actualProgressDisplay;
            this.subtaskRanges = new List<Tuple<float, float>>();

            int taskCount = subtaskWeightings.Count();
            float sum = subtaskWeightings.Sum();
            List<float> weights = subtaskWeightings.ToList();
            
            float subtaskProgressStart = 0;
            for (int i=0; i<taskCount; i++)
            {
                float subtaskProgressEnd = subtaskProgressStart + weights[i] / sum;
                subtaskRanges.Add(new Tuple<float, float>(subtaskProgressStart, subtaskProgressEnd));
                subtaskProgressStart = subtaskProgressEnd;
            }
                
            // The slices are built before this check; an index at or past the number of weights
            // throws ArgumentException.
            if (taskIndex >= taskCount)
                throw new ArgumentException(string.Format(
                    "You have specified task weightings for {0} subtasks, but requested progress for subtask index {1}. Task index is indexed from 0 so must be less than the number of weightings",
                    taskCount, taskIndex));

            this.taskIndex = taskIndex;
        }

        public bool IsCancelled
        {
            get { return actualProgressDisplay.IsCancelled; }
        }
        
        public void SetProgress(float progress)
        {
            var rangeForTask = subtaskRanges[taskIndex];

            // The task's start and end bounds and its progress go to MathUtils.Interpolate, and
            // the result goes to the wrapped display.
            float actualProgress = Utils.MathUtils.Interpolate(rangeForTask.Item1, rangeForTask.Item2, progress);
            actualProgressDisplay.SetProgress(actualProgress);
        }

        public void SetMessageText(string text)
        {
            actualProgressDisplay.SetMessageText(text);
        }
    }
}

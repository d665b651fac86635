/*
 * Carries an AssessGuideEventType together with the AssessmentCriterion it concerns as event data;
 * both are fixed at construction and can only be read afterwards.
 */
using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// EventArgs that contain a type and a criterion
    /// </summary>
    public class AssessGuideEventArgs : EventArgs
    {
        private AssessGuideEventType type;
        private AssessmentCriterion criterion;

        /// <summary>
        /// Stores both arguments as given, with no checks, so a null criterion reaches handlers
        /// unchanged.
        /// </summary>
        public AssessGuideEventArgs(AssessGuideEventType type, AssessmentCriterion criterion)
        {
            this.type = type;
            this.criterion = criterion;
        }

        public AssessGuideEventType Type
        {
            get
            {
                return type;
            }
        }

        public AssessmentCriterion Criterion
        {
            get
            {
                return criterion;
            }
        }
    }

}

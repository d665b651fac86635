/*
 * A list of AssessmentCriterion with helpers for filtering by scenario event, in-order equality
 * and deep copying. The filter methods return new collections that share the same criterion
 * objects. Clone and the list constructor instead clone every criterion. The Criteria property
 * exposes the contents as an array, and setting it replaces the contents.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represents a collection of assessment criteria
    /// </summary>
    [Serializable()]
    public class CriteriaCollection : List<AssessmentCriterion>
    {
        public CriteriaCollection() : base()
        {
        }

        /// <summary>
        /// Every element is cloned, so the result shares no criterion objects with list; a null
        /// list or a null element throws.
        /// </summary>
        public CriteriaCollection(List<AssessmentCriterion> list) :
            base(list.ConvertAll<AssessmentCriterion>((AssessmentCriterion element) => (AssessmentCriterion)element.Clone()))
        {
        }

        #region methods

        public CriteriaCollection GetCriteriaForScenarioEvent(Guid scenarioEventId)
        {
            CriteriaCollection outCollection = new CriteriaCollection();
            foreach (AssessmentCriterion criterion in this)
            {
                if (criterion.ScenarioEventId == scenarioEventId)
                {
                    outCollection.Add(criterion);
                }
            }

            return outCollection;
        }

        /// <summary>
        /// Gets a collection of criteria not matching the parameter passed in.
        /// </summary>
        /// <param name="scenarioEventIds">The hashset of scenario events to remove form the assessment guides.</param>
        /// <returns>The remaining assessment criteria.</returns>
        public CriteriaCollection GetCriteriaNotMatchingUsedEvents(ICollection<Guid> scenarioEventIds)
        {
            CriteriaCollection outCollection = new CriteriaCollection();

            foreach (AssessmentCriterion criterion in this)
            {
                // Keeps criteria whose event is not in the given ids. For example, ids {E1} over
                // criteria for E1, E2, E2 leaves the two E2 criteria.
                if (scenarioEventIds.Contains(criterion.ScenarioEventId) == false)
                {
                    outCollection.Add(criterion);
                }
            }

            return outCollection;
        }

        /// <summary>
        /// Checks this collection against another one for equality
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            CriteriaCollection other = obj as CriteriaCollection;
            if (other == null)
                return false;

            if (this.Count != other.Count)
                return false;

            // Equality is order-sensitive: the same criteria in a different order compare unequal.
            for (int i = 0; i < this.Count; i++)
            {
                if (!this[i].Equals(other[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a deep copy of this collection
        /// </summary>
        public CriteriaCollection Clone()
        {
            return new CriteriaCollection(this);
        }

        #endregion

        #region properties

        public AssessmentCriterion[] Criteria
        {
            get
            {
                // The getter returns a new array, so changing the array does not change the
                // collection, though the criterion objects are shared.
                return new List<AssessmentCriterion>(this).ToArray();
            }
            set
            {
                this.Clear();
                // Setting null just empties the collection.
                if (value != null)
                {
                    foreach (AssessmentCriterion criterion in value)
                    {
                        this.Add(criterion);
                    }
                }
            }
        }

        #endregion
    }
}

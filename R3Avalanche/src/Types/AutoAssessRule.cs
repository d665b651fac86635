/*
 * Describes one auto-assess rule: a test on an assessment's rating and label tallies, a priority,
 * and the competency string the rule yields when met. IsRuleMet dispatches on the rule type. It
 * checks a minimum rating, minimum counts for every required label, or both together, and any
 * other type is never met. The copy constructor, which Clone uses, gives the copy its own cloned
 * LabelTallies and copies the remaining values across.
 */
#region Using Directives

using System;

#endregion

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represents an auto assess rule.
    /// </summary>
    [Serializable]
    public class AutoAssessRule : ICloneable
    {
        private AutoAssessRuleType ruleType;

        private int priority;

        private int minimumRatingRequired;

        /// <summary>
        /// Maps each required label to its minimum count; it must be non-null for the copy
        /// constructor and for the label-based rule types.
        /// </summary>
        private LabelTallies labelTalliesRequired;

        private string autoCompetency;

        public AutoAssessRule(AutoAssessRule reference) :
            this(reference.ruleType,
                reference.priority,
                reference.minimumRatingRequired,
                (LabelTallies)reference.labelTalliesRequired.Clone(),
                reference.autoCompetency)
        {
        }

        public AutoAssessRule(AutoAssessRuleType ruleType,
                                int rulePriority,
                                int minimumRatingRequired,
                                LabelTallies labelTalliesRequired,
                                string autoCompetency)
        {
            this.ruleType = ruleType;
            this.priority = rulePriority;
            this.minimumRatingRequired = minimumRatingRequired;
            this.labelTalliesRequired = labelTalliesRequired;
            this.autoCompetency = autoCompetency;
        }

        #region properties

        public AutoAssessRuleType RuleType
        {
            get
            {
                return ruleType;
            }
            set
            {
                ruleType = value;
            }
        }

        public int MinimumRatingRequired
        {
            get
            {
                return this.minimumRatingRequired;
            }
            set
            {
                this.minimumRatingRequired = value;
            }
        }

        public LabelTallies LabelTalliesRequired
        {
            get
            {
                return this.labelTalliesRequired;
            }
            set
            {
                this.labelTalliesRequired = value;
            }
        }

        public string AutoCompetency
        {
            get
            {
                return this.autoCompetency;
            }
            set
            {
                this.autoCompetency = value;
            }
        }

        public int Priority
        {
            get
            {
                return this.priority;
            }
            set
            {
                this.priority = value;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// The labels argument is read only for the two label-based types, so a rating-only rule
        /// never touches it.
        /// </summary>
        public bool IsRuleMet(int rating, LabelTallies labels)
        {
            switch (ruleType)
            {
                case AutoAssessRuleType.MinimumRatingReached:
                    return isRatingReached(rating);
                case AutoAssessRuleType.LabelTalliesReached:
                    return isLabelTallyReached(labels);
                case AutoAssessRuleType.RatingAndCategoriesReached:
                    return isRatingReached(rating) && isLabelTallyReached(labels);
                default:
                    return false;
            }
        }

        private bool isRatingReached(int rating)
        {
            // The comparison is inclusive: with a minimum of 3, a rating of 3 meets the rule and 2
            // does not.
            return (rating >= minimumRatingRequired);
        }

        private bool isLabelTallyReached(LabelTallies labels)
        {
            // Only labels in the required set are checked and extra input labels are ignored; an
            // empty required set always passes. Missing labels read as 0 through the indexer. For
            // example, required {A:2} passes for {A:2, B:5} but fails for {B:5}.
            foreach (string key in labelTalliesRequired.LabelNames)
            {
                int numRequired = labelTalliesRequired[key];

                if (labels[key] < numRequired)
                {
                    return false;
                }
            }

            return true;
        }

        #region ICloneable

        public object Clone()
        {
            return new AutoAssessRule(this);
        }

        #endregion

        #endregion
    }
}

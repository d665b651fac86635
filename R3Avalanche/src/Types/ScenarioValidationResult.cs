/*
 * Collects the rule violations found while checking a scenario, as a plain list where each
 * violation is either critical (an error) or not (a warning). The Add methods only append, so
 * insertion order is kept and duplicates stay until RemoveDuplicates drops the later copies. The
 * read-only properties split or test the list by the critical flag.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class ScenarioValidationResult : List<RulesViolation>
    {
        public ScenarioValidationResult()
        {
        }

        public ScenarioValidationResult(List<RulesViolation> violations)
            : base(violations)
        {
        }

        #region Attributes

        // many of these look like duplicates of the parent class methods, however
        // they were done here to provide more contextual names for usage, so key
        // values such as "HasWarnings" are used, vs having to refer to the numbers
        // directly.

        public bool HasWarnings => Exists(v => v.IsCritical == false);

        public List<RulesViolation> Warnings => this.Where(v => v.IsCritical == false).ToList();

        public bool HasErrors => Exists(v => v.IsCritical);

        public List<RulesViolation> Errors => this.Where(v => v.IsCritical).ToList();

        public bool HasViolations => this.Any();

        public List<RulesViolation> Violations => this.ToList();

        /// <summary>
        /// Validity depends on errors only, so a list holding nothing but warnings, or an empty
        /// list, counts as valid.
        /// </summary>
        public bool IsValid => HasErrors == false;

        #endregion


        #region Add Violations

        public void AddWarning(ScenarioElementKey elementKey, string warning, string details)
        {
            addViolation(new RulesViolation(false, elementKey, warning, details));
        }

        public void AddWarning(ScenarioElementKey elementKey, string warning)
        {
            addViolation(new RulesViolation(false, elementKey, warning));
        }

        public void AddWarning(RulesViolation warning)
        {
            addViolation(warning);
        }

        public void AddError(ScenarioElementKey elementKey, string error, string details)
        {
            addViolation(new RulesViolation(true, elementKey, error, details));
        }

        public void AddError(ScenarioElementKey elementKey, string error)
        {
            addViolation(new RulesViolation(true, elementKey, error));
        }

        public void AddError(RulesViolation error)
        {
            addViolation(error);
        }

        #endregion


        private void addViolation(RulesViolation violation)
        {
            Add(violation);
        }

        /// <summary>
        /// Keeps the first occurrence of each equivalent violation and drops the later ones.
        /// Walking i down from the end means RemoveAt(i) never shifts the entries below i that are
        /// still to be checked. Index 0 is never removed, since nothing comes before it. Example:
        /// for [A, B, A2] with A2 matching A, i=2 finds A at j=0 and is removed, then i=1 finds no
        /// match, leaving [A, B].
        /// </summary>
        public void RemoveDuplicates()
        {
            for (int count = Count, i = count - 1; i > 0; i--)
            {
                bool is_duplicate = false;
                for (int j = i-1; j >= 0; j--)
                {
                    if (isViolationEquivalent(this[i], this[j]))
                    {
                        is_duplicate = true;
                        break;
                    }
                }
                if (is_duplicate)
                    RemoveAt(i);
            }
        }

        /// <summary>
        /// The element key is not compared, so the same message on two different scenario elements
        /// still counts as a duplicate.
        /// </summary>
        private bool isViolationEquivalent(RulesViolation v1, RulesViolation v2)
        {
            return ((v1.Synopsis == v2.Synopsis)
                && (v1.Details == v2.Details)
                && (v1.IsCritical == v2.IsCritical));
        }
    }
}

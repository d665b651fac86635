/*
 * Holds an ordered list of AutoAssessRule objects and picks the competency for an assessment by
 * testing every rule. The copy constructor, CopyDetailsFrom and Clone replace the list with clones
 * of the reference's rules, so editing a rule on one side does not change the other. Serialisation
 * stores the list under a single key through the Versioning helpers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using log4net;

using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The collection of auto assess rules in an assessment guide.
    /// </summary>
    [Serializable]
    public class AutoAssessRules : ICloneable, ISerializable
    {
        private List<AutoAssessRule> rules;

        public AutoAssessRules()
        {
            rules = new List<AutoAssessRule>();
        }

        public AutoAssessRules(AutoAssessRules reference)
            : this()
        {
            CopyDetailsFrom(reference);
        }

        public void CopyDetailsFrom(AutoAssessRules reference)
        {
            // The list is replaced rather than refilled, so the previous list object is dropped
            // and the copy holds only clones.
            this.rules = reference.rules.ConvertAll((AutoAssessRule element) => (AutoAssessRule)element.Clone());
        }

        /// <summary>
        /// Gets the auto competency based on the specified rating
        /// and label tallies and the rules defined in this collection.
        /// </summary>
        /// 
        /// <returns>
        /// The auto competency selected from the rules defined in this collection which
        /// are met for the specified rating and label tallies; or null if no auto competency
        /// rule is met.
        /// </returns>
        public string GetAutoCompetencyFor(int rating, LabelTallies labelTallies)
        {
            string autoCompetency = null;
            // Starting at -1 means any met rule with priority -1 or higher can be chosen, while
            // met rules with lower priorities never win.
            int highestMetRulePriority = -1;

            foreach (AutoAssessRule rule in rules)
            {
                if (rule.IsRuleMet(rating, labelTallies))
                {
                    // With >=, ties go to the later rule. For met rules P=2 "A" then P=2 "B", the
                    // result is "B", and a later met P=1 rule would not replace it.
                    if (rule.Priority >= highestMetRulePriority)
                    {
                        autoCompetency = rule.AutoCompetency;
                        highestMetRulePriority = rule.Priority;
                    }
                }
            }

            return autoCompetency;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var entity = obj as AutoAssessRules;
            if (entity == null)
                return false;
            // Comparison is order-sensitive: the same rules in a different order are unequal.
            if (this.rules.Count != entity.rules.Count)
                return false;
            for (int i = 0; i < this.rules.Count; i++)
                if (!this.rules[i].Equals(entity.rules[i]))
                    return false;
            return true;
        }

        #region ISerializable Members

        protected AutoAssessRules(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AutoAssessRule));

            try
            {
                // Any failure reading the stored list leaves the collection empty instead of
                // failing deserialisation of the enclosing object.
                rules = (List<AutoAssessRule>)info.GetValue("rules", typeof(List<AutoAssessRule>), new List<AutoAssessRule>());
            }
            catch (Exception)
            {
				rules = new List<AutoAssessRule>();
            }
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AutoAssessRule));

            info.AddValue("rules", rules);
        }

        #endregion



        #region Methods

        #region ICloneable

        public object Clone()
        {
            return new AutoAssessRules(this);
        }

        public void Clear()
        {
            rules.Clear();
        }

        #endregion

        #endregion
    }
}

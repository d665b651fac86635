using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

using R3.Avalanche.Utils;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// AssessmentGuide is used to evaluate team performance based on a list of assessable criteria.
    /// Its purpose is to reduce ambiguity between assessors when making its determination.
    /// </summary>
    [Serializable]
    public class AssessmentGuide : ISerializable
    {
        private AutoAssessRules autoAssessRules;

        /// <summary>
        /// An entity's entry is dropped when its last criterion is removed through
        /// RemoveAssessCriterionFromEntity.
        /// </summary>
        private Dictionary<AssessableEntity, CriteriaCollection> assessCriteriaPerEntity;

        private ScenarioElementKey key;

        /// <summary>
        /// The event to use for subscribing to assess guide change notifications.
        /// </summary>
        public event AssessGuideEventHandler AssessGuideChanged;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AssessmentGuide()
        {
            autoAssessRules = new AutoAssessRules();
            assessCriteriaPerEntity = new Dictionary<AssessableEntity, CriteriaCollection>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="reference">The original instance to replicate.</param>
        public AssessmentGuide(AssessmentGuide reference) : this()
        {
            CopyDetailsFrom(reference);
        }

        /// <summary>
        /// Copies the assessment guide details from another guide.
        /// </summary>
        /// <param name="reference">The guide to copy details from.</param>
        public void CopyDetailsFrom(AssessmentGuide reference)
        {
            // The guide's own instances are refilled, so subscribers and holders of this guide
            // keep a valid object.
            autoAssessRules.Clear();
            autoAssessRules.CopyDetailsFrom(reference.autoAssessRules);

            assessCriteriaPerEntity.Clear();

            // Memberwise cloning of the collections
            if (reference.assessCriteriaPerEntity != null)
            {
                foreach (var pair in reference.assessCriteriaPerEntity)
                {
                    // Each collection is deep-cloned, so editing the copy's criteria leaves the
                    // reference guide untouched. The entity keys themselves are shared.
                    assessCriteriaPerEntity[pair.Key] = pair.Value.Clone();
                }
            }

        }
        #region ISerializable Members

        protected AssessmentGuide(SerializationInfo original_info, StreamingContext context)
        {
            var info = Versioning.GetDeserializer(original_info, context, typeof(AssessmentGuide));

            // These key strings must match GetObjectData exactly; renaming either one stops
            // previously saved guides from loading.
            autoAssessRules = (AutoAssessRules) info.GetValue("AssessmentGuide_autoAssessRules", typeof(AutoAssessRules));
            assessCriteriaPerEntity = (Dictionary<AssessableEntity, CriteriaCollection>)info.GetValue("AssessmentGuide_assessCriteriaPerEntity", typeof(Dictionary<AssessableEntity, CriteriaCollection>));
        }

        /// <summary>
        /// Requires the serialization formatter permission from callers before exposing private
        /// state.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            var info = Versioning.GetSerializer(original_info, context, typeof(AssessmentGuide));

            info.AddValue("AssessmentGuide_autoAssessRules", autoAssessRules);
            info.AddValue("AssessmentGuide_assessCriteriaPerEntity", assessCriteriaPerEntity);
        }

        #endregion

        /// <summary>
        /// Returns the assessment criteria set for the specified entity
        /// </summary>
        public CriteriaCollection GetAssessCriteriaForEntity(AssessableEntity entity)
        {            
            return getAssessCriteriaForEntity(entity);
        }

        private CriteriaCollection getAssessCriteriaForEntity(AssessableEntity entity)
        {
            // Matches on Role only, not on dictionary key equality, so an entity differing in
            // other fields still finds the criteria. The first match in enumeration order wins.
            foreach (KeyValuePair<AssessableEntity, CriteriaCollection> pair in assessCriteriaPerEntity)
            {
                if (pair.Key.Role == entity.Role)
                {
                    return pair.Value;
                }
            }

            // return an empty list if nothing found
            return new CriteriaCollection();
        }

        public CriteriaCollection GetAssessCriteriaForEntityForInject(AssessableEntity entity, Guid scenarioEventId)
        {
            return filterForScenarioEvent(getAssessCriteriaForEntity(entity), scenarioEventId);
        }

        /// <summary>
        /// Keeps the source order. The result holds the same criterion instances, not clones.
        /// </summary>
        private static CriteriaCollection filterForScenarioEvent(CriteriaCollection criteriaCollection, Guid scenarioEventId)
        {
            CriteriaCollection retCollection = new CriteriaCollection();
            if (criteriaCollection != null)
            {
                foreach (AssessmentCriterion criterion in criteriaCollection)
                {
                    if (criterion.ScenarioEventId == scenarioEventId)
                    {
                        retCollection.Add(criterion);
                    }
                }
            }

            return retCollection;
        }

        /// <summary>
        /// Gets an array representing all the entities within the assessment guide
        /// </summary>
        public AssessableEntity[] GetAssessableEntitiesIncluded()
        {
            AssessableEntity[] entities = new AssessableEntity[assessCriteriaPerEntity.Count];
            assessCriteriaPerEntity.Keys.CopyTo(entities, 0);
            return entities;
        }

        public void AddAssessCriterionToEntity(AssessableEntity entity, AssessmentCriterion criterion)
        {
            // -1 means append at the end.
            AddAssessCriterionToEntity(entity, criterion, -1);
        }

        /// <summary>
        /// Adds the specified assessment criterion to the list of criteria
        /// for the specified entity
        /// </summary>
        public void AddAssessCriterionToEntity(AssessableEntity entity, AssessmentCriterion criterion, int preferredIndex)
        {
            if (criterion != null)
            {
                ensureEntityHasCriteriaCollection(entity);

                CriteriaCollection criteria = assessCriteriaPerEntity[entity];
                int index = criteria.Count;
                // An out-of-range index appends. Example: with 3 criteria, preferredIndex 1
                // inserts at position 1, while 3, 7 or -1 insert at position 3.
                if ((preferredIndex >= 0) && (preferredIndex < criteria.Count))
                {
                    index = preferredIndex;
                }

                criteria.Insert(index, criterion);
                // Raised after insertion, so handlers see the updated list.
                fireGuideChanged(AssessGuideEventType.CriterionAdded, criterion);
            }
        }

        private void ensureEntityHasCriteriaCollection(AssessableEntity entity)
        {
            // add this entity if it isn't there already
            if (!assessCriteriaPerEntity.ContainsKey(entity))
            {
                assessCriteriaPerEntity[entity] = new CriteriaCollection();
            }
        }

        /// <summary>
        /// Removes the assessment criterion with the specified index from the list
        /// of criteria for the specified entity
        /// </summary>
        /// <returns>The removed assessment criterion</returns>
        public AssessmentCriterion RemoveAssessCriterionFromEntity(AssessableEntity entity, int criterionIndex)
        {
            // Throws KeyNotFoundException for an entity with no entry, and
            // ArgumentOutOfRangeException for a bad index.
            AssessmentCriterion criterion = assessCriteriaPerEntity[entity][criterionIndex];
            RemoveAssessCriterionFromEntity(entity, criterion);

            return criterion;
        }

        /// <summary>
        /// Removes the specified assessment criterion from the list
        /// of criteria for the specified entity
        /// </summary>
        public void RemoveAssessCriterionFromEntity(AssessableEntity entity, AssessmentCriterion criterion)
        {
            if (criterion != null)
            {
                // Unlike the role-based lookup, this uses dictionary key equality and throws
                // KeyNotFoundException when the entity has no entry.
                CriteriaCollection criteria = assessCriteriaPerEntity[entity];
                criteria.Remove(criterion);

                // Dropping empty entries keeps GetAssessableEntitiesIncluded limited to entities
                // that have criteria.
                if (criteria.Count == 0)
                {
                    assessCriteriaPerEntity.Remove(entity);
                }

                fireGuideChanged(AssessGuideEventType.CriterionDeleted, criterion);
            }
        }

        /// <summary>
        /// Gets the assessment criterion with the specified index for the
        /// entity with the specified identifier
        /// </summary>
        public AssessmentCriterion GetAssessCriterionByEntityAndIndex(AssessableEntity entity, int criterionIndex)
        {

            AssessmentCriterion criteria = assessCriteriaPerEntity[entity][criterionIndex];

            return criteria;
        }

        /// <summary>
        /// Updates the assessment criterion that has the same guid as the specified criterion
        /// with the values set in the specified criterion
        /// </summary>
        /// <param name="criterion">An assessment criterion with the updated data</param>
        public void UpdateAssessmentCriterion(AssessmentCriterion criterion)
        {
            // Every entity is searched. If the same Guid appears under several entities, each copy
            // is updated and an event is raised for each one.
            foreach (KeyValuePair<AssessableEntity, CriteriaCollection> pair in assessCriteriaPerEntity)
            {
                CriteriaCollection criteria = pair.Value;
                int criterionIndex = -1;
                for (int i = 0; i < criteria.Count; i++)
                {
                    if (criteria[i].Guid == criterion.Guid)
                    {
                        criterionIndex = i;
                        break;
                    }
                }

                if (criterionIndex != -1)
                {
                    AssessmentCriterion assessmentCriterion = criteria[criterionIndex];
                    // Copies into the stored instance, so existing references to it see the new
                    // values.
                    assessmentCriterion.CopyDetailsFrom(criterion);

                    // notify change
                    fireGuideChanged(AssessGuideEventType.CriterionModified, assessmentCriterion);
                }
            }   
        }




        /// <summary>
        /// Gets the position of the assessment criterion within the list of criteria
        /// for the specified entity.
        /// </summary>
        /// <returns>The criterion position within the list of criteria for the specified entity</returns>
        public int GetIndexOfAssessCriterionWithinEntity(AssessableEntity entity, AssessmentCriterion criterion)
        {
            if (assessCriteriaPerEntity.ContainsKey(entity))
            {
                return assessCriteriaPerEntity[entity].IndexOf(criterion);
            }
            else
            {
                return -1;
            }
        }

        public int GetPositionOfAssessCriterionWithinInjectSubheading(AssessableEntity entity, AssessmentCriterion criterion, Guid injectId)
        {
            // Throws KeyNotFoundException for an unknown entity, whereas
            // GetIndexOfAssessCriterionWithinEntity returns -1. The position counts only this
            // inject's criteria.
            CriteriaCollection collection = filterForScenarioEvent(assessCriteriaPerEntity[entity], injectId);

            return collection.IndexOf(criterion);
        }

        public AssessableEntity GetEntityForAssessCriterion(AssessmentCriterion criterion)
        {   
            foreach (AssessableEntity entity in assessCriteriaPerEntity.Keys)
            {
                if (assessCriteriaPerEntity[entity].Contains(criterion))
                {
                    return entity;
                }
            }

            // Returns UNKNOWN_ENTITY rather than null when no entity holds the criterion.
            return AssessableEntity.UNKNOWN_ENTITY;
        }


        /// <summary>
        /// Inform the system that you have modified all the relevant data for this criterion.
        /// </summary>
        public void NotifyCriterionModified(AssessmentCriterion criterion)
        {
            fireGuideChanged(AssessGuideEventType.CriterionModified, criterion);
        }

        /// <summary>
        /// Fires a guide changed event with the specified type and criterion
        /// </summary>
        /// <param name="type">The event type</param>
        /// <param name="criterion">
        /// The criterion associated to the event. If the event
        /// <paramref name="type"/> is "GuideModified", this parameter should be null.
        /// </param>
        private void fireGuideChanged(AssessGuideEventType type, AssessmentCriterion criterion)
        {
            var assessGuideEventArgs = new AssessGuideEventArgs(type, criterion);

            if (AssessGuideChanged != null)
            {
                AssessGuideChanged(this, assessGuideEventArgs);
            }
        }

        public AutoAssessRules AutoAssessRules
        {
            get
            {
                return autoAssessRules;
            }
            set
            {
                // Stores the given instance without copying it.
                autoAssessRules = value;
            }
        }

        public ScenarioElementKey Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
                updateChildrensKeys();
            }
        }

        private void updateChildrensKeys()
        {

        }

        /// <summary>
        /// Compares the rules first, then each of this guide's entities against the other's
        /// collection, in order.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var entity = obj as AssessmentGuide;
            if (entity == null)
                return false;

            if (!autoAssessRules.Equals(entity.autoAssessRules))
                return false;

            if (assessCriteriaPerEntity.Count != entity.assessCriteriaPerEntity.Count)
                return false;

            foreach (var key in assessCriteriaPerEntity.Keys)
            {
                if (!entity.assessCriteriaPerEntity.ContainsKey(key))
                    return false;
                if (!assessCriteriaPerEntity[key].Equals(entity.assessCriteriaPerEntity[key]))
                    return false;
            }

            return true;
        }

        public static AssessmentGuide FromText(string text)
        {
            // Empty text gives a new empty guide. The result is null when the text holds some
            // other type.
            if (text == "")
            {
                return new AssessmentGuide();
            }

            return SerializeUtils.FromText(text) as AssessmentGuide;
        }

        public string ToText()
        {
            return SerializeUtils.ToText(this);
        }

        public bool IsTargetEntityHasSimilarCriterion(AssessableEntity targetEntity, AssessmentCriterion newCriterion)
        {
            CriteriaCollection targetCriteria = GetAssessCriteriaForEntity(targetEntity);
            // Uses the role-based lookup, so an entity without criteria gives false.
            foreach (AssessmentCriterion eachCriterion in targetCriteria)
            {
                if (eachCriterion.SimilarTo(newCriterion))
                {
                    return true;
                }
            }

            return false;
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            // Entries are re-inserted after their keys are modified, so keys whose equality
            // depends on RoleId are found again.
            Dictionary<AssessableEntity, CriteriaCollection> original = new Dictionary<AssessableEntity, CriteriaCollection>(assessCriteriaPerEntity);
            assessCriteriaPerEntity.Clear();

            foreach (KeyValuePair<AssessableEntity, CriteriaCollection> pair in original)
            {
                // substitute the entity role first
                AssessableEntity entity = pair.Key;
                // An empty RoleId is left unchanged, but ScenarioEventId is always passed to the
                // substitutor.
                if (entity.RoleId != Guid.Empty)
                {
                    entity.RoleId = guidSubstitutor.GetSubstitution(entity.RoleId);
                }

                foreach (AssessmentCriterion criterion in pair.Value)
                {
                    criterion.ScenarioEventId = guidSubstitutor.GetSubstitution(criterion.ScenarioEventId);
                }

                // If two keys become equal after substitution, the later entry's criteria replace
                // the earlier one's.
                assessCriteriaPerEntity[entity] = pair.Value;
            }
        }

        public AssessmentCriterion GetAssessCriterionByGuid(Guid criterionGuid)
        {
            foreach (CriteriaCollection collection in assessCriteriaPerEntity.Values)
            {
                foreach (AssessmentCriterion criterion in collection)
                {
                    if (criterion.Guid == criterionGuid)
                    {
                        return criterion;
                    }
                }
            }

            return null;
        }

        public void DeleteAssessableEntity(AssessableEntity entity)
        {
            // Does nothing if the entity is absent, and never raises AssessGuideChanged.
            assessCriteriaPerEntity.Remove(entity);
        }

        public void RenameAssessableEntity(AssessableEntity oldEntity, AssessableEntity newEntity)
        {
            // If newEntity already has criteria, they are replaced by the moved collection. No
            // event is raised.
            if (assessCriteriaPerEntity.ContainsKey(oldEntity))
            {
                CriteriaCollection criteriaCollection = assessCriteriaPerEntity[oldEntity];
                assessCriteriaPerEntity.Remove(oldEntity);
                assessCriteriaPerEntity[newEntity] = criteriaCollection;
            }
        }
    }
}

/*
 * Holds one list per feature kind and handles them together. Enumerating the object joins the
 * seven lists in a fixed order into a snapshot, and the substitution and content id methods walk
 * that sequence. The copy constructor and CopyDetailsFrom fill each list with clones of another
 * instance's features, so the two instances share no feature objects. Equality compares the lists
 * pair by pair, and the hash is the total feature count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The features of a scenario: its roles, robots, locations, variables, radio channels,
    /// procedure documents and whiteboard images. Enumerating it gives every feature of every kind.
    /// </summary>
    [Serializable]
    public class ScenarioFeatures : IEnumerable<IScenarioFeature>
    {
        /// <summary>
        /// The shown code never reassigns these lists; the properties return these same instances,
        /// and callers add to them directly.
        /// </summary>
        private RoleCollection rolesInvolved = new RoleCollection();
        private RobotCollection robotsInvolved = new RobotCollection();
        private LocationCollection locationsInvolved = new LocationCollection();
        private SimVarCollection variablesInvolved = new SimVarCollection();
        private ScenarioFeatureList<RadioChannelSummary> radioChannelsInvolved = new ScenarioFeatureList<RadioChannelSummary>();
        private ScenarioFeatureList<ProcedureDocumentSummary> procedureDocumentsAvailable = new ScenarioFeatureList<ProcedureDocumentSummary>();
        private ScenarioFeatureList<WhiteboardImageSummary> whiteboardImagesInvolved = new ScenarioFeatureList<WhiteboardImageSummary>();

        public ScenarioFeatures()
        {
        }

        /// <summary>
        /// A deep copy: every feature is cloned. A null reference gives empty features.
        /// </summary>
        public ScenarioFeatures(ScenarioFeatures reference)
        {
            // A null reference leaves every list empty.
            if (reference != null)
                CopyDetailsFrom(reference);
        }

        public RoleCollection RolesInvolved { get { return rolesInvolved; } }
        public RobotCollection RobotsInvolved { get { return robotsInvolved; } }
        public LocationCollection LocationsInvolved { get { return locationsInvolved; } }
        public SimVarCollection VariablesInvolved { get { return variablesInvolved; } }
        public ScenarioFeatureList<RadioChannelSummary> RadioChannelsInvolved { get { return radioChannelsInvolved; } }
        public ScenarioFeatureList<ProcedureDocumentSummary> ProcedureDocumentsAvailable { get { return procedureDocumentsAvailable; } }
        public ScenarioFeatureList<WhiteboardImageSummary> WhiteboardImagesInvolved { get { return whiteboardImagesInvolved; } }

        /// <summary>
        /// Replaces every list's contents with clones of the reference's features.
        /// </summary>
        public void CopyDetailsFrom(ScenarioFeatures reference)
        {
            // Each list reads only its own counterpart, so the order of these calls does not
            // matter.
            copyClones(rolesInvolved, reference.rolesInvolved);
            copyClones(robotsInvolved, reference.robotsInvolved);
            copyClones(locationsInvolved, reference.locationsInvolved);
            copyClones(variablesInvolved, reference.variablesInvolved);
            copyClones(radioChannelsInvolved, reference.radioChannelsInvolved);
            copyClones(procedureDocumentsAvailable, reference.procedureDocumentsAvailable);
            copyClones(whiteboardImagesInvolved, reference.whiteboardImagesInvolved);
        }

        /// <summary>
        /// The clones are made before Clear, so copying an instance onto itself still works: 3
        /// roles stay as 3 cloned roles instead of being cleared first.
        /// </summary>
        private static void copyClones<T>(AwareList<T> target, AwareList<T> source) where T : ICloneable
        {
            // The cast requires Clone to return the same feature type.
            var clones = source.Select(feature => (T)feature.Clone()).ToList();
            target.Clear();
            target.AddRange(clones);
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            // Walks the snapshot from GetEnumerator, so a substitution that changes the lists does
            // not disturb the loop.
            foreach (IScenarioFeature feature in this)
                feature.ApplyGuidSubstitution(guidSubstitutor);
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            foreach (IScenarioFeature feature in this)
                feature.ApplyContentIdSubstitution(contentIdSubstitutor);
        }

        /// <summary>
        /// The content ids of all features; a feature that uses none gives none.
        /// </summary>
        public IEnumerable<string> GetAllUsedContentIds()
        {
            // Features whose UsedContentIds is null are skipped, and null or empty ids are
            // dropped; e.g. ids "a", "" and null from one feature give only "a". The query is
            // lazy, so it reflects the lists at the time it is enumerated.
            return this.Where(feature => feature.UsedContentIds != null)
                .SelectMany(feature => feature.UsedContentIds)
                .Where(id => !string.IsNullOrEmpty(id));
        }

        public IEnumerator<IScenarioFeature> GetEnumerator()
        {
            // The order is roles, robots, locations, variables, radio channels, procedure
            // documents, then whiteboard images. ToList takes a snapshot, so changing a list
            // during enumeration does not break the loop.
            return rolesInvolved.Cast<IScenarioFeature>()
                .Concat(robotsInvolved.Cast<IScenarioFeature>())
                .Concat(locationsInvolved.Cast<IScenarioFeature>())
                .Concat(variablesInvolved.Cast<IScenarioFeature>())
                .Concat(radioChannelsInvolved.Cast<IScenarioFeature>())
                .Concat(procedureDocumentsAvailable.Cast<IScenarioFeature>())
                .Concat(whiteboardImagesInvolved.Cast<IScenarioFeature>())
                .ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            var other = obj as ScenarioFeatures;
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Each kind is compared only with the same kind, using that list's own Equals.
            return rolesInvolved.Equals(other.rolesInvolved) && robotsInvolved.Equals(other.robotsInvolved)
                && locationsInvolved.Equals(other.locationsInvolved) && variablesInvolved.Equals(other.variablesInvolved)
                && radioChannelsInvolved.Equals(other.radioChannelsInvolved)
                && procedureDocumentsAvailable.Equals(other.procedureDocumentsAvailable)
                && whiteboardImagesInvolved.Equals(other.whiteboardImagesInvolved);
        }

        public override int GetHashCode()
        {
            // The total number of features in all lists, so instances with the same total share a
            // hash, and the hash changes when features are added or removed.
            return this.Count();
        }
    }
}

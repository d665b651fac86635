/*
 * Builds a lookup from each owner's unique id (a scenario event or an involved location) to the
 * set of content ids that owner uses, and answers queries against it. Refresh clears and rebuilds
 * the whole map inside a lock, and GetOriginalContentForOwnerId reads it under the same lock, so a
 * reader never sees a half-rebuilt map.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;
using Autofac;

namespace R3.Avalanche.Client {
    public class ContentManagement {
        private object sync = new object();
        /// <summary>
        /// Keys are owner ids in string form; if two owners give the same string, the one written
        /// later during Refresh replaces the earlier.
        /// </summary>
        private Dictionary<string, Set<string>> originalContentIdPerOwnerId = new Dictionary<string, Set<string>>();

        public ContentManagement() {
        }

        public void Refresh(ILifetimeScope lifetimeScope, Scenario scenario) {
            lock (sync) {
                this.originalContentIdPerOwnerId.Clear();

                ScenarioStructure structure = scenario.Structure;

                foreach (string regionName in structure.GetScenarioRegionNames()) {
                    foreach (ITimelineItem item in structure.GetScenarioRegion(regionName).GetAllItems()) {
                        // Every item of every region is cast to ScenarioEvent, so an item of
                        // another type throws InvalidCastException and leaves the map only partly
                        // refilled.
                        ScenarioEvent scenarioEvent = (ScenarioEvent)item;
                        String ownerUniqueId = scenarioEvent.UniqueItemId.ToString();
                        Set<string> contentIds = scenarioEvent.GetAllUsedContentIds(lifetimeScope);
                        this.originalContentIdPerOwnerId[ownerUniqueId] = contentIds;
                    }
                }

                // Locations involved. //
                foreach (LocationSummary location in scenario.Details.Features.LocationsInvolved) {
                    Set<string> contentIds = location.GetAllUsedContentIds();
                    this.originalContentIdPerOwnerId[location.Guid.ToString()] = contentIds;
                }
            }
        }

        public Set<string> GetOriginalContentForOwnerId(string ownerUniqueId) {
            lock (this.sync) {
                if (this.originalContentIdPerOwnerId.ContainsKey(ownerUniqueId)) {
                    // Returns the stored set itself, so changes a caller makes to it show up in
                    // later lookups; an unknown owner gets a fresh empty set on each call.
                    return this.originalContentIdPerOwnerId[ownerUniqueId];
                } else {
                    return new Set<string>();
                }
            }
        }
    }
}

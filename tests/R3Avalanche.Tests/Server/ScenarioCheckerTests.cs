/*
 * Builds a real-time functional exercise with one location and three roles. The Incident Commander
 * starts at the Town Hall, the Mayor has no starting location, and a participant seat role is made
 * from the Mayor. CheckRoles must return exactly one critical error, naming the Mayor by its key.
 */
using System;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Common;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Server
{
    public class ScenarioCheckerTests
    {
        [Fact]
        public void AFunctionalRoleWithoutAStartingLocationIsReported()
        {
            var features = new ScenarioFeatures();
            var townHall = new LocationSummary("Town Hall", "Council building");
            features.LocationsInvolved.Add(townHall);
            // The role is linked to its starting location through the location's Guid.
            features.RolesInvolved.Add(new RoleSummary("Incident Commander", "Leads the response", townHall.Guid));
            // Guid.Empty means the Mayor has no starting location.
            var mayor = new RoleSummary("Mayor", "Speaks to the press", Guid.Empty);
            features.RolesInvolved.Add(mayor);
            // The seat role is derived from the Mayor but is not expected in the result.
            features.RolesInvolved.Add(RoleSummary.CreateParticipantSeatRoleFor(mayor));
            var details = new ScenarioDetails(0, "Flood", "Drills", null, 0, "first", new DateTime(2020, 1, 2), "designer", new DateTime(2020, 1, 1),
                "A river floods", "hidden", new DateTime(2020, 1, 3, 9, 0, 0), features, new SimulationScript(), null, true, false, false,
                ScenarioType.RealTimeFunctionalExercise, "objectives", "aim", "scope", new PlayerSettings(), new JObject());
            // The scenario is assembled with an empty structure and assessment guide.
            var scenario = new Scenario(details, new ScenarioStructure(), new AssessmentGuide());

            // The roles are passed in separately from the scenario, even though the same list sits
            // in its features.
            var result = new ScenarioChecker(null, null).CheckRoles(new ServerCapabilities(10), features.RolesInvolved, scenario);

            // Only the functional role without a location is reported; the participant seat needs none.
            var error = Assert.Single(result);
            Assert.True(error.IsCritical);
            Assert.Equal(mayor.Key, error.ViolatingElementIdentifier);
            // The synopsis quotes the role's name.
            Assert.Equal("The role named 'Mayor' does not provide a starting location.", error.Synopsis);
        }
    }
}

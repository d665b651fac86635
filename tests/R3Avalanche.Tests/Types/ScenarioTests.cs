using System;
using Autofac;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Xunit;

namespace R3Avalanche.Tests.Types
{
    public class ScenarioTests
    {
        private static ScenarioEvent newInject(string synopsis, TrackReference track, double time)
        {
            return new ScenarioEvent { EventType = ScenarioEventType.Information, Synopsis = synopsis, Track = track, TimeInSeconds = time };
        }

        private static Scenario newScenario(out RoleSummary role, out ScenarioEvent inject)
        {
            var features = new ScenarioFeatures();
            role = new RoleSummary("Incident Commander", "Leads the response", Guid.Empty);
            features.RolesInvolved.Add(role);
            var details = new ScenarioDetails(0, "Flood", "Drills", null, 0, "first", new DateTime(2020, 1, 2), "designer", new DateTime(2020, 1, 1),
                "A river floods", "hidden", new DateTime(2020, 1, 3, 9, 0, 0), features, new SimulationScript(), null, true, false, false,
                ScenarioType.RealTimeFunctionalExercise, "objectives", "aim", "scope", new PlayerSettings(), new JObject());
            var structure = new ScenarioStructure();
            inject = newInject("Water rises", new TrackReference(ScenarioEventZone.Role, role.Title, role.Guid), 60);
            structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME).AddItem("test", inject, true);
            return new Scenario(details, structure, new AssessmentGuide());
        }

        [Fact]
        public void ScenarioWithAnInjectReadsBackEqual()
        {
            RoleSummary role;
            ScenarioEvent inject;
            Scenario scenario = newScenario(out role, out inject);

            // The details are not read back: reading them runs the role-color migration, whose
            // ColorAllocator needs WPF, and WPF does not run under Mono.
            var structure = ScenarioStructure.FromText(scenario.Structure.ToText());
            var assessment = (AssessmentGuide)SerializeUtils.FromText(SerializeUtils.ToText(scenario.Assessment));
            var readBack = new Scenario(scenario.Details, structure, assessment);

            Assert.Equal(scenario, readBack);
            Assert.True(readBack.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME).ContainsItem(inject.UniqueItemId));
        }

        [Fact]
        public void ImportWithNewGuidsKeepsEveryReference()
        {
            RoleSummary role;
            ScenarioEvent inject;
            Scenario scenario = newScenario(out role, out inject);
            Guid oldRole = role.Guid, oldInject = inject.UniqueItemId;

            using (var scope = new ContainerBuilder().Build())
                scenario.ApplyGuidSubstitution(scope, new GuidSubstitutor());

            Assert.NotEqual(oldRole, role.Guid);
            Assert.NotEqual(oldInject, inject.UniqueItemId);
            Assert.Equal(role.Guid, inject.Track.TrackId);
            Assert.Equal(inject.UniqueItemId, inject.Key.UniqueId);
            Assert.Equal(role.Guid, role.Key.UniqueId);
            Assert.True(scenario.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME).ContainsItem(inject.UniqueItemId));
        }

        [Fact]
        public void TimelineRefusesAnInjectOverlappingAnotherOnItsTrack()
        {
            var region = new ScenarioStructure().GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME);
            var mayor = new TrackReference(ScenarioEventZone.Role, "Mayor", Guid.NewGuid());
            region.AddItem("test", newInject("Siren", mayor, 30), true);

            var second = newInject("Announcement", mayor, 30);
            string reason;
            Assert.False(region.IsNewItemAllowedAt(second, second.Track, 30, out reason));
            Assert.Equal("Another item is already at this time on this track.", reason);
            Assert.Throws<TimelineException>(() => region.AddItem("test", second, true));
            Assert.True(region.IsNewItemAllowedAt(second, second.Track, 90, out reason));
        }

        [Fact]
        public void PermissionJoinLetsADenialWin()
        {
            var permissions = ScenarioPermissions.CreateFullPermissions();
            var group = new ScenarioPermissions();
            group.Denied.Add(ScenarioPermission.Edit);
            group.Allowed.Add(ScenarioPermission.Play);

            permissions.PerformPermissionJoin(group);

            Assert.False(permissions.SatisfyPermission(new Set<ScenarioPermission> { ScenarioPermission.Edit }));
            Assert.True(permissions.SatisfyPermission(new Set<ScenarioPermission> { ScenarioPermission.Play, ScenarioPermission.Review }));
            permissions.PerformPermissionJoin(ScenarioPermissions.CreateFullPermissions());
            Assert.False(permissions.SatisfyPermission(new Set<ScenarioPermission> { ScenarioPermission.Edit }));
        }
    }
}

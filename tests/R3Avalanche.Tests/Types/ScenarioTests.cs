/*
 * Exercises scenario types: reading a scenario back, cloning details, swapping in new GUIDs on
 * import, timeline overlap rules, premonition diffs, permission joins and simulation variables.
 * newScenario builds the shared fixture of one role and one information inject on that role's
 * main-timeline track. It hands both out, so tests can inspect the same objects after the scenario
 * changes them. Tests that need no full scenario build their own timelines, injects or managers.
 */
using System;
using Autofac;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using R3.Avalanche.SimVars;
using ObjectSynchronization;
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
            // The role starts with an empty GUID, so any other value after substitution shows the
            // GUID was replaced.
            role = new RoleSummary("Incident Commander", "Leads the response", Guid.Empty);
            features.RolesInvolved.Add(role);
            var details = new ScenarioDetails(0, "Flood", "Drills", null, 0, "first", new DateTime(2020, 1, 2), "designer", new DateTime(2020, 1, 1),
                "A river floods", "hidden", new DateTime(2020, 1, 3, 9, 0, 0), features, new SimulationScript(), null, true, false, false,
                ScenarioType.RealTimeFunctionalExercise, "objectives", "aim", "scope", new PlayerSettings(), new JObject());
            var structure = new ScenarioStructure();
            // The inject's track points at the role by title and GUID. The import test relies on
            // this to see the reference follow the role's new GUID.
            inject = newInject("Water rises", new TrackReference(ScenarioEventZone.Role, role.Title, role.Guid), 60);
            // The inject is placed at 60 seconds on the main timeline, and the tests look it up
            // there by its unique id.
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
            // The original details are reused, so equality rests on the structure and assessment
            // read back from text.
            var readBack = new Scenario(scenario.Details, structure, assessment);

            Assert.Equal(scenario, readBack);
            // Equality alone would not show that the region can still find the inject by its id
            // after reading back.
            Assert.True(readBack.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME).ContainsItem(inject.UniqueItemId));
        }

        [Fact]
        public void ATimeWarpCountsAnyChangeOfAnotherInjectTypeAsInvisible()
        {
            // A change to email content is reported as invisible to the designer preview when the
            // inject type is Information.
            Assert.True(new TimeWarpContent().IsChangeInvisibleToDesignerPreview(new EmailData(), ScenarioEventType.Information));
        }

        [Fact]
        public void ARobotVisibilityEffectTakesEachParameterUnderItsRequiredName()
        {
            var effect = new ChangeRobotVisibilityEffect();
            string[] names = effect.RequiredParameters;
            var robots = new List<string> { "r1" };
            var roles = new List<Guid> { Guid.NewGuid() };

            // Parameters are keyed by the names RequiredParameters gives, in order: robot ids,
            // visibility flag, then target role GUIDs. An empty list is passed as the second
            // argument.
            effect.SetParameters(new Dictionary<string, object> { { names[0], robots }, { names[1], true }, { names[2], roles } }, new List<string>());

            Assert.Equal(robots, effect.RobotIds);
            Assert.True(effect.Visible);
            Assert.Equal(roles, effect.TargetRoleGuids);
        }

        [Fact]
        public void ACloneOfTheDetailsEqualsTheOriginal()
        {
            RoleSummary role;
            ScenarioEvent inject;
            ScenarioDetails details = newScenario(out role, out inject).Details;
            // Duration and a custom data entry are set, so the clone has to carry both to stay
            // equal.
            details.Duration = TimeSpan.FromMinutes(90);
            details.CustomData["region"] = "north";

            Assert.Equal(details, details.Clone());
        }

        [Fact]
        public void ImportWithNewGuidsKeepsEveryReference()
        {
            RoleSummary role;
            ScenarioEvent inject;
            Scenario scenario = newScenario(out role, out inject);
            Guid oldRole = role.Guid, oldInject = inject.UniqueItemId;

            // The scope comes from a container with no registrations, and the substitutor replaces
            // the role and inject GUIDs.
            using (var scope = new ContainerBuilder().Build())
                scenario.ApplyGuidSubstitution(scope, new GuidSubstitutor());

            Assert.NotEqual(oldRole, role.Guid);
            Assert.NotEqual(oldInject, inject.UniqueItemId);
            // Each reference must follow its owner's new GUID: the inject's track id and key, and
            // the role's key.
            Assert.Equal(role.Guid, inject.Track.TrackId);
            Assert.Equal(inject.UniqueItemId, inject.Key.UniqueId);
            Assert.Equal(role.Guid, role.Key.UniqueId);
            Assert.True(scenario.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME).ContainsItem(inject.UniqueItemId));
        }

        [Fact]
        public void AnInjectCanBeRemovedAfterAnImportWithNewGuids()
        {
            RoleSummary role;
            ScenarioEvent inject;
            Scenario scenario = newScenario(out role, out inject);
            // The region is fetched before the substitution, so the same region object has to find
            // the inject under its new id when removing it.
            var region = scenario.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME);

            using (var scope = new ContainerBuilder().Build())
                scenario.ApplyGuidSubstitution(scope, new GuidSubstitutor());
            region.RemoveItem("test", inject);

            Assert.False(region.ContainsItem(inject.UniqueItemId));
            // An empty region confirms the inject was removed rather than left behind under its
            // old id.
            Assert.Empty(region.GetAllItems());
        }

        [Fact]
        public void TimelineRefusesAnInjectOverlappingAnotherOnItsTrack()
        {
            var region = new ScenarioStructure().GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME);
            var mayor = new TrackReference(ScenarioEventZone.Role, "Mayor", Guid.NewGuid());
            region.AddItem("test", newInject("Siren", mayor, 30), true);

            // A second inject at the same 30 seconds on the same track is refused both by the
            // check, with its reason text, and by AddItem, which throws. The same inject at 90
            // seconds on that track is allowed.
            var second = newInject("Announcement", mayor, 30);
            string reason;
            Assert.False(region.IsNewItemAllowedAt(second, second.Track, 30, out reason));
            Assert.Equal("Another item is already at this time on this track.", reason);
            Assert.Throws<TimelineException>(() => region.AddItem("test", second, true));
            Assert.True(region.IsNewItemAllowedAt(second, second.Track, 90, out reason));
        }

        [Fact]
        public void APremonitionDiffCarriesItsNotesAndItsEnabledState()
        {
            var serializers = new CustomSerializerGroup();
            var diffs = new DiffGeneratorGroup(serializers);
            var inject = newInject("Water rises", new TrackReference(ScenarioEventZone.Role, "Mayor", Guid.NewGuid()), 60);
            inject.FacilitatorNotes = "Call the mayor first";
            // Both sides share the same inject and likelihood, so the premonitions being compared
            // differ only in the field each step sets.
            var before = new ScenarioEventPremonition(inject, PremonitionLikelihood.FullyGonnaHappen);
            byte[] diff;

            var moved = new ScenarioEventPremonition(inject, PremonitionLikelihood.FullyGonnaHappen) { TimeInSeconds = 90 };
            // The diff from before to moved, applied back to before, must give 90 seconds and keep
            // the notes that came from the shared inject.
            Assert.True(before.GenerateDiff(diffs, serializers, moved, out diff));
            var applied = (ScenarioEventPremonition)before.ApplyDiff(diffs, serializers, diff);
            Assert.Equal(90, applied.TimeInSeconds);
            Assert.Equal("Call the mayor first", applied.FacilitatorNotes);

            var disabled = new ScenarioEventPremonition(inject, PremonitionLikelihood.FullyGonnaHappen) { IsEnabled = false };
            Assert.True(before.GenerateDiff(diffs, serializers, disabled, out diff));
            // The disabled state has to travel in a diff as well.
            Assert.False(((ScenarioEventPremonition)before.ApplyDiff(diffs, serializers, diff)).IsEnabled);
        }

        [Fact]
        public void PermissionJoinLetsADenialWin()
        {
            var permissions = ScenarioPermissions.CreateFullPermissions();
            var group = new ScenarioPermissions();
            group.Denied.Add(ScenarioPermission.Edit);
            group.Allowed.Add(ScenarioPermission.Play);

            // Joining the group's denial of Edit onto full permissions removes Edit, while Play
            // and Review still pass.
            permissions.PerformPermissionJoin(group);

            Assert.False(permissions.SatisfyPermission(new Set<ScenarioPermission> { ScenarioPermission.Edit }));
            Assert.True(permissions.SatisfyPermission(new Set<ScenarioPermission> { ScenarioPermission.Play, ScenarioPermission.Review }));
            // Joining full permissions again does not bring Edit back: once joined, a denial
            // stays.
            permissions.PerformPermissionJoin(ScenarioPermissions.CreateFullPermissions());
            Assert.False(permissions.SatisfyPermission(new Set<ScenarioPermission> { ScenarioPermission.Edit }));
        }

        [Fact]
        public void CheckingVariableChangesLeavesTheVariablesUntilTheChangesAreApplied()
        {
            var variables = new VariableManager();
            variables.DeclareSimVariable(new SimVarSummary("alarm", SimVarType.Boolean, "Alarm", "", false));
            variables.DeclareSimVariable(new SimVarSummary("status", SimVarType.String, "Status", "", "calm"));
            var changes = new List<ISimVarChange>
            {
                new SVBoolChange { VarName = "alarm", Operation = SVBoolOperation.Set, Value = true },
                new SVStringChange { VarName = "status", Operation = SVStringOperation.Set, Value = "flooding" },
            };

            // AssertChangesValid only checks the changes. The defaults false and calm stay until
            // ApplyChanges runs.
            variables.AssertChangesValid(changes);
            Assert.Equal(false, variables.GetSimVar("alarm").CurrentValue);
            Assert.Equal("calm", variables.GetSimVar("status").CurrentValue);

            variables.ApplyChanges(changes);
            Assert.Equal(true, variables.GetSimVar("alarm").CurrentValue);
            Assert.Equal("flooding", variables.GetSimVar("status").CurrentValue);
        }

        [Fact]
        public void ANumberVariableStartsAtAWholeNumberDefault()
        {
            var variables = new VariableManager();
            variables.DeclareSimVariable(new SimVarSummary("sandbags", SimVarType.Number, "Sandbags", "", 5));

            // The default is declared with the int 5 but reads back as the double 5, so the
            // expected value is written 5d.
            Assert.Equal(5d, variables.GetSimVar("sandbags").CurrentValue);
        }
    }
}

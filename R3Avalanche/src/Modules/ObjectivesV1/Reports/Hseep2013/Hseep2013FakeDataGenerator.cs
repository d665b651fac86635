/*
 * Builds a random but internally linked set of HSEEP 2013 objectives report data with Bogus fakers
 * held in static fields. GenerateFakeAssessmentData creates objectives and nests capabilities
 * under each one. It then attaches strengths, improvements and corrective actions to those
 * capabilities by setting parent ids, and gathers every record into flat lists.
 * GetScenarioAndAssessmentData serializes that result into the CustomData of copies of the given
 * scenario and assessment. All calls share the static fakers, and each Generate call draws new
 * random values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bogus;
using Bogus.DataSets;
using Humanizer;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Extensibility.Reporting;
using R3.Avalanche.Types;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    /// <summary>
    /// Implements IFakeReportDataProvider by returning copies of the inputs filled with generated
    /// data rather than real assessment content.
    /// </summary>
    public class Hseep2013FakeDataGenerator : IFakeReportDataProvider
    {
        /// <summary>
        /// Value pools the fakers pick from at random; each Generate call picks a new value.
        /// </summary>
        private static readonly string[] THREATS_AND_HAZARDS = new[] { "Earthquake", "Active Shooter", "Tornado", "Fire", "Tsunami" };
        private static readonly string[] AGENCIES = new[] { "DHS", "FBI", "NIH", "CIA", "Police" };
        private static readonly string[] MISSION_AREAS = new[] { "Prevention", "Protection", "Mitigation", "Response", "Recovery" };
        private static readonly string[] CAPABILITY_ELEMENTS = new[] { "Planning", "Organization", "Equipment", "Training", "Exercise" };
        private static readonly string[] ROLES = new[] { "State X EMA", "EMA Director" };
        private static readonly string[] CAPABILITY_LEVELS = new[] { "Full", "Partial" };
        private static readonly string[] CAPABILITY_RATINGS = new[] { CapabilityRatingOptions.MAJOR_CHALLENGES_OPTION, CapabilityRatingOptions.SOME_CHALLENGES_OPTION,
                                                                        CapabilityRatingOptions.UNABLE_TO_BE_PERFORMED_OPTION, CapabilityRatingOptions.WITHOUT_CHALLENGES_OPTION };

        /// <summary>
        /// Returns the scenario half (objectives, capabilities) and the assessment half as a pair;
        /// it is public static so it can be called without a provider instance, and scenarioDetails
        /// does not affect the output.
        /// </summary>
        public static Tuple<ObjectivesV1ScenarioData, ObjectivesV1AssessmentData> GenerateFakeAssessmentData(ScenarioDetails scenarioDetails = null)
        {
            var scenarioObjectives = new List<ScenarioObjectiveV1>();
            var scenarioCapabilities = new List<ScenarioCapabilityV1>();

            // Fixed counts throughout: 5 objectives × 5 capabilities gives 25 capabilities, each
            // with 3 strengths and 3 improvements (75 of each), and each improvement gets 4
            // corrective actions, so 300 in total.
            scenarioObjectives = fakeObjective.Generate(5).ToList();

            var correctiveActions = new List<AssessmentCorrectiveActionV1>();
            var strengths = new List<AssessmentStrengthV1>();
            var improvements = new List<AssessmentImprovementV1>();
            var capabilityRatings = new Dictionary<Guid, string>();

            scenarioObjectives.ForEach(i =>
            {
                var caps = fakeCapability.Generate(5).ToList();
                caps.ForEach(capability =>
                {
                    // Children are linked only through these id fields, which the fakers leave
                    // unset with Ignore, so each link is assigned here after generation.
                    capability.ObjectiveId = i.Guid;

                    var capabilityStrengths = fakeStrength.Generate(3).ToList();
                    capabilityStrengths.ForEach(s => { s.CapabilityId = capability.Guid; });
                    strengths.AddRange(capabilityStrengths);

                    var capabilityImprovements = fakeImprovement.Generate(3).ToList();
                    capabilityImprovements.ForEach(improvement =>
                    {
                        improvement.CapabilityId = capability.Guid;
                        // Corrective actions hang off improvements rather than capabilities, so
                        // the tree is three levels deep below each objective.
                        var actions = fakeCorrectiveAction.Generate(4).ToList();
                        actions.ForEach(action => { action.ImprovementId = improvement.Guid; });
                        correctiveActions.AddRange(actions);
                    });
                    improvements.AddRange(capabilityImprovements);

                    // Every capability gets the same WITHOUT_CHALLENGES rating, keyed by its Guid;
                    // Add would throw on a duplicate key, which is avoided because Guid.NewGuid
                    // gives each capability its own key.
                    var rating = CapabilityRatingOptions.WITHOUT_CHALLENGES_OPTION;
                    capabilityRatings.Add(capability.Guid, rating);
                });
                scenarioCapabilities.AddRange(caps);
            });

            // Create a person
            var person = fakePerson.Generate();

            // The single generated person is the only contact; its Guid is Guid.Empty, the same
            // value fakeAssessmentDetails writes to PointOfContactId, so the two refer to each
            // other.
            var objectivesAssessmentData = new ObjectivesV1AssessmentData()
            {
                Strengths = strengths,
                Improvements = improvements,
                ExerciseDetails = fakeAssessmentDetails.Generate(),
                CorrectiveActions = correctiveActions,
                CapabilityRatings = capabilityRatings,
                Contacts = new List<ExerciseContactV1>() { person }
            };

            return new Tuple<ObjectivesV1ScenarioData, ObjectivesV1AssessmentData>(new ObjectivesV1ScenarioData()
            {
                Objectives = scenarioObjectives,
                Capabilities = scenarioCapabilities
            }, objectivesAssessmentData);
        }

        /// <summary>
        /// Works on copies made by the copy constructors and returns those copies, with the
        /// generated data stored under type-name keys in their CustomData.
        /// </summary>
        public Tuple<ScenarioDetails, SessionAssessment> GetScenarioAndAssessmentData(ScenarioDetails scenarioDetails, SessionAssessment sessionAssessment)
        {
            var newScenarioDetails = new ScenarioDetails(scenarioDetails);
            // A null assessment is replaced with an empty one so that the copy constructor below
            // always receives an instance.
            if (sessionAssessment == null)
            {
                // This is mostly for testing purposes
                sessionAssessment = new SessionAssessment();
            }
            var newSessionAssessment = new SessionAssessment(sessionAssessment);

            var fakeAssessmentData = GenerateFakeAssessmentData(scenarioDetails);

            // The keys are the type names, e.g. "ObjectivesV1AssessmentData", so anything reading
            // CustomData must look up exactly these strings.
            string propertyName = typeof(ObjectivesV1AssessmentData).Name;
            string scenarioPropertyName = typeof(ObjectivesV1ScenarioData).Name;

            // JObject.FromObject serializes each half through Json.NET, so CustomData holds JSON
            // trees rather than the typed objects.
            newScenarioDetails.CustomData[scenarioPropertyName] = JObject.FromObject(fakeAssessmentData.Item1);
            newSessionAssessment.CustomData[propertyName] = JObject.FromObject(fakeAssessmentData.Item2);

            return new Tuple<ScenarioDetails, SessionAssessment>(newScenarioDetails, newSessionAssessment);
        }

        #region Faker declarations
        /// <summary>
        /// Contact faker: the address joins street, city and country with commas, and the Guid is
        /// fixed at Guid.Empty instead of random.
        /// </summary>
        private static readonly Faker<ExerciseContactV1> fakePerson = new Faker<ExerciseContactV1>()
            .RuleFor(o => o.Address, f => $"{f.Address.StreetAddress()}, {f.Address.City()}, {f.Address.Country()}")
            .RuleFor(o => o.Agency, f => f.PickRandom(AGENCIES))
            .RuleFor(o => o.Email, f => f.Internet.ExampleEmail())
            .RuleFor(o => o.Name, f => $"{f.Name.FirstName()} {f.Name.LastName()}")
            .RuleFor(o => o.PhoneNumber, f => f.Phone.PhoneNumber())
            .RuleFor(o => o.Title, f => f.Name.JobTitle())
            .RuleFor(o => o.Guid, f => Guid.Empty);

        /// <summary>
        /// ObjectiveId is ignored because GenerateFakeAssessmentData assigns it from the owning
        /// objective.
        /// </summary>
        private static readonly Faker<ScenarioCapabilityV1> fakeCapability = new Faker<ScenarioCapabilityV1>()
            .RuleFor(o => o.Guid, f => Guid.NewGuid())
            .Ignore(o => o.ObjectiveId)
            .RuleFor(o => o.Description, f => f.Lorem.Sentence())
            .RuleFor(o => o.CapabilityLevel, f => f.PickRandom(CAPABILITY_LEVELS))
            .RuleFor(o => o.Tag, f => f.Lorem.Word());

        /// <summary>
        /// Improvement faker sets no Guid rule; the id written to each corrective action's
        /// ImprovementId is whatever Guid the improvement holds after generation.
        /// </summary>
        private static readonly Faker<AssessmentImprovementV1> fakeImprovement = new Faker<AssessmentImprovementV1>()
            .Ignore(o => o.CapabilityId)
            .RuleFor(o => o.ObservationStatement, f => f.Lorem.Sentence())
            .RuleFor(o => o.Analysis, f => f.Lorem.Sentence())
            .RuleFor(o => o.Reference, f => f.Lorem.Word());

        /// <summary>
        /// Date.Recent(1) puts StartDate within the past day and Date.Future puts CompletionDate
        /// after the current time; Priority is an integer from 0 to 10 inclusive.
        /// </summary>
        private static readonly Faker<AssessmentCorrectiveActionV1> fakeCorrectiveAction = new Faker<AssessmentCorrectiveActionV1>()
            .Ignore(o => o.ImprovementId)
            .RuleFor(o => o.Guid, f => Guid.NewGuid())
            .RuleFor(o => o.Description, f => f.Lorem.Sentences(2, "\n"))
            .RuleFor(o => o.OrganizationPointOfContact, f => f.Name.FindName())
            .RuleFor(o => o.StartDate, f => f.Date.Recent(1))
            .RuleFor(o => o.CompletionDate, f => f.Date.Future())
            .RuleFor(o => o.CapabilityElement, f => f.PickRandom(CAPABILITY_ELEMENTS))
            .RuleFor(o => o.PrimaryResponsibleOrganization, f => f.PickRandom(AGENCIES))
            .RuleFor(o => o.OrganizationPointOfContact, f => f.Name.FindName())
            .RuleFor(o => o.Priority, f => f.Random.Int(0, 10));

        /// <summary>
        /// Objectives carry only a description and a new Guid, which serves as the parent id for
        /// their capabilities.
        /// </summary>
        private static readonly Faker<ScenarioObjectiveV1> fakeObjective = new Faker<ScenarioObjectiveV1>()
            .RuleFor(o => o.Description, f => f.Lorem.Sentence())
            .RuleFor(o => o.Guid, f => Guid.NewGuid());

        /// <summary>
        /// CapabilityId is ignored here and set per capability by the caller; ObservationStatement
        /// is three lorem paragraphs.
        /// </summary>
        private static readonly Faker<AssessmentStrengthV1> fakeStrength = new Faker<AssessmentStrengthV1>()
            .RuleFor(o => o.Guid, f => Guid.NewGuid())
            .RuleFor(o => o.CapabilityLevel, f => f.PickRandom(CAPABILITY_LEVELS))
            .RuleFor(o => o.ObservationStatement, f => f.Lorem.Paragraphs(3))
            .RuleFor(o => o.AppliesToLogin, f => f.Name.FirstName())
            .RuleFor(o => o.ObservationTime, f => f.Date.Timespan())
            .Ignore(o => o.CapabilityId);

        /// <summary>
        /// MissionAreas picks 1 to 4 of the five areas and Humanize joins them into one readable
        /// phrase. PointOfContactId runs a whole contact generation only to read its Guid, which is
        /// always Guid.Empty.
        /// </summary>
        private static readonly Faker<ExerciseDetailsV1> fakeAssessmentDetails = new Faker<ExerciseDetailsV1>()
            .RuleFor(o => o.ExerciseSponsor, f => f.Name.FindName())
            .RuleFor(o => o.ExecutiveSummary, f => f.Lorem.Paragraphs(3))
            .RuleFor(o => o.ExerciseLocation, f => f.Address.City())
            .RuleFor(o => o.MissionAreas, f => f.PickRandom(MISSION_AREAS, f.Random.Int(1, 4)).Humanize())
            .RuleFor(o => o.OrganizationOrJurisdiction, f => f.Company.CompanyName())
            .RuleFor(o => o.ParticipatingOrganizationsSummary, f => $"{f.Company.CompanyName()}, {f.Company.CompanyName()}")
            .RuleFor(o => o.ThreatOrHazard, f => f.PickRandom(THREATS_AND_HAZARDS))
            .RuleFor(o => o.PointOfContactId, f => fakePerson.Generate().Guid)
            .RuleFor(o => o.Guid, f => Guid.NewGuid());
        #endregion
    }
}

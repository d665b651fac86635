/*
 * Checks three assessment behaviours: evaluation times survive a binary round trip through
 * SerializeUtils, Clone gives a criterion its own time range, and a modify command's Undo restores
 * the pre-edit description onto the same criterion object.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Xunit;

namespace R3Avalanche.Tests.Types
{
    public class AssessmentTests
    {
        [Fact]
        public void ASavedEvaluationReadsBackItsTimes()
        {
            var evaluation = new CriterionEvaluation("yes");
            evaluation.SetTimeOfEvent("assessor", 61.5);
            evaluation.SetTimeOfMatch("assessor", 75.25);

            var loaded = (CriterionEvaluation)SerializeUtils.FromByteArray(SerializeUtils.ToByteArray(evaluation));

            Assert.Equal(61.5, loaded.TimeOfEvent);
            Assert.Equal(75.25, loaded.TimeOfMatch);
        }

        [Fact]
        public void ChangingACopysTimeRangeLeavesTheOriginalAlone()
        {
            var criterion = new AssessmentCriterion();
            var copy = (AssessmentCriterion)criterion.Clone();

            // Only the copy's range changes. If both criteria shared one range object, the
            // original's zero duration would turn into 30.
            copy.ExpectedTimeRange.DurationInSeconds = 30;

            Assert.Equal(0, criterion.ExpectedTimeRange.DurationInSeconds);
        }

        [Fact]
        public void UndoingACriterionEditPutsBackTheOldDescription()
        {
            var guide = new AssessmentGuide();
            var criterion = new AssessmentCriterion();
            criterion.Description = "Calls the fire service";
            guide.AddAssessCriterionToEntity(AssessableEntity.ENTIRE_GROUP, criterion);
            // The clone is taken before the edit, so it holds the description that Undo should put
            // back.
            var preEdit = (AssessmentCriterion)criterion.Clone();

            criterion.Description = "Calls the fire service within 5 minutes";
            var command = new CriterionModifyCommand(guide, AssessableEntity.ENTIRE_GROUP, criterion, preEdit);
            // Undo runs after Execute and is checked on the live criterion instance that the guide
            // was given.
            command.Execute("designer");
            command.Undo("designer");

            Assert.Equal("Calls the fire service", criterion.Description);
        }
    }
}

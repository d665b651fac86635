/*
 * Checks the content rules that SocialMediaInjectSupport.ValidateCustomData applies to a social
 * media inject. The validate helper builds the smallest scenario that holds one such inject, in
 * one region at 90 seconds. It then runs the check into a fresh ScenarioValidationResult and
 * returns it, and the tests read IsValid and the error synopses.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using R3.Avalanche.Common;
using R3.Avalanche.Modules.Injects.SocialMedia;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Client
{
    public class SocialMediaInjectValidationTests
    {
        /// <summary>
        /// Builds a new structure, region and scenario on every call, so calls share no state and
        /// each validation reports only its own errors.
        /// </summary>
        private static ScenarioValidationResult validate(SocialMediaInjectData data)
        {
            var structure = new ScenarioStructure();
            var region = new ScenarioRegion(structure, "Main", "");
            structure.SetScenarioRegion("Main", region);
            var inject = new ScenarioEvent { EventType = ScenarioEventType.SocialMedia, TimeInSeconds = 90 };
            // The event goes into the region before the Scenario is built from the structure, so
            // the scenario contains it.
            region.AddItem("tester", inject, true);
            var scenario = new Scenario(new ScenarioDetails(), structure, new AssessmentGuide());

            var result = new ScenarioValidationResult();
            new SocialMediaInjectSupport().ValidateCustomData(new ScenarioInjectValidationContext(inject, scenario, result), data);
            return result;
        }

        [Fact]
        public void AnInjectWithOnlyEmptyPostsIsRefused()
        {
            // Only the platform is set, so every post keeps its defaults and none has content.
            var result = validate(new SocialMediaInjectData { PostsPlatform = SocialMediaInjectConstants.PlatformTwitter });

            Assert.False(result.IsValid);
            Assert.Contains(result.Errors, e => e.Synopsis.Contains("needs at least one post with content provided"));
        }

        [Fact]
        public void APostNeedsItsProfileAndLocationAndAPhotoPlatformAnImage()
        {
            // The messages name the post by its English ordinal ("2nd"), which follows the UI culture.
            var culture = Thread.CurrentThread.CurrentUICulture;
            // The original culture is restored in finally, so later tests on this thread keep
            // theirs.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                checkPostRules();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        private static void checkPostRules()
        {
            // The photo platform brings in the image rule, and only the second post gets text.
            var data = new SocialMediaInjectData { PostsPlatform = SocialMediaInjectConstants.PlatformInstagram };
            data.Post2.MessageText = "Water over the bridge on Main St";

            var errors = validate(data).Errors.Select(e => e.Synopsis).ToList();
            // Exactly three errors, all naming the post with content, so posts left empty raise
            // none.
            Assert.Equal(3, errors.Count);
            Assert.Contains(errors, e => e.Contains("missing a profile name in its 2nd post"));
            Assert.Contains(errors, e => e.Contains("missing a sender location in its 2nd post"));
            Assert.Contains(errors, e => e.Contains("no image attached to its 2nd post"));

            // Filling the three fields on the same data object clears every error, and the fresh
            // validate call shows it.
            data.Post2.ProfileName = "@localnews";
            data.Post2.SenderLocation = "Riverside";
            data.Post2.ImageContentId = "content-17";
            Assert.True(validate(data).IsValid);
        }
    }
}

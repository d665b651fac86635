/*
 * Checks that ConversationPlan.IsValid reports errors for badly formed choices. Each test builds a
 * plan with NewIncomingConversation, adds choices to its start segment through AddChoice, then
 * calls IsValid and looks for a specific message in its errors list.
 */
using System.Collections.Generic;
using R3.Avalanche.Conversation;
using Xunit;

namespace R3Avalanche.Tests.Types
{
    public class ConversationPlanTests
    {
        [Fact]
        public void PlanIsInvalidOnceAChoiceLeadsNowhere()
        {
            ConversationPlan plan = ConversationPlan.NewIncomingConversation();
            plan.AddChoice(plan.StartSegment, new ConversationChoice("Where", "Where is it?", new ConversationSegment { Description = "At the bridge" }));
            List<string> errors, warnings;
            // A valid baseline first, so the failure below can only come from the choice added
            // after it.
            Assert.True(plan.IsValid(out errors, out warnings));

            // This choice gets no target segment, unlike the one above, so it leads nowhere.
            plan.AddChoice(plan.StartSegment, new ConversationChoice("Ask", "Ask what happened"));

            Assert.False(plan.IsValid(out errors, out warnings));
            Assert.Contains("A conversation choice has no link to a subsequent segment.", errors);
        }

        [Fact]
        public void TwoChoicesWithOneNameAreReported()
        {
            ConversationPlan plan = ConversationPlan.NewIncomingConversation();
            var target = new ConversationSegment { Description = "Goodbye" };
            plan.AddChoice(plan.StartSegment, new ConversationChoice("Bye", "Say goodbye", target));
            // Same name "Bye" and same target as the choice above, only the text differs.
            plan.AddChoice(plan.StartSegment, new ConversationChoice("Bye", "Say goodbye again", target));

            List<string> errors, warnings;
            Assert.False(plan.IsValid(out errors, out warnings));
            Assert.Contains("Multiple choices within a conversation segment have the same name.", errors);
        }
    }
}

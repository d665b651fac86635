/*
 * Tests ScriptingFactory: registering a condition or effect factory that lists a type another
 * provider already owns, a question-answer condition checked against an ExerciseState, and a
 * condition written to XML and re-created from it. Nested classes define small plug-in factories
 * built on SimConditionFactoryBase and SimEffectsFactoryBase, one of which deliberately repeats a
 * type the first one owns. ExerciseStateArena is a RealProxy that answers every call on
 * ISimulationScriptableArena with one given ExerciseState, so a condition can be evaluated without
 * a running arena. A failed registration must throw ArgumentException and leave the clashing
 * factory wholly unregistered while the earlier one stays intact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;
using System.Xml.XPath;
using R3.Avalanche.Scripting;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Server
{
    public class ScriptingFactoryTests
    {
        // A plug-in's condition factory, as the program that loads the plug-in hands it in.
        private class RobotConditionFactory : SimConditionFactoryBase
        {
            public RobotConditionFactory() : base("Robots", new List<SimConditionInfo>())
            {
                // Registers the single RobotContacted condition; its XML reading and writing go
                // through the two static methods below.
                SupportedConditions.Add(new SimConditionInfo("Robots", "RobotContacted", "A robot was contacted", typeof(RobotContactedCondition),
                    () => new RobotContactedCondition(), fromXml, toXml, () => null));
            }

            /// <summary>
            /// Writes one element named CONDITION_XML_NAME whose type attribute is xmlName, plus a
            /// RobotId attribute.
            /// </summary>
            static string toXml(string xmlName, ISimCondition condition, XmlWriterSettings settings, List<string> filesToExport)
            {
                var text = new StringWriter();
                // The writer is disposed before text.ToString() is read, so all output is flushed
                // into the StringWriter.
                using (var writer = XmlWriter.Create(text, settings))
                {
                    writer.WriteStartElement(CONDITION_XML_NAME);
                    writer.WriteAttributeString(CONDITION_XML_TYPE, xmlName);
                    writer.WriteAttributeString("RobotId", ((RobotContactedCondition)condition).RobotId);
                    writer.WriteEndElement();
                }
                return text.ToString();
            }

            /// <summary>
            /// Reads text in the shape toXml writes; parseCommon handles the attributes shared by
            /// all conditions before RobotId is taken.
            /// </summary>
            static ISimCondition fromXml(string xmlName, string xmlParameters)
            {
                var navigator = new XPathDocument(new StringReader(xmlParameters)).CreateNavigator();
                bool negated;
                parseCommon(navigator, xmlName, out negated);
                // RobotId is read with an empty namespace URI, matching how toXml wrote it without
                // a prefix.
                return new RobotContactedCondition { RobotId = navigator.GetAttribute("RobotId", "") };
            }
        }

        // A second plug-in that lists a condition of its own and then the robot condition, which
        // the first plug-in already owns.
        private class ClashingConditionFactory : SimConditionFactoryBase
        {
            /// <summary>
            /// The second entry reuses RobotContactedCondition, already owned by the Robots
            /// factory, so registering this one after it must fail.
            /// </summary>
            public ClashingConditionFactory() : base("Questions", new List<SimConditionInfo>
            {
                new SimConditionInfo("Questions", "QuestionAnswered", "A question was answered", typeof(QuestionAnswerCondition), () => new QuestionAnswerCondition(), null, null, () => null),
                new SimConditionInfo("Questions", "RobotContacted", "A robot was contacted", typeof(RobotContactedCondition), () => new RobotContactedCondition(), null, null, () => null)
            })
            {
            }
        }

        // The same for effects: one of its own, then one that another plug-in owns.
        private class EffectFactory : SimEffectsFactoryBase
        {
            public EffectFactory(string providerId, params Type[] effectTypes) : base(providerId)
            {
                foreach (var effectType in effectTypes)
                {
                    // Each type is registered with its class name for both names and with no XML
                    // reader or writer.
                    addSupportedEffect(effectType.Name, effectType.Name, effectType, () => null, null, null, () => null);
                }
            }
        }

        // Hands the given exercise state to a condition; the condition reads nothing else.
        private class ExerciseStateArena : RealProxy
        {
            private readonly ExerciseState state;

            /// <summary>
            /// Passing the interface type to RealProxy makes GetTransparentProxy return an object
            /// that implements ISimulationScriptableArena.
            /// </summary>
            public ExerciseStateArena(ExerciseState state) : base(typeof(ISimulationScriptableArena))
            {
                this.state = state;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Every call returns the state whatever method was called, with no out arguments,
                // so only members whose return type accepts an ExerciseState work through this
                // proxy.
                return new ReturnMessage(state, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void AConditionFactoryClaimingAnotherProvidersTypeLeavesNothingOfItRegistered()
        {
            var factory = new ScriptingFactory();
            factory.RegisterFactory(new RobotConditionFactory(), true);

            Assert.Throws<ArgumentException>(() => factory.RegisterFactory(new ClashingConditionFactory(), true));

            // The throw must undo the whole registration: neither the provider nor its own
            // QuestionAnswerCondition remains, while the Robots registration is kept.
            Assert.False(factory.IsConditionFactoryRegistered("Questions"));
            Assert.False(factory.IsConditionSupported(typeof(QuestionAnswerCondition)));
            Assert.True(factory.IsConditionSupported(typeof(RobotContactedCondition)));
        }

        [Fact]
        public void AnEffectFactoryClaimingAnotherProvidersTypeLeavesNothingOfItRegistered()
        {
            var factory = new ScriptingFactory();
            factory.RegisterFactory(new EffectFactory("Robots", typeof(ChangeRobotVisibilityEffect)), true);

            Assert.Throws<ArgumentException>(() => factory.RegisterFactory(new EffectFactory("Greetings", typeof(ChangeRobotGreetingEffect), typeof(ChangeRobotVisibilityEffect)), true));

            // As with conditions, the Greetings provider and its own effect must both be absent
            // after the failed registration.
            Assert.False(factory.IsEffectFactoryRegistered("Greetings"));
            Assert.False(factory.IsEffectSupported(typeof(ChangeRobotGreetingEffect)));
            Assert.True(factory.IsEffectSupported(typeof(ChangeRobotVisibilityEffect)));
        }

        [Fact]
        public void AnAnswerToAnotherQuestionDoesNotMeetAQuestionAnswerCondition()
        {
            var state = new ExerciseState();
            // Alice has answered only q2, with answer index 1.
            state.SubmitQuestionResponse(new QuestionResponse("alice", "q2", new[] { 1 }));
            var arena = (ISimulationScriptableArena)new ExerciseStateArena(state).GetTransparentProxy();

            // Answer index 1 matches, but it was given to q2, so a condition on q1 is not met.
            Assert.False(new QuestionAnswerCondition { QuestionId = "q1", MatchedAnswerIndexes = new[] { 1 } }.IsConditionMet(null, "alice", arena));
            // Without MatchedAnswerIndexes the same q1 condition counts as met for alice.
            Assert.True(new QuestionAnswerCondition { QuestionId = "q1" }.IsConditionMet(null, "alice", arena));
        }

        [Fact]
        public void AConditionIsWrittenToXmlAndReadBack()
        {
            var factory = new ScriptingFactory();
            factory.RegisterFactory(new RobotConditionFactory(), true);

            // ExportCondition finds the toXml registered for the condition's type.
            var xml = factory.ExportCondition(new RobotContactedCondition { RobotId = "robot-7" }, new XmlWriterSettings(), new List<string>());
            // CreateCondition picks the fromXml by provider id and condition name.
            var read = (RobotContactedCondition)factory.CreateCondition("Robots", "RobotContacted", xml);

            Assert.Equal("robot-7", read.RobotId);
            Assert.Equal("Robots", read.Provider);
            // The name exists under Robots, but an unregistered provider id still throws
            // UnknownProviderException.
            Assert.Throws<UnknownProviderException>(() => factory.CreateCondition("Weather", "RobotContacted", xml));
        }
    }
}

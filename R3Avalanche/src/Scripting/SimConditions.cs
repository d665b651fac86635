/*
 * Builds the condition trees that simulation scripts evaluate for a user. Leaf conditions test a
 * simulation variable, a learner's answer to a multiple choice question, or whether a robot has
 * been contacted. CompositeCondition joins two conditions with AND, OR or XOR, and
 * NegatedCondition inverts one. Each condition class implements isConditionMet against an
 * ISimulationScriptableArena and throws SimConditionException when it cannot evaluate, with a flag
 * saying whether retrying is pointless. Each condition class saves its fields through Versioning
 * serializers under class-prefixed keys, after the base class has written its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using R3.Avalanche.Plugin;
using R3.Avalanche.SimTypes;
using R3.Avalanche.SimVars;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Scripting
{
    /// <summary>
    /// Generic exception class that can be thrown when evaluating a simulation condition.
    /// </summary>
    [Serializable]
    public class SimConditionException : Exception
    {
        // Whether the failure condition holds forever (so it shouldn't ever be re-evaluated) or is transient.
        private bool shouldNotReevaluate;

        /// <summary>
        /// Leaves ShouldNotReevaluate false, so the failure is treated as transient unless a caller
        /// sets the property later.
        /// </summary>
        public SimConditionException(string errorText)
            : base(errorText)
        {
        }

        /// <summary>
        /// The message is built with string.Format, so the text must hold one {n} placeholder per
        /// argument, or construction itself throws a FormatException.
        /// </summary>
        public SimConditionException(string errorText, object[] args)
            : base(string.Format(errorText, args))
        {
        }

        /// <summary>
        /// Use this form, with true, when the failure will recur on every evaluation, such as a
        /// variable that does not exist.
        /// </summary>
        public SimConditionException(bool shouldNotReevaluate, string errorText)
            :base(errorText)
        {
            this.shouldNotReevaluate = shouldNotReevaluate;
        }

        /// <summary>
        /// The same as the flag-only constructor, but the message is formatted from args.
        /// SimVarCondition calls it with named arguments, which bind args to the params array.
        /// </summary>
        public SimConditionException(bool shouldNotReevaluate, string errorText, params object[] args)
            : base(string.Format(errorText, args))
        {
            this.shouldNotReevaluate = shouldNotReevaluate;
        }

        /// <summary>
        /// The setter lets a handler change the flag after the exception was built, for example to
        /// mark a transient failure permanent.
        /// </summary>
        public bool ShouldNotReevaluate
        {
            get { return shouldNotReevaluate; }
            set { shouldNotReevaluate = value; }
        }
    }


    /// <summary>
    /// Condition comprising two other conditions, combined by a logical operator (and, or or exclusive or).
    /// Note: the supplied conditions should not be negated.
    /// </summary>
    [Serializable]
    public class CompositeCondition : SimConditionBase 
    {
        /// <summary>
        /// The left operand. In trees built by CreateFromList this may itself be a
        /// CompositeCondition holding all the earlier conditions.
        /// </summary>
        private ISimCondition condition1;
        private ISimCondition condition2;
        private CompositeConditionOperation operation;

        public CompositeCondition(ISimCondition condition1, CompositeConditionOperation operation, ISimCondition condition2)
        {
            this.condition1 = condition1;
            this.condition2 = condition2;
            this.operation = operation;
        }

        /// <summary>
        /// The deserialization constructor. The keys read here must match those written in
        /// GetObjectData exactly, or saved scenarios will no longer load. Child conditions come
        /// back through the same serialization mechanism.
        /// </summary>
        protected CompositeCondition(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (CompositeCondition));
            this.condition1 = (ISimCondition) info.GetValue("CompositeCondition_condition1", typeof(ISimCondition));
            this.condition2 = (ISimCondition) info.GetValue("CompositeCondition_condition2", typeof(ISimCondition));
            this.operation = (CompositeConditionOperation) info.GetValue("CompositeCondition_operation", typeof(CompositeConditionOperation));
        }

        /// <summary>
        /// The base class writes its data first, and this level then adds its fields through its
        /// own versioned serializer.
        /// </summary>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(CompositeCondition));
            info.AddValue("CompositeCondition_condition1", condition1);
            info.AddValue("CompositeCondition_condition2", condition2);
            info.AddValue("CompositeCondition_operation", operation);
        }

        /// <summary>
        /// Setting the key pushes the same value down to both children, and through any nested
        /// composites in turn, because their setters recurse. The whole tree therefore reports one
        /// scenario element key. Null children are skipped.
        /// </summary>
        public override ScenarioElementKey Key
        {
            get { return base.Key; }
            set
            {
                base.Key = value;
                if (condition1 != null)
                {
                    condition1.Key = value;
                }
                if (condition2 != null)
                {
                    condition2.Key = value;
                }
            }
        }

        /// <summary>
        /// This static method is a helper for creating a composite condition to return when
        /// a client simply wants to combine a list of conditions.
        /// </summary>
        public static ISimCondition CreateFromList(List<ISimCondition> conditions, CompositeConditionOperation operation)
        {
            // An empty list gives null rather than a condition, so callers must check the result
            // before evaluating it.
            if (conditions.Count == 0)
            {
                return null;
            }
            if (conditions.Count == 1)
            {
                // A single condition is returned as it is, without a wrapping composite.
                return conditions[0];
            }

            // Split the last condition off and recursively calculate the composite of the conditions above.
            List<ISimCondition> truncatedConditions = new List<ISimCondition>(conditions);
            // The copy is trimmed rather than the caller's list, so the input is left unchanged.
            // For [A, B, C] the recursion builds ((A op B) op C): the tree nests to the left, and
            // its depth grows with the list length.
            truncatedConditions.RemoveAt(truncatedConditions.Count - 1);
            return new CompositeCondition(CreateFromList(truncatedConditions, operation), operation, conditions[conditions.Count - 1]);
        }

        /// <summary>
        /// Flattens a composite tree back into its leaves in left-to-right order, so (A op B) op C
        /// gives [A, B, C]. A null input gives null, and a non-composite gives a one-item list.
        /// knownLogicOperation is overwritten at each composite visited, so it ends up holding the
        /// operation of the last composite reached. If trees mix operations, the list alone cannot
        /// rebuild the original logic.
        /// </summary>
        public static List<ISimCondition> BreakdownConditionIntoList(ISimCondition conditionToExpand, ref CompositeConditionOperation knownLogicOperation)
        {
            if (conditionToExpand == null)
            {
                return null;
            }
            if (conditionToExpand is CompositeCondition)
            {
                CompositeCondition composite = conditionToExpand as CompositeCondition;
                knownLogicOperation = composite.Operation;

                // Condition1 is flattened first to keep the order. A null result means Condition1
                // was null, and then only Condition2's leaves are returned.
                List<ISimCondition> subConditions1 = BreakdownConditionIntoList(composite.Condition1, ref knownLogicOperation);
                if (subConditions1 == null)
                {
                    return BreakdownConditionIntoList(composite.Condition2, ref knownLogicOperation);
                }
                List<ISimCondition> subConditions = new List<ISimCondition>();
                subConditions.AddRange(subConditions1);
                subConditions.AddRange(BreakdownConditionIntoList(composite.Condition2, ref knownLogicOperation));
                return subConditions;
            }
            return new List<ISimCondition> {conditionToExpand};
        }

        public ISimCondition Condition1
        {
            get { return condition1; }
            set { condition1 = value; }
        }

        public ISimCondition Condition2
        {
            get { return condition2; }
            set { condition2 = value; }
        }

        public CompositeConditionOperation Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        public override string DisplayName
        {
            get { return "Check whether a combination of conditions are met"; }
        }

        /// <summary>
        /// Each side uses SummaryTextWithNegation and is wrapped in parentheses, so nested
        /// composites read unambiguously, for example "((A) AND (B)) OR (C)".
        /// </summary>
        public override string SummaryText
        {
            get
            {
                switch (operation)
                {
                    case CompositeConditionOperation.And:
                        return string.Format("({0}) AND ({1})", condition1.SummaryTextWithNegation, condition2.SummaryTextWithNegation);
                    case CompositeConditionOperation.Or:
                        return string.Format("({0}) OR ({1})", condition1.SummaryTextWithNegation, condition2.SummaryTextWithNegation);
                    case CompositeConditionOperation.Xor:
                        return string.Format("({0}) XOR ({1})", condition1.SummaryTextWithNegation, condition2.SummaryTextWithNegation);
                }      
                // Only reached if operation holds a value outside the three handled cases, such as
                // an integer cast into the enum.
                throw new Exception("Unknown operation for composite condition: " + operation);
            }
        }

        /// <summary>
        /// AND and OR short-circuit, so condition2 is not evaluated, and cannot throw, once
        /// condition1 alone decides the result. XOR always evaluates both sides. Both children
        /// receive the same user arguments.
        /// </summary>
        protected override bool isConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena)
        {
            switch (operation)
            {
                case CompositeConditionOperation.And:
                    return condition1.IsConditionMet(all_target_users, test_user, scriptingArena) && condition2.IsConditionMet(all_target_users, test_user, scriptingArena);
                case CompositeConditionOperation.Or:
                    return condition1.IsConditionMet(all_target_users, test_user, scriptingArena) || condition2.IsConditionMet(all_target_users, test_user, scriptingArena);
                case CompositeConditionOperation.Xor:
                    return condition1.IsConditionMet(all_target_users, test_user, scriptingArena) ^ condition2.IsConditionMet(all_target_users, test_user, scriptingArena);
            }
            throw new Exception("Unknown operation for composite condition: " + operation);
        }

        public override ISimCondition Clone()
        {
            // Both children are cloned, so editing the copy's subtree does not change the
            // original.
            return new CompositeCondition(condition1.Clone(), operation, condition2.Clone());
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            CompositeCondition other = obj as CompositeCondition;
            if (other == null)
            {
                return false;
            }
            if (!base.Equals(obj))
            {
                return false;
            }
            // Because the operation is compared, (A AND B) and (A OR B) are not equal, even when
            // their children are.
            if (!Equals(this.operation, other.operation))
            {
                return false;
            }
            if (!Equals(this.condition1, other.condition1)) return false;
            if (!Equals(this.condition2, other.condition2)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            // Each step multiplies the running value by 29 before adding the next field, so
            // swapping condition1 and condition2 usually gives a different hash. This matches
            // Equals, which treats operand order as significant.
            result = 29 * result + (this.condition1 != null ? this.condition1.GetHashCode() : 0);
            result = 29 * result + (this.condition2 != null ? this.condition2.GetHashCode() : 0);
            result = 29 * result + this.operation.GetHashCode();
            return result;
        }
    }


    /// <summary>
    /// Condition that checks whether another condition is NOT met. Does this by negating the result of the
    /// original, positive condition.
    /// </summary>
    [Serializable]
    public class NegatedCondition : SimConditionBase
    {
        /// <summary>
        /// The condition whose result is inverted. It is saved under its own key and cloned in
        /// Clone, so the negation owns its child.
        /// </summary>
        private ISimCondition positiveCondition;

        public NegatedCondition(ISimCondition positiveCondition)
        {
            this.positiveCondition = positiveCondition;
        }

        protected NegatedCondition(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(NegatedCondition));
            this.positiveCondition = (ISimCondition)info.GetValue("NegatedCondition_positiveCondition", typeof(ISimCondition));
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(NegatedCondition));
            info.AddValue("NegatedCondition_positiveCondition", positiveCondition);
        }

        public override string DisplayName
        {
            get { return "Check whether a condition is NOT met"; }
        }

        public override string SummaryText
        {
            get { return string.Format("NOT ({0})", positiveCondition); }
        }

        /// <summary>
        /// Evaluates the wrapped condition with the same arguments and inverts the boolean. Any
        /// exception from the child passes through unchanged.
        /// </summary>
        protected override bool isConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena)
        {
            return !positiveCondition.IsConditionMet(all_target_users, test_user, scriptingArena);
        }

        public override ISimCondition Clone()
        {
            return new NegatedCondition(positiveCondition.Clone());
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            NegatedCondition other = obj as NegatedCondition;
            if (other == null)
            {
                return false;
            }
            if (!base.Equals(obj))
            {
                return false;
            }
            return Equals(this.positiveCondition, other.positiveCondition);
        }

        public override int GetHashCode()
        {
            // Adds the child's hash, scaled by 29, to the base hash, with 0 standing in for a null
            // child, as Equals also allows.
            return base.GetHashCode() + 29 * (this.positiveCondition != null ? this.positiveCondition.GetHashCode() : 0);
        }
    }


    /// <summary>
    /// Tests one named simulation variable against a reference value with a chosen comparison. The
    /// lookup happens at evaluation time, so a variable that is missing or of the wrong type shows
    /// up only when the condition is checked.
    /// </summary>
    [Serializable]
    public class SimVarCondition : SimConditionBase, ISimCondition, IGuiEditableItem
    {
        private string varName;
        private SimVarType varType;
        private object referenceValue;
        private SimVarComparisonType comparison;

        /// <summary>
        /// Leaves every field at its default, with a null variable name and reference value, for
        /// the editor to fill in through the properties.
        /// </summary>
        public SimVarCondition()
        {
        }

        public SimVarCondition(string varName, SimVarType varType, 
                               SimVarComparisonType comparison, object referenceValue, bool negated)
        {
            this.varName = varName;
            this.varType = varType;
            // negated is a field of the base class. Only this constructor sets it directly, the
            // others leave it to the base class.
            this.negated = negated;
            this.comparison = comparison;
            this.referenceValue = referenceValue;
        }

        // IGuiEditableItem
        public object GetKeyForDisplay()
        {
            // Returns the type object itself as the key, so every SimVarCondition shares one
            // display entry whatever its settings.
            return typeof(SimVarCondition);
        }

        protected SimVarCondition(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimVarCondition));
            varName = info.GetString("SimVarCondition_varName");
            varType = (SimVarType) info.GetValue("SimVarCondition_varType", typeof(SimVarType));
            // The reference value is stored as a plain object, so its runtime type must survive
            // serialization for CompareToValue to accept it later.
            referenceValue = info.GetValue("SimVarCondition_referenceValue", typeof (object));
            comparison = (SimVarComparisonType) info.GetValue("SimVarCondition_comparison", typeof (SimVarComparisonType));
        }


        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimVarCondition));
            info.AddValue("SimVarCondition_varName", varName);
            info.AddValue("SimVarCondition_varType", varType);
            info.AddValue("SimVarCondition_referenceValue", referenceValue);
            info.AddValue("SimVarCondition_comparison", comparison);
        }

        public string VarName
        {
            get { return varName; }
            set { varName = value; }
        }

        public SimVarType VarType
        {
            get { return varType; }
            set { varType = value; }
        }

        public SimVarComparisonType Comparison
        {
            get { return comparison; }
            set { comparison = value; }
        }

        public object ReferenceValue
        {
            get { return referenceValue; }
            set { referenceValue = value; }
        }

        public override string DisplayName
        {
            get { return "Check the value of a simulation variable"; }
        }

        public override string SummaryText
        {
            get
            {
                // The reference value is formatted by SimVarUtils, and the comparison is spelled
                // out in words, for example "Check if variable 'score' <comparison text> 10".
                string refString = SimVarUtils.ReferenceValueToString(referenceValue);
                return
                    string.Format("Check if variable '{0}' {1} {2}", varName, SimVarUtils.SimVarComparisonTypeToString(comparison, false), refString);
            }
        }

        /// <summary>
        /// Every failure path throws SimConditionException with shouldNotReevaluate set to true,
        /// telling callers not to retry this condition.
        /// </summary>
        protected override bool isConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena)
        {
            // Retrieve the var

            ISimVar simVar = scriptingArena.SimArena.GetSimVar(varName);
            if (simVar == null)
            {
                throw new SimConditionException(shouldNotReevaluate: true, errorText: "The variable '{0}' does not exist.", args: varName);
            }

            try
            {
                // The comparison itself, and any type checking, happens in the variable's
                // CompareToValue.
                return simVar.CompareToValue(comparison, referenceValue);
            }
            catch (SimVarTypeException)
            {
                string errorMsg = string.Format(
                    "The variable '{0}' is of type '{1}' which does not match the type of the value you are comparing it against",
                    varName, simVar.VarType);
                throw new SimConditionException(shouldNotReevaluate: true, errorText: errorMsg);
            }
            catch (Exception e)
            {
                string errorMsg = string.Format(
                    "An unexpected error occurred comparing variable '{0}' - the error was: {1}", varName, e.Message);
                // Wraps any other failure, keeping only the original message text, not the
                // original exception object.
                throw new SimConditionException(shouldNotReevaluate: true, errorText: errorMsg);
            }
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            SimVarCondition other = obj as SimVarCondition;
            if (other == null)
            {
                return false;
            }
            if (!base.Equals(obj))
            {
                return false;
            }
            if (!Equals(this.varName, other.varName))
            {
                return false;
            }
            if (!Equals(this.varType, other.varType))
            {
                return false;
            }
            // Equality here uses object.Equals on the boxed reference values, so values of
            // different numeric types, such as 1 and 1.0, are not equal.
            if (!Equals(this.referenceValue, other.referenceValue))
            {
                return false;
            }
            if (!Equals(this.comparison, other.comparison))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            result = 29 * result + (this.varName != null ? this.varName.GetHashCode() : 0);
            result = 29 * result + this.varType.GetHashCode();
            result = 29 * result + (this.referenceValue != null ? this.referenceValue.GetHashCode() : 0);
            result = 29 * result + this.comparison.GetHashCode();
            return result;
        }
    }
 
    /// <summary>
    /// Condition that checks whether a learner has answered a particular multiple choice question with a
    /// particular answer.
    /// </summary>
    [Serializable]
    public class QuestionAnswerCondition : SimConditionBase
    {
        private string questionId;
        /// <summary>
        /// The zero-based answer positions that satisfy the condition. A null or empty array means
        /// the condition asks whether no answer was given at all.
        /// </summary>
        private int[] matchedAnswerIndexes;

        public QuestionAnswerCondition()
        {
        }

        protected QuestionAnswerCondition(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RobotContactedCondition));
            questionId = info.GetString("QuestionAnswerCondition_questionId");
            matchedAnswerIndexes = (int[])info.GetValue("QuestionAnswerCondition_matchedAnswerIndexes", typeof(int[]));
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(RobotContactedCondition));
            info.AddValue("QuestionAnswerCondition_questionId", questionId);
            info.AddValue("QuestionAnswerCondition_matchedAnswerIndexes", matchedAnswerIndexes);
        }

        public string QuestionId
        {
            get { return questionId; }
            set { questionId = value; }
        }

        public int[] MatchedAnswerIndexes
        {
            get { return matchedAnswerIndexes; }
            set { matchedAnswerIndexes = value; }
        }

        public override string DisplayName
        {
            get { return "Check the answer given to a particular multiple choice question"; }
        }

        public override string SummaryText
        {
            get
            {
                string answerCondition = "had no answer submitted";
                if (matchedAnswerIndexes != null && matchedAnswerIndexes.Length == 1)
                {
                    // Answer indexes are shown one-based, so a stored index of 2 reads as "answer
                    // #3".
                    answerCondition = "was responded to with answer #" + (matchedAnswerIndexes[0] + 1);
                }
                if (matchedAnswerIndexes != null && matchedAnswerIndexes.Length > 1)
                {
                    string indexes = string.Join(", ", matchedAnswerIndexes.Select(i => string.Format("#{0}", (i+1))));
                    answerCondition = "was responded to with any of the answers #" + indexes;
                }
                return string.Format("Check if question with ID '{0}' {1}.", questionId, answerCondition);
            }
        }

        /// <summary>
        /// Works on a snapshot of all question responses, so responses submitted while this runs do
        /// not affect the result.
        /// </summary>
        protected override bool isConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena)
        {
            var questionResponses = scriptingArena.ExerciseState.GetQuestionResponsesSnapshot();
            if (matchedAnswerIndexes == null || matchedAnswerIndexes.Length == 0)
            {
                // If the answer indexes field is empty, the condition holds when the user has submitted no response to this question.
                return !questionResponses.Any(r => r.UserLogin == test_user && r.QuestionId == questionId);
            }
            // With a null test_user, a response from any user can match. Only the first selected
            // index of each response is tested, so with matchedAnswerIndexes {1, 3} a response
            // selecting [3, 0] matches, while one selecting [0, 3] does not.
            return questionResponses.Any(r =>
                                         (r.UserLogin == test_user || test_user == null)
                                         && r.QuestionId == questionId
                                         && matchedAnswerIndexes.Contains(r.MultiChoiceIndexesSelected[0]));
        }

        protected bool Equals(QuestionAnswerCondition other)
        {
            return base.Equals(other) && string.Equals(questionId, other.questionId) && Equals(matchedAnswerIndexes, other.matchedAnswerIndexes);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares exact runtime types, so a subclass instance never equals a base
            // QuestionAnswerCondition.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((QuestionAnswerCondition) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply-by-397 and XOR steps wrap around on overflow,
                // whatever the project's overflow checking setting.
                return ((base.GetHashCode()*397) ^ (questionId != null ? questionId.GetHashCode() : 0))*397 ^ (matchedAnswerIndexes != null ? matchedAnswerIndexes.GetHashCode() : 0);
            }
        }
    }

    [Serializable]
    public class RobotContactedCondition : SimConditionBase 
    {
        private string robotId;
        private string roleTitle;
        private CommunicationMedium communicationMedium;
        /// <summary>
        /// Optional keyword text. When it is null, empty or whitespace, no keyword check is made.
        /// </summary>
        private string requiredKeywords;

        public RobotContactedCondition()
            : base()
        {
            // A new condition matches contact over any medium until the editor narrows it.
            communicationMedium = CommunicationMedium.Any;
        }

        protected RobotContactedCondition(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RobotContactedCondition));
            robotId = info.GetString("RobotContactedCondition_robotId");
            roleTitle = info.GetString("RobotContactedCondition_roleTitle");
            communicationMedium = (CommunicationMedium) info.GetValue("RobotContactedCondition_communicationMedium",
                                                                      typeof (CommunicationMedium));
            requiredKeywords = info.GetString("RobotContactedCondition_requiredKeywords");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (RobotContactedCondition));
            info.AddValue("RobotContactedCondition_robotId", robotId);
            info.AddValue("RobotContactedCondition_roleTitle", roleTitle);
            info.AddValue("RobotContactedCondition_communicationMedium", communicationMedium);
            info.AddValue("RobotContactedCondition_requiredKeywords", requiredKeywords);
        }

        public string RobotId
        {
            get { return robotId; }
            set { robotId = value; }
        }

        public string RoleTitle
        {
            get { return roleTitle; }
            set { roleTitle = value; }
        }

        public CommunicationMedium CommunicationMedium
        {
            get { return communicationMedium; }
            set { communicationMedium = value; }
        }

        public string RequiredKeywords
        {
            get { return requiredKeywords; }
            set { requiredKeywords = value; }
        }

        public override string DisplayName
        {
            get { return "Check whether a person has contacted a particular robot"; }
        }

        public override string SummaryText
        {
            get
            {
                string mediumText = CommunicationMediumWrapper.GetDescription(communicationMedium);
                // An empty role title reads as "anyone". Otherwise it is prefixed with "a", so
                // "Nurse" gives "a Nurse".
                string roleText = string.IsNullOrEmpty(roleTitle) ? "anyone" : string.Format("a {0}", roleTitle);
                string summaryString = string.Format("Check if robot '{0}' was contacted by {1} via {2}", robotId,
                                                     roleText, mediumText);
                if (!string.IsNullOrWhiteSpace(requiredKeywords))
                {
                    summaryString += string.Format(" matching keywords '{0}'", requiredKeywords);
                }

                return summaryString;
            }
        }

        /// <summary>
        /// Both checks ask the simulation arena as a whole. Neither the test user nor the target
        /// users are consulted, so every user gets the same result. The keyword check does not take
        /// the robot id, so it matches keywords sent in any email or text message.
        /// </summary>
        protected override bool isConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena)
        {
            bool matched = scriptingArena.SimArena.HasRobotBeenContacted(robotId, roleTitle, communicationMedium);
            bool matchedKeywords = string.IsNullOrWhiteSpace(requiredKeywords) ||
                                   scriptingArena.SimArena.HasEmailOrTextBeenSentMatching(requiredKeywords);
            return matched && matchedKeywords;
        }

        /// <summary>
        /// Keeps the condition valid when a role is renamed. Only the Role zone type, with an exact
        /// match on the old title, changes roleTitle.
        /// </summary>
        public override void ApplyZoneTitleSubstitution(ScenarioEventZone zoneType, string oldZoneTitle, string newZoneTitle)
        {
            base.ApplyZoneTitleSubstitution(zoneType, oldZoneTitle, newZoneTitle);

            if (zoneType == ScenarioEventZone.Role && roleTitle == oldZoneTitle)
            {
                roleTitle = newZoneTitle;
            }
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            RobotContactedCondition other = obj as RobotContactedCondition;
            if (other == null)
            {
                return false;
            }
            if (!base.Equals(obj))
            {
                return false;
            }
            if (!Equals(this.robotId, other.robotId))
            {
                return false;
            }
            if (!Equals(this.roleTitle, other.roleTitle))
            {
                return false;
            }
            if (!Equals(this.communicationMedium, other.communicationMedium))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            result = 29 * result + (this.robotId != null ? this.robotId.GetHashCode() : 0);
            result = 29 * result + (this.roleTitle != null ? this.roleTitle.GetHashCode() : 0);
            result = 29 * result + this.communicationMedium.GetHashCode();
            return result;
        }
    }


    #region Base condition with app params

    /// <summary>
    /// Condition that requires app parameters.
    /// </summary>
    [Serializable]
    public abstract class SimConditionWithParams : SimConditionBase, IGuiEditableItem
    {
        /// <summary>
        /// Initialized at declaration so the collection is never null after default construction.
        /// GetHashCode dereferences it without a null check.
        /// </summary>
        protected AppParameterValues appParameterValues = new AppParameterValues();

        protected SimConditionWithParams()
        {
        }

        // IGuiEditableItem
        public object GetKeyForDisplay()
        {
            // Returns the abstract base type, so every subclass that inherits this method shares
            // one display key.
            return typeof(SimConditionWithParams);
        }

        protected SimConditionWithParams(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimConditionWithParams));
            // Replaces the default collection built by the field initializer with the saved one.
            appParameterValues = (AppParameterValues) info.GetValue("SimConditionWithParams_parameters", typeof(AppParameterValues));
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimConditionWithParams));
            info.AddValue("SimConditionWithParams_parameters", appParameterValues);
        }

        public AppParameterValues AppParametersValues
        {
            get { return appParameterValues; }
        }

        /// <summary>
        /// Passes through to the parameter collection, so it describes whatever parameters that
        /// collection knows about.
        /// </summary>
        public AppParameterInfo[] KnownParameters
        {
            get { return appParameterValues.KnownParameters; }
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            SimConditionWithParams other = obj as SimConditionWithParams;
            if (other == null)
            {
                return false;
            }
            if (!base.Equals(obj))
            {
                return false;
            }
            if (!Equals(this.appParameterValues, other.appParameterValues))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() + 29 * this.appParameterValues.GetHashCode();
        }
    }
    #endregion    
}

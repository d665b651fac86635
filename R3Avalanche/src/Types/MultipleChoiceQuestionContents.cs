/*
 * Holds a multiple-choice question: its text, its answer strings, the index of the correct answer
 * and a generated question id. The constructor and OnDeserialization both make sure the id is set.
 * Equals and GetHashCode include the id and the answers array reference. Two questions with the
 * same text and answers are therefore unequal unless they share the id and the same array
 * instance. Clone is a memberwise copy, so the clone shares the answers array with the original.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class MultipleChoiceQuestionContents : IScenarioEventContents, ICloneable, IDeserializationCallback
    {
        private string questionId;
        private string question;
        private string[] answers;
        private int correctAnswerIndex;

        public MultipleChoiceQuestionContents(string question, string[] answers, int correctAnswerIndex)
        {
            // A fresh id on each construction means two questions built from the same arguments
            // never compare equal.
            questionId = GuidUtils.NewShortGuidString();
            this.question = question;
            this.answers = answers;
            // The index is not checked against answers.Length, and answers may be null.
            this.correctAnswerIndex = correctAnswerIndex;
        }
/// <summary>
/// Stored data that had no id gets a new one on each load, so separate loads of that data do not
/// compare equal.
/// </summary>
public void OnDeserialization(object sender)
{
	//Serializers bypass field initialization
	if(questionId == null)
	{
		questionId = GuidUtils.NewShortGuidString();
	}
}

        public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
        {
            return Equals(obj);
        }

        public bool Equals(MultipleChoiceQuestionContents obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The static object.Equals on arrays compares references. A clone, which shares the
            // array, matches, but an array rebuilt with the same strings does not.
            return Equals(obj.questionId, questionId) && Equals(obj.question, question)
                   && Equals(obj.answers, answers) && obj.correctAnswerIndex == correctAnswerIndex;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != typeof (MultipleChoiceQuestionContents))
            {
                return false;
            }
            return Equals((MultipleChoiceQuestionContents) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = (questionId != null ? questionId.GetHashCode() : 0);
                result = (result*397) ^ (question != null ? question.GetHashCode() : 0);
                // The array's own GetHashCode is reference-based, which matches the reference
                // comparison in Equals.
                result = (result*397) ^ (answers != null ? answers.GetHashCode() : 0);
                result = (result*397) ^ correctAnswerIndex;
                return result;
            }
        }

        public string[] GetAllUsedContentIds()
        {
            return new string[0];
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {

        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
        {
            
        }

        public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
        {
            
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public string QuestionId
        {
            get { return questionId; }
            set { questionId = value; }
        }

        public string Question
        {
            get { return question; }
            set { question = value; }
        }

        public string[] Answers
        {
            get { return answers; }
            set { answers = value; }
        }

        public int CorrectAnswerIndex
        {
            get { return correctAnswerIndex; }
            set { correctAnswerIndex = value; }
        }

        public string Synopsis
        {
            // The short form passes the question through GetCappedString with a limit of 150.
            // LongSynopsis returns the full text.
            get { return question.GetCappedString(150); }
        }

        public string LongSynopsis
        {
            get { return question; }
        }

        /// <summary>
        /// The template has two placeholder answers, and index 0, "First answer", is marked
        /// correct.
        /// </summary>
        public static IScenarioEventContents CreateBlankQuestion()
        {
            return new
                MultipleChoiceQuestionContents("Please enter the question here.", new[]
                                                                                      {
                                                                                          "First answer", "Second answer"
                                                                                      }, 0);
        }
    }
}

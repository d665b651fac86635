/*
 * Records a participant's answer to a multiple-choice question, as the full question contents plus
 * the index of the chosen answer. Both are fixed at construction or restored by deserialization
 * after the base data. Synopsis and DetailsText look up answer text by position in
 * question.Answers. DetailsText also reports the correct answer when the question defines one.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A submission from a human participant that includes a question they answered.
    /// </summary>
    [Serializable]
    public class UserQuestionAnsweredSubmission : UserSubmissionBase, ISerializable
    {
        private MultipleChoiceQuestionContents question;
        /// <summary>
        /// A position in question.Answers rather than the answer text, so it only has meaning
        /// together with the stored question.
        /// </summary>
        private int selectedAnswerIndex;

        public UserQuestionAnsweredSubmission(string username, MultipleChoiceQuestionContents question, int selectedAnswerIndex) : base(username)
        {
            this.question = question;
            this.selectedAnswerIndex = selectedAnswerIndex;
        }

        #region Serialization
        protected UserQuestionAnsweredSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (UserQuestionAnsweredSubmission));
            question = (MultipleChoiceQuestionContents) info.GetValue("UserQuestionAnsweredSubmission_question", typeof (MultipleChoiceQuestionContents));
            selectedAnswerIndex = info.GetInt32("UserQuestionAnsweredSubmission_selectedAnswerIndex");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (UserQuestionAnsweredSubmission));
            info.AddValue("UserQuestionAnsweredSubmission_question", question);
            info.AddValue("UserQuestionAnsweredSubmission_selectedAnswerIndex", selectedAnswerIndex);
        }

        #endregion

        #region Properties

        public MultipleChoiceQuestionContents Question
        {
            get { return question; }
        }

        public int SelectedAnswerIndex
        {
            get { return selectedAnswerIndex; }
        }

        #endregion

        public override string IconNickname
        {
            get { return TimelineIconIds.UserAnswerQuestion; }
        }

        public override string Synopsis
        {
            get 
            { 
                // Example: Answers {"Yes","No"} with selectedAnswerIndex 1 gives "Answered: No".
                return string.Format("Answered: {0}", question.Answers[selectedAnswerIndex]);
            }
        }

        public override string DetailsText
        {
            get
            {
                // A negative CorrectAnswerIndex marks a question with no right answer; zero or
                // above is used as a second position into Answers. Example: selected 0 and correct
                // 1 on {"Yes","No"} give "Answered: Yes" and then "Correct answer was: No".
                if (question.CorrectAnswerIndex >= 0)
                {
                    return string.Format("Answered: {0}\nCorrect answer was: {1}", question.Answers[selectedAnswerIndex], question.Answers[question.CorrectAnswerIndex]);
                }
                return string.Format("Answered: {0}\nNo correct answer given", question.Answers[selectedAnswerIndex]);

            }
        }
    }
}

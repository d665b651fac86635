namespace R3.Avalanche.Types
{
    /// <summary>
    /// A list of the allowed icon nicknames for assessment items
    /// </summary>
    public static class TaskIconNicknames
    {
        /// <summary>
        /// Heading - display nothing
        /// </summary>
        public static string Heading = null;

        /// <summary>
        /// The assessment is incomplete
        /// </summary>
        public static string Incomplete = "Incomplete";

        /// <summary>
        /// The assessment is complete and successful
        /// </summary>
        public static string Complete = "Complete";

        /// <summary>
        /// The assessment is partially complete and successful
        /// </summary>
        public static string PartlyComplete = "PartlyComplete";

        /// <summary>
        /// show info but no completion status
        /// </summary>
        public static string InfoOnly = "InfoOnly";

        /// <summary>
        /// Unanswered multiple choice question
        /// </summary>
        public static string UnansweredQuestion = "UnansweredQuestion";

        /// <summary>
        /// Answered multiple choice question
        /// </summary>
        public static string AnsweredQuestion = "AnsweredQuestion";

        /// <summary>
        /// Answered multiple choice question with more than zero points
        /// </summary>
        public static string BigQuestionAnswered = "BigQuestionAnswered";
        
        /// <summary>
        /// Partly answered multiple choice question with more than zero points
        /// </summary>
        public static string BigQuestionPartAnswered = "BigQuestionPartAnswered";

        /// <summary>
        /// Unanswered multiple choice question with more than zero points
        /// </summary>
        public static string BigQuestionUnanswered = "BigQuestionUnanswered";
    }
}

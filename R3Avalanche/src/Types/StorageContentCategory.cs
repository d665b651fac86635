using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Serializable and numbered by position from Content = 0; adding a category anywhere but the
    /// end changes the stored number of every later one.
    /// </summary>
    [Serializable]
    public enum StorageContentCategory
    {
        /// <summary>
        /// File is a content that is... embedded into a scenarios. For example a video, image, media or any other content that can be attached to a scenario
        /// </summary>
        Content,

        /// <summary>
        /// File is a submission. However nature of submission is unknown at the moment
        /// </summary>
        Submission,

        /// <summary>
        /// File is a running session.
        /// </summary>
        ActiveSession,

        /// <summary>
        /// Defines a scenario main xml file that represents the story
        /// </summary>
        ScenarioStructure,

        /// <summary>
        /// Defines a scenario artifact that is not in practice availabel to players. 
        /// For example assessment guide, floor map, architectural drawings
        /// </summary>
        ScenarioAssessmentGuide,

        /// <summary>
        /// Defines a file that represents a session assessment that can play back an existing session. Currently it is done Using timeline XML
        /// </summary>
        SessionAssessment,

        // The names the database migrations give the categories above.
        CONTENT = Content,
        SUBMISSION = Submission,
        SESSION = ActiveSession,
        ScenarioAssessments = ScenarioAssessmentGuide,
        CONTENT_ASSESSMENT = SessionAssessment,
    }
}

/*
 * Defines string constants that name report field tokens for exercise details, participant counts,
 * and point-of-contact and exercise-director contact details. The class has no state or behavior,
 * and callers only read its constants. The Obsolete attribute makes any use of it raise a compiler
 * warning.
 */
namespace R3.Avalanche.Extensibility.Reporting.ContentElements {
    using System;

    /// <summary>
    /// Because these members are const, their values are compiled into any assembly that references
    /// them. A changed value here reaches dependent code only after that code is rebuilt.
    /// </summary>
    [Obsolete("Use a TemplateField or TemplateFieldGroup to define report field tokens.")]
    public class DebriefReportFields {
        /// <summary>
        /// Each value is the token text itself. Most values equal their member name, but not all,
        /// so match on the value rather than the member name.
        /// </summary>
        public const string ExerciseName = "ExerciseName";

        public const string FullExerciseName = "FullExerciseName";

        public const string ExerciseDate = "ExerciseDate";

        public const string ExerciseType = "ExerciseType";

        public const string ExerciseDuration = "ExerciseDuration";

        public const string ExerciseStartDate = "ExerciseStartDate";

        public const string ExerciseEndDate = "ExerciseEndDate";

        public const string ExerciseDateLong = "ExerciseDateLong";

        public const string ExerciseEndDateLong = "ExerciseEndDateLong";

        public const string ExerciseDates = "ExerciseDates";

        /// <summary>
        /// Here and in the next four constants, the member name differs from its value, which adds
        /// an "Exercise" prefix. For example, Sponsor yields "ExerciseSponsor".
        /// </summary>
        public const string Location = "ExerciseLocation";

        public const string Sponsor = "ExerciseSponsor";

        public const string Program = "ExerciseProgram";

        public const string Mission = "ExerciseMission";

        public const string Capabilities = "ExerciseCapabilities";

        public const string ScenarioType = "ScenarioType";

        public const string OrganizationName = "OrganizationName";

        public const string ProtectiveMarking = "ProtectiveMarking";

        /// <summary>
        /// These count fields hold only the token name as a string, not a number.
        /// </summary>
        public const string NumberOfPlayers = "NumberOfPlayers";

        public const string NumberOfControllers = "NumberOfControllers";

        public const string NumberOfEvaluators = "NumberOfEvaluators";

        public const string NumberOfFacilitators = "NumberOfFacilitators";

        public const string NumberOfObservers = "NumberOfObservers";

        public const string NumberOfVictimRolePlayers = "NumberOfVictimRolePlayers";

        /// <summary>
        /// Member names in this group have an underscore that the value leaves out. For example,
        /// PointOfContact_Title yields "PointOfContactTitle".
        /// </summary>
        public const string PointOfContact_Title = "PointOfContactTitle";

        public const string PointOfContact_Agency = "PointOfContactAgency";

        public const string PointOfContact_StreetAddress = "PointOfContactStreetAddress";

        public const string PointOfContact_City = "PointOfContactCity";

        public const string PointOfContact_State = "PointOfContactState";

        public const string PointOfContact_Zip = "PointOfContactZip";

        public const string PointOfContact_OfficeTelephone = "PointOfContactOfficeTelephone";

        public const string PointOfContact_CellTelephone = "PointOfContactCellTelephone";

        public const string PointOfContact_Email = "PointOfContactEmail";

        /// <summary>
        /// The director fields follow the same pattern. For example, ExerciseDirector_Email yields
        /// "ExerciseDirectorEmail".
        /// </summary>
        public const string ExerciseDirector_Title = "ExerciseDirectorTitle";

        public const string ExerciseDirector_Agency = "ExerciseDirectorAgency";

        public const string ExerciseDirector_StreetAddress = "ExerciseDirectorStreetAddress";

        public const string ExerciseDirector_City = "ExerciseDirectorCity";

        public const string ExerciseDirector_State = "ExerciseDirectorState";

        public const string ExerciseDirector_Zip = "ExerciseDirectorZip";

        public const string ExerciseDirector_OfficeTelephone = "ExerciseDirectorOfficeTelephone";

        public const string ExerciseDirector_CellTelephone = "ExerciseDirectorCellTelephone";

        public const string ExerciseDirector_Email = "ExerciseDirectorEmail";
    }
}

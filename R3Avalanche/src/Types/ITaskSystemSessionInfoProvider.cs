namespace R3.Avalanche.Types
{
    /// <summary>
    /// A truncated version of the ISessionMediator, exclusively for the use of the iPad booth GUI.
    /// </summary>
    public interface ITaskSystemSessionInfoProvider
    {
        /// <summary>
        /// All members are read-only; this provider gives no way to change the session.
        /// </summary>
        SessionCompetencies Competencies { get; }
        SessionHistory History { get; }
        SessionMarkings Markings { get; }
        IParticipantList Participants { get; }
        IRoleAssignments RoleAssignments { get; }
    }
}

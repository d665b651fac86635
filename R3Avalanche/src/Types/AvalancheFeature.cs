namespace R3.Avalanche.Types
{
    /// <summary>
    /// Streams the client download from the server
    /// </summary>
    public delegate RemoteFile AvalancheClientDownloadStreamer();

    /// <summary>
    /// Features of the product that can be enabled
    /// </summary>
    public enum AvalancheFeature
    {
        /// <summary>
        /// Values are numbered from zero by position, so add new features at the end to keep stored
        /// values meaning the same.
        /// </summary>
        Standalone,
        Server,
        Client,
        GroupParticipants,
        EditingGroupSessions,
        ComplianceModule,
        DesignerModule,
        AdvancedDesignerModule,
        DebriefModule,
        ReportingModule,
        FacilitatorControlPanel,
        BlueBoxModule,
        SupportsFunctionalExercises,
        SupportsTabletopExercises,
        ReviewModule,
        AdvancedReviewModule,
        PlayerModule
    }
}

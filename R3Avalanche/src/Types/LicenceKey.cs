/*
 * Names the fields a licence can carry, such as modules, seat and size limits, product and release
 * type, installation and company data, the end of maintenance and the storage quota. The members
 * take implicit values counting up from zero in declaration order, so inserting a member shifts
 * the value of every member after it.
 */
namespace R3.Avalanche.Types
{
	public enum LicenceKey
	{
		CompanyName,
		NumberOfSeats,
		MaxGroupSize,
		PlayerModule,
        DesignerModule,
        ReviewModule,
        ComplianceModule,
        Standalone,
		Server,
		Client,
		EditingGroupSessions,
		FacilitatorControlPanel,
		DebriefModule,
        ReportingModule,
        BlueBoxModule,
		GroupParticipants,
		FunctionalExercises,
		TabletopExercises,
		InstallationId,
        ProductType,
        ReleaseType,
        MaxScenarioDurationInMinutes,
        MaxScenariosInLibrary,
        MaxUserAccounts,
        MaxScenarioDesignerAccounts,
        MaxConcurrentScenarioDesigners,
        MaxInjectsPerScenario,
        DemoType,
        MaintenanceUntil,
        DepartmentName,
        LicenseKey,
        CloudStorageQuotaInMBytes
	}
}

namespace R3.Avalanche.Store.NH
{
    /// <summary>
    /// NotSet comes first, so it is the default value of an unassigned field.
    /// </summary>
    public enum ScenarioPermissionValue
    {
		/// <summary>
		/// Permission level has not been initially set.
		/// </summary>
        NotSet,
        /// <summary>
        /// Permission level is allowed.
        /// </summary>
        Allowed,
        /// <summary>
        /// Permission level is denied.
        /// </summary>
        Denied
    }
}

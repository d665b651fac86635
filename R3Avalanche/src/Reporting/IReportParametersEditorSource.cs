namespace R3.Avalanche.Reporting
{
    /// <summary>
    /// A way of supplying report parameter editors to the client.
    /// </summary>
    public interface IReportParametersEditorSource
    {
        /// <summary>
        /// Returns the parameter editor for the named report
        /// </summary>
        IReportParametersEditor GetEditorForReport(string reportName);
    }
}

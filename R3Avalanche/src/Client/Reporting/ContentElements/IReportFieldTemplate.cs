namespace R3.Avalanche.Client.Reporting.ContentElements
{
    /// <summary>
    /// Describes a handlable field for a report
    /// </summary>
    public interface IReportFieldTemplate
    {
        /// <summary>
        /// Names the document placeholder this template fills.
        /// </summary>
        string FieldName { get; }

        string Description { get; }
    }
}

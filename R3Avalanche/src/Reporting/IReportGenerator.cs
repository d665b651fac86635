using System.Diagnostics.CodeAnalysis;
using R3.Avalanche.Client;
using R3.Avalanche.Types;

namespace R3.Avalanche.Reporting
{
    /// <summary>
    /// Specialisation interface for a class that is responsible for generating a report output
    /// based on avalanche data sources.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Usage is self-evident.")]
    public interface IReportGenerator
    {
        /// <summary>
        /// The specs list what Parameters must hold, and a spec with Optional false needs a value.
        /// </summary>
        IReportParameterSpec[] ParameterSpecs { get; }
        IReportParameters Parameters { get; set; }

        void SetRequiredServices(IClientServices clientServices);
        void PrepareReport();
        AvalancheReport GenerateReport();
    }

    /// <summary>
    /// A way of supplying report generators to the client.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Structured organisationally.")]
    public interface IReportGeneratorSource
    {
        string[] GetAvailableReportNames();
        string GetDescriptionForReport(string reportName);
        ReportIcon GetIconForReport(string reportName);
        /// <summary>
        /// The names from GetAvailableReportNames are the keys for the description, icon and
        /// generator lookups.
        /// </summary>
        IReportGenerator GetGeneratorForReport(string reportName);
    }

    /// <summary>
    /// The visual icon to show in the UI to best represent the reports functionality
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-explanatory")]
    public enum ReportIcon
    {
        Text,
        PieChart,
        BarChart
    }
}

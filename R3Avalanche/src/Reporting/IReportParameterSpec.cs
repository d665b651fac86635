using System.Diagnostics.CodeAnalysis;

namespace R3.Avalanche.Reporting
{
    /// <summary>
    /// A complete specification of a single parameter - consists of a name, its type, and
    /// whether it is optional or not.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident.")]
    public interface IReportParameterSpec
    {
        /// <summary>
        /// ParamName is the key used with IReportParameters.
        /// </summary>
        string ParamName { get; }
        ReportParameterType ParamType { get; }
        bool Optional { get; }
    }
}

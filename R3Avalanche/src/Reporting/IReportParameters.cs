using System;
using System.Diagnostics.CodeAnalysis;
using R3.Avalanche.Client;
using R3.Avalanche.Types;

namespace R3.Avalanche.Reporting
{
    /// <summary>
    /// This interface represents a collection of parameter settings of a variety of types.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident.")]
    public interface IReportParameters
    {
        /// <summary>
        /// Values are stored as plain objects, so the reader must cast to the type implied by the
        /// matching spec's ParamType.
        /// </summary>
        void SetParameterValue(string paramName, object value);
        object GetParameterValue(string paramName);
        /// <summary>
        /// Use ContainsParameter to find out whether a name is set, instead of testing what
        /// GetParameterValue returns.
        /// </summary>
        void ClearParameter(string paramName);
        bool ContainsParameter(string paramName);
    }

    /// <summary>
    /// A visual, seamless block of controls that together allow a set of required
    /// <see cref="IReportParameters"/> to be auto-filled or otherwise specified to define
    /// configuration options for an <see cref="IReportGenerator"/>
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident.")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1200:UsingDirectivesMustBePlacedWithinNamespace", Justification = "Generated dialog class.")]
    public interface IReportParametersEditor : IGuiControl
    {
        void InitEditor(IClientSystem clientSystem);
        void ApplySettingsTo(IReportParameters target);
        /// <summary>
        /// errorMessage is an out parameter, so it is assigned on every return, including when the
        /// parameters are valid.
        /// </summary>
        bool CheckParametersValid(out string errorMessage);
    }

    /// <summary>
    /// Type of parameter. Each generator that supports given types will supply zero or more different
    /// kinds of <see cref="IReportParameterSpec"/> for each.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Documented where applicable.")]
    public enum ReportParameterType
    {
        /// <summary>
        /// Each Single and Group pair separates one value from several values of the same kind.
        /// </summary>
        ScenarioNameSingle,
        ScenarioNameGroup,
        UserNameSingle,
        UserNameGroup,
        ExactDate,
        DateRange,
        SessionId,
        CompetencyGroup
    }
}

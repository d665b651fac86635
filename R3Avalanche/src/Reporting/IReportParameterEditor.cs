using System.Diagnostics.CodeAnalysis;
using R3.Avalanche.Client;
using R3.Avalanche.Types;

namespace R3.Avalanche.Reporting
{
    /// <summary>
    /// Each implementation must manage an input panel, an editor on the UI thread, to supply
    /// parameters to an instance of an <see cref="IReportGenerator"/>. Each report generator has
    /// a custom list of parameters that it requires, whether such a UI is displayed or capable of
    /// initialisation from existing parameters.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1200:UsingDirectivesMustBePlacedWithinNamespace", Justification = "Generated design interface csharp file.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident.")]
    public interface IReportParameterEditor
    {
        /// <summary>
        /// The implementation can use the supplied client system to infer context and set
        /// initial values on the UI.
        /// </summary>
        void InitEditor(IClientSystem clientSystem);

        /// <summary>
        /// Implementation must update the provided parameter collection to include all the
        /// parameters it has collected from the UI. Valid parameter types and names are indicated
        /// by the <see cref="IReportParameterSpec"/> instances that should be provided by the
        /// associated <see cref="IReportGenerator"/>
        /// </summary>
        void ApplySettingsTo(IReportParameters target);

        /// <summary>
        /// The implementation should consult its knowledge of the backing "server information"
        /// provider to ascertain if any UI components require locking.
        /// </summary>
        void NotifyNetworkStatusChanged();
    }
}

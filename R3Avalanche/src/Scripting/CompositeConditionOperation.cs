using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using R3.Avalanche.Types;

namespace R3.Avalanche.Scripting
{
    /// <summary>
    /// Defines the way in which the list of sub conditions will be networked together using boolean 
    /// logic, where each condition could be thought of as publishing a boolean result of it's 
    /// evaluation to a stack of scalars, awaiting combination using this operation
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident.")]
    public enum CompositeConditionOperation
    {
        /// <summary>
        /// And is zero and so is the default. Folded pairwise, Xor is true when an odd number of
        /// results are true, so three trues give true.
        /// </summary>
        And,
        Or,
        Xor
    }
}

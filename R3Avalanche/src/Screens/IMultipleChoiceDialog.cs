using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace R3.Avalanche.Screens
{
    /// <summary>
    /// An avalanche UI-thread modal control that presents the user with a question, supplied by the caller, with a list
    /// of possible responses, again supplied by the caller. When closed, the properties of this dialog can be queries to
    /// ascertain which option was selected by the user.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident.")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1200:UsingDirectivesMustBePlacedWithinNamespace", Justification = "Generated dialog class.")]
    public interface IMultipleChoiceDialog
    {
        /// <summary>
        /// Read Result only after the dialog closes, because the choice is made then.
        /// </summary>
        int Result { get; }
        /// <summary>
        /// Set Options, QuestionText and Title before the dialog is shown.
        /// </summary>
        List<string> Options { get; set; }
        string QuestionText { get; set; }
        string Title { get; set; }
    }
}

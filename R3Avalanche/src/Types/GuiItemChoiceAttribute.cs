using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The text shown for an enum member where the user picks one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class GuiItemChoiceAttribute : Attribute
    {
        public string Description { get; set; }
    }
}

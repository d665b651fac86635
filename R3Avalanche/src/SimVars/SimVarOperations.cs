namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// How a boolean sim variable is displayed
    /// </summary>
    public enum SVBoolDisplayStyle
    {
        /// <summary>
        /// YesNo is zero and so is the default display style.
        /// </summary>
        YesNo,
        TrueFalse
    }

    /// <summary>
    /// Operations on a boolean sim variable
    /// </summary>
    public enum SVBoolOperation
    {
        /// <summary>
        /// Bool and string variables allow only Set, while Add and Subtract exist only for numbers
        /// and time spans.
        /// </summary>
        Set
    }

    /// <summary>
    /// Operations on a numeric sim variable
    /// </summary>
    public enum SVNumOperation
    {
        Set,
        Add,
        Subtract
    }

    /// <summary>
    /// Operations on a string sim variable
    /// </summary>
    public enum SVStringOperation
    {
        Set
    }

    /// <summary>
    /// Operations on a time span sim variable
    /// </summary>
    public enum SVTimeSpanOperation
    {
        Set,
        Add,
        Subtract
    }

    /// <summary>
    /// The unit of a time span range
    /// </summary>
    public enum TimeSpanRange
    {
        Days,
        Hours,
        Mins,
        Secs
    }
}

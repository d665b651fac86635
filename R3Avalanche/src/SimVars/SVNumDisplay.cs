namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Shows a number variable with the decimal places of the variable.
    /// </summary>
    public class SVNumDisplay : SVDisplayBase
    {
        public SVNumDisplay(SimVarNum numVar) : base(numVar)
        {
        }
    }
}

/*
 * Value types a sim variable can hold: number, boolean, string, or TimeSpan.
 */
namespace R3.Avalanche.Types
{
    public enum SimVarType
    {
        Number,

        Boolean,

        String,

        TimeSpan
    }
}

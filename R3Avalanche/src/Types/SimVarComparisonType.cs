/*
 * Comparison operators for sim variables, from LessThan (0) to NotEqualTo (5).
 */
namespace R3.Avalanche.Types
{
    public enum SimVarComparisonType
    {
        LessThan,
        LessOrEqual,
        EqualTo,
        GreaterOrEqual,
        GreaterThan,
        NotEqualTo,
    }
}

/*
 * Whether variables were added or changed.
 */
namespace R3.Avalanche.Types
{
    public enum VariableManagerEventType
    {
        VariablesAdded,

        VariablesChanged,
    }
}

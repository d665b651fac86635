/*
 * Internal firewall operation: add or remove a rule.
 */
namespace R3.Avalanche.Utils
{
    internal enum FirewallActionType
    {
        AddRule,

        RemoveRule,
    }
}

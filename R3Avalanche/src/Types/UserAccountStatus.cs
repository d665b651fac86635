/*
 * User account status: Active (0, the default) or InActive.
 */
namespace R3.Avalanche.Types
{
    public enum UserAccountStatus
    {
        Active,

        InActive,
    }
}

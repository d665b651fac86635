/*
 * Win32 registry value-type codes: REG_SZ is 1 and REG_DWORD is 4.
 */
namespace R3.Avalanche.Utils
{
    public enum RegValueTypes
    {
        REG_DWORD = 4,
        REG_SZ = 1
    }
}

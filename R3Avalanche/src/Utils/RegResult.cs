/*
 * Registry key creation outcome, matching the Win32 created-new (1) and opened-existing (2) codes.
 */
namespace R3.Avalanche.Utils
{
    public enum RegResult
    {
        CreatedNewKey = 0x00000001,
        OpenedExistingKey = 0x00000002
    }
}

/*
 * Access level for a shared object; ReadWrite is the zero default.
 */
namespace ObjectSynchronization
{
    public enum SharedAccessProtection
    {
        ReadWrite = 0,
        ReadOnly = 1
    }
}

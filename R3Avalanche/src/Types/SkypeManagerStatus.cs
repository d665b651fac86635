/*
 * States of this manager: unavailable, idle, establishing, established, or failed.
 */
namespace R3.Avalanche.Types
{
    public enum SkypeManagerStatus
    {
        NotAvailable,

        Idle,

        Establishing,

        Established,

        EstablishFailed
    }
}

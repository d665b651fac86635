/*
 * Whether a session is created new or resumed.
 */
namespace R3.Avalanche.Types
{
    public enum SessionCreationType
    {
        New,

        Resume,
    }
}

/*
 * Named states in the life cycle of a cloud service, from Initialising through Running to Aborted.
 */
namespace R3.Avalanche.Cloud
{
    public enum CloudServiceState
    {
        Initialising,
        Starting,
        CustomInitialisation,
        Running,
        Stopping,
        Disposed,
        Initialized,
        Terminated,
        Aborted
    }
}

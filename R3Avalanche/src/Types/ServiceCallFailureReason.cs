/*
 * Reasons a service call failed: service not found, network failure, or invalid client id.
 */
namespace R3.Avalanche.Types
{
    public enum ServiceCallFailureReason
    {
        ServiceNotFound,

        NetworkFailure,

        InvalidClientIdOnLookup,
    }
}

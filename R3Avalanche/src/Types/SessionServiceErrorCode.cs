/*
 * Error codes of the session service. SessionIsClosing, not UnspecifiedError, is value 0 and so
 * the default of an unset field.
 */
namespace R3.Avalanche.Types
{
    public enum SessionServiceErrorCode
    {
        SessionIsClosing,

        UnspecifiedError,

        PauseFailed,

        SessionIsPaused,

        SessionIsClosed,

        SessionIsAlreadyPaused,

        SessionBeingReviewed,

        StateAssertionFailed,

        SessionIsEndingSoon,

        NotEnrolled,
    }
}

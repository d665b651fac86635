/*
 * Fourteen kinds of simulation warning entry. Besides errors, they include ordinary outcomes such
 * as SessionEndedNormally, FinalNotesRequested and FacilitatorAction, so not every member marks a
 * failure.
 */
namespace R3.Avalanche.Types
{
    public enum SimulationWarningType
    {
        ScriptError,

        ParticipantMediaError,

        UploadError,

        ParticipantConnectionError,

        ParticipantLeavingEarlyError,

        ServerFailureError,

        ParticipantRejoinWarning,

        SessionEndedNormally,

        SessionEndedPrematurely,

        ClientNetworkError,

        StorageError,

        FinalNotesRequested,

        FacilitatorAction,

        SessionResumeAfterPause,
    }
}

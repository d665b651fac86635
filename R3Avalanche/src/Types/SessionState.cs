/*
 * Serializable flag set of session states, each a distinct bit from 0x01 to 0x2000, so states
 * combine; for example, Playing | EndingSoon = 0x88.
 */
using System;

namespace R3.Avalanche.Types
{
    [Flags]
    [Serializable]
    public enum SessionState
    {
        PreparingForRejoin = 0x01,
        Enrolments = 0x02,

        AwaitStart = 0x04,
        Playing = 0x08,
        Paused = 0x10,
        Interrupted = 0x20,
        AwaitResume = 0x40,
        EndingSoon = 0x80,
        Uploading= 0x100,
        Closed = 0x200,
        BeingAssessed = 0x400,
        BeingDebriefed = 0x800,
        Voided = 0x1000,
        Finalizing = 0x2000,

        // The names the session store gives the states of its locks.
        CLOSED = Closed,
        /// <summary>
        /// Each alias shares its target's value, for example ATTENDING == BeingDebriefed (0x800),
        /// so a test cannot tell the two names apart.
        /// </summary>
        ATTENDING = BeingDebriefed,
        ASSESSING = BeingAssessed
    }
}

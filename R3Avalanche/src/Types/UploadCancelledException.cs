/*
 * Plain exception type; UploadToken.NotifyFinishCancelled stores a new one as FailureReason to
 * mark a cancelled upload.
 */
using System;

namespace R3.Avalanche.Types
{
    public class UploadCancelledException : Exception
    {
        public UploadCancelledException()
        { }

        public UploadCancelledException(string message) : base(message)
        { }
    }
}

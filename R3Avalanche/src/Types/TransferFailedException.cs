/*
 * Serializable exception carrying a TransferFailureType, so handlers can branch on the kind of
 * failure as well as on the message.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class TransferFailedException : Exception
    {
        public TransferFailureType FailureType { get; set; }

        public TransferFailedException()
        {
            // Without arguments, the failure type defaults to General; the other public
            // constructors take it explicitly.
            FailureType = TransferFailureType.General;
        }

        public TransferFailedException(string message, TransferFailureType failureType)
            : base(message)
        {
            FailureType = failureType;
        }

        public TransferFailedException(string message, TransferFailureType failureType, Exception innerException)
            : base(message, innerException)
        {
            FailureType = failureType;
        }

        protected TransferFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

/*
 * Two exception types with no behaviour of their own: the first offers the standard message and
 * inner-exception constructors, and the second always carries a fixed timeout message.
 */
using System;

namespace R3.Avalanche.Types
{
    public class BlockingQueueInterruptedException : Exception
    {
        public BlockingQueueInterruptedException(){}
        public BlockingQueueInterruptedException(string message) : base(message) { }
        public BlockingQueueInterruptedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class QueueTimeoutException : Exception
    {
        public QueueTimeoutException() : base("Queue method timed out on wait.") { }
    }
}

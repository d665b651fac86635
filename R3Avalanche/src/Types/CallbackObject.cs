/*
 * Carries the outcome of an asynchronous call that may cross a remoting boundary. The other side
 * calls Succeed or Failed, which stores the result or exception, queues the matching callback
 * through ThreadPoolInvoker, and then sets the outcome flag. The object acts as sponsor of its own
 * lease, so remoting keeps renewing it while no outcome has been set.
 */
using System;
using System.Runtime.Remoting.Lifetime;

namespace R3.Avalanche.Types
{
    public sealed class CallbackObject<T> : SponsoredMarshalByRefObject, ISponsor
    {
        public Exception FailedException { get; private set; }
        public T Value { get; private set; }

        public bool IsSuccess { get; private set; }
        public bool IsFailed { get; private set; }
        public bool IsComplete { get { return IsSuccess || IsFailed; } }

        private readonly Action<T> OnSuccess;
        private readonly Action<Exception> OnFailure;
        
        public CallbackObject(Action<T> onSuccess, Action<Exception> onFailure)
        {
            OnSuccess = onSuccess;
            OnFailure = onFailure;
            Sponsor = this; // so it does not timeout
        }

        /// <summary>
        /// Lease sponsor callback: once complete, returning zero adds no time and lets the lease
        /// lapse; until then each renewal request grants five more minutes.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            if (IsComplete)
                return TimeSpan.Zero;
            return TimeSpan.FromMinutes(5);
        }

        public void Succeed(T returnValue)
        {
            Value = returnValue;
            ThreadPoolInvoker.Queue(() =>
            {
                if (OnSuccess != null)
                    OnSuccess(returnValue);
            });
            IsSuccess = true;
        }

        public void Failed(Exception exception)
        {
            FailedException = exception;
            ThreadPoolInvoker.Queue(() =>
            {
                if (OnFailure != null)
                    OnFailure(exception);
            });
            IsFailed = true;
        }
    }
}

/*
 * Declares the shared state of a phone handset: own contact, current call, handset state, pause
 * and closing flags, a queue of pending fake incoming calls, and events that report state,
 * attention, idle, pause and fake-call summary changes.
 */
using System.Collections.Generic;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    public interface IPhoneHandsetModel
    {
        event PhoneHandsetChangeEventHandler OnStateChange;
        ICommunicationContact Me { get; set; }
        IPhoneCall CurrentCall { get; set; }
        PhoneHandsetState State { get; set; }
        CallDetails CurrentCallDetails { get; }
        bool Paused { get; set; }
        bool Closing { get; set; }
        Queue<FakeCallDetails> PendingIncomingFakeCalls { get; }
        /// <summary>
        /// StateLock is a plain object that callers can lock on; Queue&lt;T&gt; is not thread-safe,
        /// so the pending fake-call queue needs such a lock when several threads share it.
        /// </summary>
        object StateLock { get; }

        void FireFakePhoneCallSummaryReady(string title, string summary);

        event NoArgsDelegate OnPhoneHandsetRequiresAttention;

        event BoolArgDelegate OnPhoneIdleChanged;
        event BoolArgDelegate OnPhonePausedChanged;
        event CallSummaryHandler OnFakePhoneCallSummaryReady;
    }
}

/*
 * Declares a chat conversation holder that sends messages, exposes its history, raises
 * OnIncomingChatMessage and is released through Dispose.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface IMessagingConferencingManager
    {
        event Action<InstantMessageDetails> OnIncomingChatMessage;
        void SendMessage(string message);
        InstantMessagingChatHistory Conversation { get; }
        void Dispose();
        /// <summary>
        /// Takes the same InstantMessageDetails type that OnIncomingChatMessage delivers.
        /// </summary>
        void NotifyIncomingMessage(InstantMessageDetails message);
    }
}

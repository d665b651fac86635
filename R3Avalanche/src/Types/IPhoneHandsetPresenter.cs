/*
 * Declares the presenter that drives a phone handset. It receives microphone data as an
 * IMicDataSink and gets its GUI-thread invoker and audio facilities through write-only setters. It
 * exposes actions for real calls (call, answer, hang up), pause and unpause, and handlers for the
 * stages of fake incoming and outgoing calls.
 */
using System.ComponentModel;
using R3.Avalanche.Client;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    public interface IPhoneHandsetPresenter : IMicDataSink
    {
        event PhoneStateChangedEventHandler OnPhoneStateChanged;
        /// <summary>
        /// Write-only setters: the presenter is handed its ISynchronizeInvoke and IAudioFacilities
        /// from outside and offers no way to read them back.
        /// </summary>
        ISynchronizeInvoke GuiInvokeSyncObject { set; }
        IAudioFacilities AudioFacilities { set; }
        IConversationPlayController ConversationController { get; }

        /// <summary>
        /// These three members use the same greeting type and start and end content ids that
        /// IRobotManagement.UpdateRobotGreetings takes.
        /// </summary>
        ChangeRobotGreetingEffectType RobotGreetingType { get; set; }
        string RobotStartContentId { get; set; }

        string RobotEndContentId { get; set; }

        SoundURI DefaultHelloGreeting { get; }

        SoundURI DefaultGoodbyeGreeting { get; }


        void ReceiveFakeIncomingPhoneCall(ScenarioEvent phoneInject, bool usesConversationPlan);
        void Call(ICommunicationContact contact);
        void Answer();
        void HangUp(bool isForcedExit);
        void Pause();
        void Unpause();
        void HandleIHangUpFakeIncomingCall();
        void HandleFakeIncomingPhoneCallFinished();
        void HandleFakeOutgoingPhoneCallStarted();
        void HandleFakeOutgoingPhoneCallFinished();
    }


   /// <summary>
   /// Exposes a PhoneHandsetChangeEventHandler, the delegate type of
   /// IPhoneHandsetModel.OnStateChange, so the view's handler can be subscribed to a model.
   /// </summary>
   public interface IPhoneHandsetView
    {
        PhoneHandsetChangeEventHandler HandlePhoneHandsetChange { get; }
    }
}

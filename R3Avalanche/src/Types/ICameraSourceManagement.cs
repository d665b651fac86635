/*
 * The WCF contract for managing which subscriber logins receive each camera source login.
 * Subscribers can be added, removed or replaced per source, singly or as arrays, moved between
 * sources, and queried in both directions. It also clears every subscription, toggles group chat
 * and sets a spotlight login. BeginCameraUpdate and EndCameraUpdate bracket a batch of changes.
 */
using System.ServiceModel;

namespace R3.Avalanche.Types
{

    [ServiceContract]
    public interface ICameraSourceManagement
    {
        string[] CameraSourcesLogins { [OperationContract]get; }

        [OperationContract]
        void AddCameraSubscribers(string sourceLogin, string[] newSubscriberLogins);

        [OperationContract]
        void RemoveCameraSubscribers(string sourceLogin, string[] existingSubscriberLogins);

        [OperationContract]
        void SetCameraSubscribers(string sourceLogin, string[] newSubscriberLogins);

        [OperationContract]
        void AddCameraSubscriber(string sourceLogin, string newSubscriberLogin);

        [OperationContract]
        void RemoveCameraSubscriber(string sourceLogin, string existingSubscriberLogin);

        [OperationContract]
        void MoveCameraSubscriber(string subscriberLogin, string fromSourceLogin, string toSourceLogin);

        [OperationContract]
        string[] GetCameraSubscribers(string sourceLogin);

        /// <summary>
        /// Returns an array although one subscriber is passed, so the signature allows more than
        /// one source per subscriber.
        /// </summary>
        [OperationContract]
        string[] GetCameraSourceForSubscriber(string subscriber);

        [OperationContract]
        void ClearAllCameraSubscriptions();

        [OperationContract]
        void BeginCameraUpdate();

        [OperationContract]
        void EndCameraUpdate();

        [OperationContract]
        void ToggleGroupChat(bool enabled);

        [OperationContract]
        void SetCameraSpotlight(string login);
    }
}

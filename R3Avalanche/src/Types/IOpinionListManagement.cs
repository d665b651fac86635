using System.ServiceModel;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The opinion list management interface is implemented by the OpinionListManager, and provides the
    /// service interface for managing the opinion list within the current simulation 
    /// </summary>
    [ServiceContract]
    public interface IOpinionListManagement
    {
        /// <summary>Return the logins of all the people with opinions on the opinion list</summary>
        string[] LoginsWithOpinions { [OperationContract] get; }

        /// <summary>Add a person to the opinion list if they are not already there. If they are already there,
        /// leave their existing discussion topic unless replaceTopic is true</summary>
        [OperationContract] void AddTalkerToList(string talkerLogin, string discussionTopic, bool replaceTopic);

        /// <summary>Remove a person from the opinion list if they are on it, otherwise do nothing</summary>
        [OperationContract] void RemoveTalkerFromList(string talkerLogin);

        /// <summary>Clear the entire list of opinions</summary>
        [OperationContract] void ClearOpinionList();
    }
}

/*
 * Declares one WCF query that asks whether a sent email or text matches the given keywords.
 */
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface ICommunicationsManagement
    {
        [OperationContract]
        bool HasEmailOrTextBeenSentMatching(string requiredKeywords);
    }
}

/*
 * Declares a WCF service contract that maps person logins to location names, and a second
 * interface that adds an event stream.
 */
using System.ServiceModel;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Every member carries OperationContract without IsOneWay, so WCF exposes all four as
    /// request-reply operations.
    /// </summary>
    [ServiceContract]
    public interface ILocationManagement
    {
        [OperationContract]
        void SetLocationForPerson(string login, string locationName);

        [OperationContract]
        string GetLocationForPerson(string login);

        [OperationContract]
        string[] GetPeopleInLocation(string locationName);

        [OperationContract]
        Dictionary<string, string> GetPeopleLocations();
    }


    /// <summary>
    /// Has no ServiceContract attribute of its own; it adds the LocationEvents event on top of the
    /// four service operations.
    /// </summary>
    public interface ILocationManager : ILocationManagement
    {
        event LocationManagerEventHandler LocationEvents;
    }
}

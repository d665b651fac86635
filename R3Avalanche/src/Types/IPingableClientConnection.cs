using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    //this interface adds custom behaviour to a connection
    //that implements the IPingableService service contract

    public interface IPingableClientConnection
    {
        //pings the service, telling it the action so it can keep
        //track of it. If the ping fails, the system will trigger an alert
        //and recovery procedures
        void ConnectionPingForAction(string action);
    }
}

using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
    /// <summary>
    /// The timeline zones whose tracks belong to one participant; such a track's title is the
    /// participant's login.
    /// </summary>
    public static class UserAssignedZoneTypes
    {
        public const ScenarioEventZone Login = ScenarioEventZone.Person;
    }
}

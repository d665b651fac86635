/*
 * Extends IAwareList<RobotSummary> with lookups by robot id, id and description arrays, and an
 * array copy.
 */
namespace R3.Avalanche.Types
{
    public interface IRobotList : IAwareList<RobotSummary>
    {
        bool ContainsRobot(string robotId);
        string[] GetRobotsIdsInvolved();
        string[] GetRobotsInvolvedDescriptions();
        RobotSummary[] ToArray();
        RobotSummary GetRobotDetails(string robotId);
    }
}

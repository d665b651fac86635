/*
 * Pairs a fixed group name, taken from the constructor argument, with a mutable participant set.
 */
using R3.Avalanche.Utils;


namespace R3.Avalanche.Types
{
    public class GroupData
    {
        public Set<string> Participants = new Set<string>();
        public readonly string GroupName;
        public GroupData(string roomName)
        {
            GroupName = roomName;
        }
    }
}

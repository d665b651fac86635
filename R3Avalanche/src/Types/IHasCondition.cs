/*
 * Declares one read-write ISimCondition property for items that carry a condition.
 */
namespace R3.Avalanche.Types
{
    public interface IHasCondition
    {
        ISimCondition Condition
        {
            get;
            set;
        }
    }
}

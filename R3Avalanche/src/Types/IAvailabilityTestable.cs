/*
 * A single-method contract for components that can run an availability test.
 */
namespace R3.Avalanche.Types
{
    public interface IAvailabilityTestable
    {
        void TestAvailability();
    }
}

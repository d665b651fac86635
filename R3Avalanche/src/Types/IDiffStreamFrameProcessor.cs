/*
 * Declares a handler that takes diff stream frames one at a time, for any T that implements
 * IDiffValueType.
 */
using ObjectSynchronization;

namespace R3.Avalanche.Types
{
    public interface IDiffStreamFrameProcessor<T> where T : IDiffValueType
    {
        void ProcessFrame(DiffStreamFrame<T> frame);
    }
}

/*
 * A command executed on behalf of an executor id that exposes a failure message.
 */
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    public interface IAvCommand
    {
        void Execute(string executorId);

        string FailureMessage { get; }
    }
}

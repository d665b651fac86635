/*
 * Callback for a timeline request, given the executor id and the arguments.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    public delegate void TimelineRequestHandler(string executorId, TimelineRequestArgs args);
}

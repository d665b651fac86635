using R3.Avalanche.Apps;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types {

    /// <summary>
    /// A communication interface with tools which are helpful in studying the behavior of the client-OS system
    /// </summary>
    public interface ISimulationCapabilities : ICommunicationHub {

        /// <summary>
        /// Facilities for an object to submit a message to the client-server-support parts of Avalanche. It is expected
        /// that these item-IDs could be used to throttle the submission process locally, but the rest of the system would
        /// just receive the events that its callers insert via this mechanism.
        /// </summary>
        /// <param name="appInteraction">An app event to be recorded as a measure of system activity.</param>
        bool SubmitUserEvent(IAppInteraction appInteraction);
    }
}

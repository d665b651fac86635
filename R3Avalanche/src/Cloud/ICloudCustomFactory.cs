using System.Collections.Generic;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// A custom "marker" implementation injected into the Factory to allow for the creation of custom
    /// services
    /// 
    /// This class represents the "monolithic" service to fire up the resource configuration for a single
    /// instance of a cloud customisation.
    /// 
    /// This is specific (or at least only designed) for a single cloud capability.
    /// </summary>
    public interface ICloudCustomFactory
    {
        /// <summary>
        /// The capability this factory serves. The manager and consumer engine it creates also
        /// expose a CapabilityId.
        /// </summary>
        string CapabilityId { get; }

        //NOTE: Was done like this for the Factory to actually create the instance of the Cloud Capability.
        ICloudCapabilityManager CreateCapabilityManager();

        ICloudNodeEngine CreateCloudNodeEngine();
        /// <summary>
        /// Consumer-side engine for the same capability, run inside an ICloudConsumer that is
        /// passed to its Start.
        /// </summary>
        ICloudConsumerEngine CreateConsumerEngine();

        //NOTE: The factory will create the base provision, but customisations for a given
        //cloud service can have specific capabilities than need sizing, so the service needs help
        //from the factory to do so.
        CloudResourceUnit CalculateResourceForServiceSettings(IDictionary<string, string> serviceSettings, CloudCapabilityConfiguration capabilityConfiguration);

        /// <summary>
        /// Keyed by setting name. Each value is a ParameterSpec&lt;string&gt;, not a plain setting
        /// value.
        /// </summary>
        Dictionary<string, ParameterSpec<string>> CreateDefaultServiceSettings();

        //NOTE: Was done like this for the Factory to actually create the template configuration.
        CloudCapabilityConfigurationSpec CreateDefaultCapabilityConfiguration();

        /// <summary>
        /// Post pre-initialise, including sysyem configuration settings.
        /// </summary>
        /// <returns></returns>
        DomainPreinitialiseObject CreateDomainPreinitialiseObject();

        /// <summary>
        /// Used to indicate how many nodes a custom agent service wants waiting in the wings ahead of time.
        /// 
        /// Used to set the initial state of the Avalanche if no configuration is present (e.g. Singular and AvalancheHub modes).
        /// </summary>
        /// <returns>The number of preemptive nodes desired</returns>
        int GetPreemptiveNodes();
    }
}

using Autofac.Core;

namespace R3.Avalanche.Framework
{
    /// <summary>
    /// A module that extends Avalanche and is identified by a unique extension id
    /// </summary>
    public interface IAvalancheModule : IModule
    {
        /// <summary>
        /// The unique extension id string of this module
        /// </summary>
        string ExtensionId { get; }
    }
}

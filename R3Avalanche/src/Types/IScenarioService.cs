/*
 * Combines internal service, availability test and duplex WCF contracts, and adds a settable
 * TransferServer.
 */
namespace R3.Avalanche.Types
{
    public interface IScenarioService : IAvalancheServiceInternal, IAvailabilityTestable, IScenarioServiceWCFDuplex
    {
        TransferServer TransferServer { get; set; }
    }
}

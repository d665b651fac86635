/*
 * Combines the internal, availability and both WCF session contracts with an idle event, a history
 * logger and a settable transfer server.
 */
using System;
using System.ServiceModel;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  public interface ISessionService : IAvalancheServiceInternal, IAvailabilityTestable, ISessionServiceWCFDuplex, ISessionServiceWCF
  {
    event EventHandler OnIdle;
    IHistoryLogger GetHistoryLogger();
    TransferServer TransferServer { get; set; }
  }
}

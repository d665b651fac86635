using System;
using System.ServiceModel;
using R3.Avalanche.Types;
using R3.Setup;

namespace R3.Avalanche.Types
{
  public interface ISessionService : IAvalancheServiceInternal, IAvailabilityTestable, ISessionServiceWCFDuplex, ISessionServiceWCF
  {
    event EventHandler OnIdle;
    IHistoryLogger GetHistoryLogger();
    TransferServer TransferServer { get; set; }
  }
}

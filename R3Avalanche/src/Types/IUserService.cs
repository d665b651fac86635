/*
 * Combines the internal service, the WCF duplex user service and user details lookup into one
 * contract, and adds events for users connecting and disconnecting.
 */
using Castle.DynamicProxy;
using R3.Avalanche.Utils;
using System.ServiceModel.Web;
using System.Net.NetworkInformation;

namespace R3.Avalanche.Types
{
	public interface IUserService : IAvalancheServiceInternal, IUserServiceWCFDuplex, IUserDetailsSource
	{
		event UserDisconnectedEventHandler OnUserDisconnected;
		event UserConnectedEventHandler OnUserConnected;
	}
}

/*
 * Holds the network settings (service names, ports, timeouts, chunk and payload sizes) and turns a
 * WCFHosterPreset into a URI scheme, or into a WCF Binding plus an optional endpoint behaviour.
 * GetDefaultWCFSettings dispatches to private builders that build in layers. Each plain builder
 * creates its binding, calls InitializeBinding for the timeouts and raises message sizes and
 * reader quotas to int.MaxValue. The secure and streaming variants start from a plain builder and
 * change only the security mode or the transfer mode. The TCP builder also takes its
 * reliable-session inactivity timeout from the NetTcpInactivityTimeout app setting, read once when
 * the type is initialized.
 */
using System;
using System.Configuration;
using System.Net.Security;
using R3.Avalanche.Utils;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace R3.Avalanche.Types
{
	public class NetworkConstants
	{
		public const string SERVER_CHANNEL_NAME 			= "AvalancheServerChannel";
		public const string SERVER_WCF_FILE_STORAGE_SERVICE_NAME 	= "FileStorage.svc";
		public const string BOOTSTRAPPER_SERVICE_INTERFACE	= "AvalancheBootstrapper.svc";
		/// <summary>
		/// The bootstrapper is served over HTTPS with streamed transfer; see
		/// getDefaultBasicHttpsStreamingBinding.
		/// </summary>
		public const WCFHosterPreset BOOTSTRAPPER_SERVICE_PROTOCOL	= WCFHosterPreset.BasicHttpsStreaming;

		public const int SERVER_MAIN_PORT 			= 40501;
		public const int SERVER_RELAY_MAIN_PORT 		= 40502;
		public const int BOOTSTRAPPER_SERVICE_PORT		= 40503;
		public const int TRANSFER_SERVICE_PORT			= 40504;

		public const int SERVER_SERVICE_PORT_AT_SERVICES		= 40500;

		public const int CLIENT_REMOTE_CONTROL_SERVER_PORT		= 8085;
		public const int CLIENT_SERVICES_DISCOVERY_SERVER_PORT		= 8100;
		public const int CLIENT_REMOTE_CONTROL_WEBSERVER_PORT		= 9000;
		public const int CLIENT_PEER_COMMUNICATION_SERVICE		= 8086;
		public const int CLIENT_TCP_SERVICES_DISCOVERY_SERVER_PORT	= 8105;
		public const string SERVER_MANAGER_WCF_SERVICE			= "ServerManager.svc";
		public const int SERVER_MANAGER_WCF_PORT			= 11000;
		public const string SERVER_LOCATION_WCF_SERVICE			= "ServerLocation.svc";
		public const string CLOUD_CONTROL_PANEL_WCF_SERVICE		= "CloudControlPanel.svc";
		/// <summary>
		/// These two are static fields rather than const, so they can be reassigned at run time,
		/// and callers read the current value instead of a copy compiled into them.
		/// </summary>
		public static string GROUP_PEER_NETWORK_CHANNEL			= "GroupPeerNetworkServiceChannel";
		public static string GROUP_PEER_NETWORK_SERVICE_NAME		= "GroupPeerNetworkService.rem";

		public const string NETWORK_PRIORITY = "1";
		/// <summary>
		/// Kept as strings of milliseconds; for example, "60000" is 60 seconds.
		/// </summary>
		public const string NETWORK_INACTIVITY_TIMEOUT_IN_MS = "60000";
		public const string NETWORK_INVOCATION_TIMEOUT_IN_MS = "20000";
		public const string NETWORK_KEEP_ALIVE_INTERVAL_IN_MS = "40000";

		public static readonly TimeSpan TRANSFER_TIMEOUT_TIME = TimeSpan.FromSeconds(30);
		public static readonly TimeSpan SESSION_LOCKING_TIMEOUT_INTERVAL = TimeSpan.FromMinutes(1);
		public const int CHUNK_SIZE_BYTES = 51200; // 50 KB

		public const string SERVER_SERVICES_CHANNEL_NAME = "AvalancheServerServicesChannel";
		public const string SERVER_SERVICES_SERVICE_NAME = "AvalancheServerServices.rem";

		/// <summary>
		/// The largest UDP payload in an IPv4 datagram: 65535 bytes minus the 20-byte IP header and
		/// the 8-byte UDP header.
		/// </summary>
		public const int MAX_UDP_PAYLOAD_SIZE_BYTES = 65507;

		public const WCFHosterPreset DEFAULT_WCF_PROTOCOL = WCFHosterPreset.TcpBased;
		/// <summary>
		/// Applied to every binding built here that calls InitializeBinding.
		/// </summary>
		private static readonly TimeSpan WCF_SEND_TIMEOUT = TimeSpan.FromMinutes(1);

		public const string SERVER_AGENT_SERVICE_WELL_KNOWN_SERVICE = "ServerAgentService";

		public const string ASHOSTER_CHANNEL_NAME = "ASHosterServiceChannel";
		public const string SERVER_INFO_INTERFACE_NAME = "ServerInfo.svc";


		public const string AMAZON_S3_AV_PUBLIC_BUCKET_NAME = "avalanche-cloud-public";
		public const string AMAZON_S3_AV_STORAGE_BUCKET_NAME = "avalanche-cloud-storage";

		public static string GetServiceName(Type type)
		{
			// Uses the simple type name only, without namespace: a type named Foo gives "Foo.rem",
			// so same-named types in different namespaces get the same service name.
			return type.Name + ".rem";
		}

		public static string GetProtocolName(WCFHosterPreset preset)
		{
			// Returns the URI scheme for the preset; the plain and secure forms of each HTTP
			// family differ only in http versus https. Any other value throws.
			switch(preset)
			{
				case WCFHosterPreset.HttpBased:
				case WCFHosterPreset.BasicHttpStreaming:
					return "http";
				case WCFHosterPreset.HttpsBased:
				case WCFHosterPreset.BasicHttpsStreaming:
					return "https";
				case WCFHosterPreset.TcpBased:
					return "net.tcp";
				case WCFHosterPreset.SoapHttpBased:
					return "http";
				case WCFHosterPreset.SoapHttpsBased:
					return "https";
				case WCFHosterPreset.NetPiped:
					return "net.pipe";
				case WCFHosterPreset.BasicHttp:
					return "http";
				case WCFHosterPreset.BasicHttps:
					return "https";
				default:
					throw new ArgumentOutOfRangeException("preset");
			}
		}


		public static void GetDefaultWCFSettings(WCFHosterPreset preset,
			out Binding binding, out IEndpointBehavior behaviour)
		{
			// Only HttpBased and HttpsBased return a WebHttpBehavior; every other preset sets
			// behaviour to null, so callers must accept a null endpoint behaviour.
			switch(preset)
			{
				case WCFHosterPreset.NetPiped:
					binding = getDefaultNetPipedBinding();
					behaviour = null;
					break;

				case WCFHosterPreset.BasicHttp:
					binding = getDefaultBasicHttpBinding();
					behaviour = null;
					break;

				case WCFHosterPreset.BasicHttps:
					binding = getDefaultBasicHttpsBinding();
					behaviour = null;
					break;

				case WCFHosterPreset.BasicHttpStreaming:
					binding = getDefaultBasicHttpStreamingBinding();
					behaviour = null;
					break;

				case WCFHosterPreset.BasicHttpsStreaming:
					binding = getDefaultBasicHttpsStreamingBinding();
					behaviour = null;
					break;

				case WCFHosterPreset.HttpBased:
					binding = getDefaultWebHttpBinding();
					behaviour = new WebHttpBehavior();	//for REST interfaces
					break;

				case WCFHosterPreset.HttpsBased:
					binding = getDefaultHttpsBinding();
					behaviour = new WebHttpBehavior();	//for REST interfaces
					break;

				case WCFHosterPreset.TcpBased:
					binding = getDefaultTcpBinding();
					behaviour = null;
					break;

				case WCFHosterPreset.SoapHttpBased:
					binding = getDefaultSoapHttpBinding();
					behaviour = null;
					break;

				case WCFHosterPreset.SoapHttpsBased:
					binding = getDefaultSoapHttpsBinding();
					behaviour = null;
					break;

				default:
					throw new ArgumentOutOfRangeException("preset");
			}
		}

		/// <summary>
		/// Builds on the HTTPS binding, which builds on the plain basic HTTP binding, so security,
		/// quotas and timeouts carry over and only the transfer mode changes to Streamed.
		/// </summary>
		static BasicHttpBinding getDefaultBasicHttpsStreamingBinding()
		{
			var ret = getDefaultBasicHttpsBinding();
			ret.TransferMode = TransferMode.Streamed;
			return ret;
		}
		static BasicHttpBinding getDefaultBasicHttpStreamingBinding()
		{
			var ret = getDefaultBasicHttpBinding();
			ret.TransferMode = TransferMode.Streamed;
			return ret;
		}

		static BasicHttpBinding getDefaultBasicHttpsBinding()
		{
			var ret = getDefaultBasicHttpBinding();	
			// Sets transport security with no client or proxy credentials: the channel runs over
			// HTTPS, but the binding does not authenticate callers.
			ret.Security.Mode = BasicHttpSecurityMode.Transport;
			ret.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			ret.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
			return ret;
		}

		static Binding getDefaultNetPipedBinding()
		{
			// This binding does not go through InitializeBinding, so all three timeouts here,
			// including send, are TimeSpan.MaxValue instead of the one-minute send timeout of the
			// other bindings.
			return new NetNamedPipeBinding
			{
				ReceiveTimeout = TimeSpan.MaxValue,
				SendTimeout = TimeSpan.MaxValue,
				OpenTimeout = TimeSpan.MaxValue,
				MaxBufferPoolSize = int.MaxValue,
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = int.MaxValue,
				ReaderQuotas =
				{
					MaxArrayLength = int.MaxValue,
					MaxBytesPerRead = int.MaxValue,
					MaxStringContentLength = int.MaxValue,
					MaxDepth = int.MaxValue,
					MaxNameTableCharCount = int.MaxValue
				},
				Security =
				{
					Mode = NetNamedPipeSecurityMode.Transport,
					Transport =
					{
						ProtectionLevel = ProtectionLevel.EncryptAndSign
					}
				},
				HostNameComparisonMode = HostNameComparisonMode.WeakWildcard
			};
		}

		/// <summary>
		/// Initialized once at type initialization, so the app setting is read and logged once, and
		/// later changes to the config are not seen.
		/// </summary>
		static int INACTIVITY_TIMEOUT_SECONDS = getPreferredTcpInactivityTimeout();

		static Binding getDefaultTcpBinding
			()
		{
			var ret = new NetTcpBinding();

			// Timeouts are set first, then the size limits; security is transport-level with
			// EncryptAndSign and no client credentials.
			InitializeBinding(ret);
			ret.MaxBufferPoolSize = int.MaxValue;
			ret.MaxBufferSize = int.MaxValue;
			ret.MaxReceivedMessageSize = int.MaxValue;
			ret.ReaderQuotas.MaxArrayLength = int.MaxValue;
			ret.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
			ret.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			ret.ReaderQuotas.MaxDepth = int.MaxValue;
			ret.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
			ret.Security.Message.ClientCredentialType = MessageCredentialType.None;
			ret.Security.Mode = SecurityMode.Transport;
			ret.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
			ret.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;

			// The session faults if no message arrives within the inactivity timeout. For example,
			// the default 20 gives 20 seconds, while 0 in the config becomes int.MaxValue seconds.
			ret.ReliableSession.Enabled = true;
			ret.ReliableSession.InactivityTimeout =
				TimeSpan.FromSeconds(INACTIVITY_TIMEOUT_SECONDS);
			
			ret.HostNameComparisonMode = HostNameComparisonMode.WeakWildcard;

			return ret;
		}

		static int getPreferredTcpInactivityTimeout()
		{
			string strval = ConfigurationManager.AppSettings["NetTcpInactivityTimeout"];

			// The default of 20 seconds applies when the setting is missing, blank, not an integer
			// or negative; the last two cases are logged.
			int val = 20;

			if(!string.IsNullOrWhiteSpace(strval))
			{
				if(!int.TryParse(strval, out val)
				   || (val) < 0)
				{
					Devel.LogInfo(string.Format("Invalid TCP inactivity timeout provided: '{0}'", strval));
					val = 20;
				}
			}

			// Zero means no timeout: "0" becomes int.MaxValue and is logged as "infinity", while
			// "45" is used as 45 seconds.
			if(val == 0)
			{
				val = int.MaxValue; // infinity
			}

			var strtimeout = val == int.MaxValue ? "infinity" : string.Format("{0} seconds", val);
			Devel.LogInfo(string.Format("Using TCP inactivity timeout: {0}", strtimeout));
			
			return val;
		}

		static BasicHttpBinding getDefaultBasicHttpBinding()
		{
			var ret = new BasicHttpBinding();

			InitializeBinding(ret);
			// Plain HTTP with no security; the HTTPS variant reuses this binding and switches the
			// mode to Transport.
			ret.Security.Mode = BasicHttpSecurityMode.None;
			ret.MaxBufferPoolSize = int.MaxValue;
			ret.MaxBufferSize = int.MaxValue;
			ret.MaxReceivedMessageSize = int.MaxValue;
			ret.ReaderQuotas.MaxArrayLength = int.MaxValue;
			ret.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
			ret.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			ret.ReaderQuotas.MaxDepth = int.MaxValue;
			ret.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

			ret.HostNameComparisonMode = HostNameComparisonMode.WeakWildcard;

			return ret;
		}

		static WebHttpBinding getDefaultWebHttpBinding()
		{
			var ret = new WebHttpBinding();

			InitializeBinding(ret);
			ret.Security.Mode = WebHttpSecurityMode.None;
			ret.MaxBufferPoolSize = int.MaxValue;
			ret.MaxBufferSize = int.MaxValue;
			ret.MaxReceivedMessageSize = int.MaxValue;
			ret.ReaderQuotas.MaxArrayLength = int.MaxValue;
			ret.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
			ret.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			ret.ReaderQuotas.MaxDepth = int.MaxValue;
			ret.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

			ret.HostNameComparisonMode = HostNameComparisonMode.WeakWildcard;

			return ret;
		}

		static WebHttpBinding getDefaultHttpsBinding()
		{
			var ret = getDefaultWebHttpBinding();
			ret.Security.Mode = WebHttpSecurityMode.Transport;
			ret.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			ret.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
			return ret;
		}

		static WSHttpBinding getDefaultSoapHttpBinding()
		{
			var ret = new WSHttpBinding();

			InitializeBinding(ret);
			// WSHttpBinding has no MaxBufferSize, so only the pool size, the received-message size
			// and the reader quotas are raised.
			ret.Security.Mode = SecurityMode.None;
			ret.MaxBufferPoolSize = int.MaxValue;
			ret.MaxReceivedMessageSize = int.MaxValue;
			ret.ReaderQuotas.MaxArrayLength = int.MaxValue;
			ret.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
			ret.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			ret.ReaderQuotas.MaxDepth = int.MaxValue;
			ret.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

			ret.HostNameComparisonMode = HostNameComparisonMode.WeakWildcard;

			return ret;
		}

		static WSHttpBinding getDefaultSoapHttpsBinding()
		{
			var ret = getDefaultSoapHttpBinding();
			ret.Security.Mode = SecurityMode.Transport;
			ret.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			ret.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
			return ret;
		}

		public static void InitializeBinding(Binding binding)
		{
			// Receive never times out on these bindings, while a send gives up after
			// WCF_SEND_TIMEOUT, which is one minute.
			binding.ReceiveTimeout = TimeSpan.MaxValue;
			binding.SendTimeout = WCF_SEND_TIMEOUT;
		}
	}
}

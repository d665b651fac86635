#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using R3.Avalanche.Utils;

#endregion

namespace R3.Avalanche.Types {

	/// <summary>
	/// 
	/// </summary>
	public class RemotingTcpChannel : IDisposable {
		private TcpChannel channel;
		private string channelName;
		private int channelPort;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelName"></param>
		public RemotingTcpChannel(string channelName)
			: this(channelName, 0) {
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelName"></param>
		/// <param name="channelPort"></param>
		public RemotingTcpChannel(string channelName, int channelPort) {
			Devel.LogInfo("Setting up remoting channel {0} on port {1}", channelName, channelPort);
			this.channelName = channelName;
			this.channelPort = channelPort;
			// The one-argument constructor passes port 0, which lets the TcpChannel listen on a
			// port the system picks; registerChannel then stores the real one.
			registerChannel(channelName, channelPort);
		}

		/// <summary>
		/// 
		/// </summary>
		public int Port {
			get {
				return new Uri(((ChannelDataStore)channel.ChannelData).ChannelUris[0]).Port;
			}
		}

		#region Private Variables

		/// <summary>
		/// Objects marshaled through PublishService are kept here so Dispose can disconnect them.
		/// </summary>
		private List<MarshalByRefObject> publishedServices = new List<MarshalByRefObject>();

		#endregion

		/// <summary>
		/// 
		/// </summary>
		public void Dispose() {
			try {
				publishedServices.Foreach(service => RemotingServices.Disconnect(service));
			}
			catch (Exception e) {
				e.CriticalWriteException();
			}
			// Clearing and unregistering still run when disconnecting throws, because the catch
			// only logs the exception.
			publishedServices.Clear();
			unregisterChannel();
		}

		#region Private Methods

		private void registerChannel(string channelName, int channelPort) {
			using (new SpeedProfiler("RemotingTcpChannel.registerChannel() - Part 1")) {
				// Channel names are process-wide in ChannelServices, so a second registration
				// under the same name is refused with an ArgumentException.
				channel = (TcpChannel)ChannelServices.GetChannel(channelName);
				if (channel != null) {
					Devel.DebuggerBreak();
					throw new ArgumentException(string.Format("Channel {0} is already registered.", channelName));
				}
			}
			using (new SpeedProfiler("RemotingTcpChannel.registerChannel() - Part 2")) {
				// We configure our channel to encode messages with a binary formatter:
				BinaryServerFormatterSinkProvider binarySinkProvider = new BinaryServerFormatterSinkProvider();
				// Low limits deserialization of incoming messages to the types tied to basic
				// remoting functionality.
				binarySinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

				// The priority, timeouts and keep-alive interval come from NetworkConstants; the
				// other options are passed as literal strings.
				IDictionary props = new Dictionary<string, string>();
				props["name"] = channelName;
				props["port"] = channelPort.ToString();
				props["priority"] = NetworkConstants.NETWORK_PRIORITY;
				props["timeout"] = NetworkConstants.NETWORK_INACTIVITY_TIMEOUT_IN_MS;
				props["InvocationTimeout"] = NetworkConstants.NETWORK_INVOCATION_TIMEOUT_IN_MS;
				props["TcpReadRequestBeforeProcessing"] = "false";
				props["TcpDisableNagling"] = "true";
				props["TcpPreventDelayedAck"] = "true";
				props["PersistentConnectionSendPingAfterInactivity"] = NetworkConstants.NETWORK_KEEP_ALIVE_INTERVAL_IN_MS;
				props["ReconnectionTries"] = "0";
				props["NoSizeChecking"] = "true";

				using (new SpeedProfiler("RemotingTcpChannel.registerChannel() - Creating GenuineTcpChannel")) {
					channel = new TcpChannel(props, null, binarySinkProvider);
				}
				using (new SpeedProfiler("RemotingTcpChannel.registerChannel() - Registering Channel")) {
					ChannelServices.RegisterChannel(channel, false);
				}
				// Replaces the requested port with the bound one, so a request for port 0 ends
				// with the real port in both the firewall rule and the later RemovePortRule call.
				this.channelPort = Port;
				using (new SpeedProfiler("RemotingTcpChannel.registerChannel() - Registering Channel")) {
					FirewallManager.MainInstance.AddPortRule(this.channelPort);
				}
			}
		}

		private void unregisterChannel() {
			if (channel != null) {
				// Each teardown step swallows its own exception, so a failure to stop listening
				// does not keep the channel registered.
				FirewallManager.MainInstance.RemovePortRule(channelPort);
				try {
					channel.StopListening(null);
				}
				catch (Exception) {
				}
				try {
					ChannelServices.UnregisterChannel(channel);
				}
				catch (Exception) {
				}
			}
		}

		#endregion

		#region Service Management

		/// <summary>
		/// 
		/// </summary>
		/// <param name="serviceObject"></param>
		/// <param name="objURI"></param>
		/// <returns></returns>
		public ObjRef PublishService(MarshalByRefObject serviceObject, string objURI) {
			ObjRef objRef = RemotingServices.Marshal(serviceObject, objURI);
			// Only objects recorded here are disconnected by Dispose.
			publishedServices.Add(serviceObject);
			return objRef;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="serverName"></param>
		/// <param name="serverPort"></param>
		/// <param name="serviceName"></param>
		/// <returns></returns>
		public T ActivateService<T>(string serverName, int serverPort, string serviceName) {
			// If we are connecting to an alternative address on local computer,
			// convert the alternative into the generic 127.0.0.1
			if (NetworkUtils.IsLocalAddress(serverName)) {
				serverName = "127.0.0.1";
			}
			string url = string.Format("tcp://{0}:{1}/{2}", serverName, serverPort, serviceName);
			// The proxy is tied to this channel by passing its channel data as the state argument.
			return (T)Activator.GetObject(typeof(T), url, channel.ChannelData);
		}

		#endregion
	}
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Addresses and ports of this machine, and reading a token from a socket.
	/// </summary>
	public static class NetworkUtils
	{
		private static IPAddress[] localAddresses;

		/// <summary>
		/// Reads this machine's addresses once, at start.
		/// </summary>
		public static void Initialise()
		{
			localAddresses = readLocalAddresses();
		}

		public static void Shutdown()
		{
			localAddresses = null;
		}

		private static IPAddress[] readLocalAddresses()
		{
			try
			{
				return Dns.GetHostAddresses(Dns.GetHostName());
			}
			catch (SocketException)
			{
				return new IPAddress[0];
			}
		}

		/// <summary>
		/// True when the address (a host name, an IP or a URI) names this machine.
		/// </summary>
		public static bool IsLocalAddress(string address)
		{
			if (string.IsNullOrEmpty(address))
			{
				return false;
			}
			string host = address.Contains("://") ? new Uri(address).Host : address.Split(':', '/')[0];
			if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			IPAddress ip;
			if (!IPAddress.TryParse(host, out ip))
			{
				return false;
			}
			return IPAddress.IsLoopback(ip) || (localAddresses ?? readLocalAddresses()).Contains(ip);
		}

		public static string GetMyIPAddress()
		{
			return GetMyIPAddress(null);
		}

		/// <summary>
		/// This machine's IPv4 address that whoIsAsking would reach it by (the first
		/// non-loopback one when no one asks; 127.0.0.1 when there is none).
		/// </summary>
		public static string GetMyIPAddress(IPEndPoint whoIsAsking)
		{
			if (whoIsAsking != null && !whoIsAsking.Address.Equals(IPAddress.Any))
			{
				using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
				{
					socket.Connect(whoIsAsking.Address, whoIsAsking.Port == 0 ? 9 : whoIsAsking.Port);
					return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
				}
			}
			IPAddress address = (localAddresses ?? readLocalAddresses())
				.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip));
			return (address ?? IPAddress.Loopback).ToString();
		}

		/// <summary>
		/// The first IPv4 address of the host (the host itself when it is an address).
		/// </summary>
		public static string GetIpAddressForHost(string hostname)
		{
			IPAddress ip;
			if (IPAddress.TryParse(hostname, out ip))
			{
				return ip.ToString();
			}
			IPAddress[] addresses = Dns.GetHostAddresses(hostname);
			return (addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First()).ToString();
		}

		/// <summary>
		/// The end point of the service T at the host and port.
		/// </summary>
		public static IPEndPoint GetIPEndPoint<T>(string hostname, int port)
		{
			return new IPEndPoint(IPAddress.Parse(GetIpAddressForHost(hostname)), port);
		}

		/// <summary>
		/// A TCP port that no one listens on now.
		/// </summary>
		public static int GetFreeLocalPort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				return ((IPEndPoint)listener.LocalEndpoint).Port;
			}
			finally
			{
				listener.Stop();
			}
		}

		public static int GetLocalPort(Socket socket)
		{
			return ((IPEndPoint)socket.LocalEndPoint).Port;
		}

		/// <summary>
		/// True when something on this machine accepts TCP connections on the port.
		/// </summary>
		public static bool IsLocalPortOpen(int port)
		{
			using (var client = new TcpClient())
			{
				try
				{
					return client.ConnectAsync(IPAddress.Loopback, port).Wait(TimeSpan.FromSeconds(1)) && client.Connected;
				}
				catch (AggregateException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Reads bytes up to the separator and returns them (without it) as text. Throws
		/// ArgumentException when maxLength bytes come without the separator or the connection
		/// closes, and SocketException when nothing comes within timeout.
		/// </summary>
		public static string ReadUntilSeparator(Socket socket, char separator, int maxLength, TimeSpan timeout)
		{
			int previousTimeout = socket.ReceiveTimeout;
			socket.ReceiveTimeout = (int)timeout.TotalMilliseconds;
			try
			{
				var result = new StringBuilder();
				byte[] one = new byte[1];
				while (result.Length < maxLength)
				{
					if (socket.Receive(one, 0, 1, SocketFlags.None) == 0)
					{
						throw new ArgumentException("The connection closed before the separator came.");
					}
					if (one[0] == (byte)separator)
					{
						return result.ToString();
					}
					result.Append((char)one[0]);
				}
				throw new ArgumentException(string.Format("No separator within {0} bytes.", maxLength));
			}
			finally
			{
				socket.ReceiveTimeout = previousTimeout;
			}
		}
	}
}

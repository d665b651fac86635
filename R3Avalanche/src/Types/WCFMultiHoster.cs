/*
 * Lets many published service objects share one port by keeping one lazily started host per
 * distinct publication, where a publication is identified by group, object, contract type, preset
 * and service name. Each PublishService overload builds that identity, fetches or creates the
 * matching entry under a lock, starts its host on the shared port if it is not running yet, and
 * returns a reference built from the local IP address, the host's port and the service key. A
 * second index lists the publications in each group so that a whole group can be shut down at
 * once. Dispose takes every entry out under the lock, stops the hosts in parallel, and then
 * removes the firewall rule if this instance opened one.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading.Tasks;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Allows multiple WCF hosting objects of all types and WCF presets share a single port
	/// This saves impact on the network, clutter of ports, complications with firewalls.
	/// </summary>
	public class WCFMultiHoster : IDisposable
	{
		/// <summary>
		/// Stays 0 when 0 was passed in, or when the constructor could not enable port sharing.
		/// Every host this instance creates is given this value.
		/// </summary>
		private readonly int sharedPort;
		private readonly bool autoManageFirewall;

		private readonly object sync = new object();
		private const string NO_GROUP_NAME = "No Group";

		public WCFMultiHoster()
			: this(0, false)
		{
		}

		#region Structures
		/// <summary>
		/// Dictionary key for one publication. Two publish calls with equal values for all five
		/// fields get the same host and the same generated service key.
		/// </summary>
		private class WCFHosterDataKey
		{
			public readonly object PublishedObject;
			public readonly string PublishGroupName;
			public readonly Type Type;
			public readonly WCFHosterPreset Preset;
			public readonly string ServiceKey;
			
			public WCFHosterDataKey(string publishGroupName, object publishedObject, Type type, WCFHosterPreset preset, string serviceKey)
			{
				// Null group names are stored as NO_GROUP_NAME. A null group therefore shares
				// entries with the overloads that take no group.
				PublishGroupName = publishGroupName ?? NO_GROUP_NAME;
				PublishedObject = publishedObject;
				Type = type;
				Preset = preset;
				ServiceKey = serviceKey;
			}
			protected bool Equals(WCFHosterDataKey other)
			{
				return Equals(PublishedObject, other.PublishedObject) &&
					   string.Equals(PublishGroupName, other.PublishGroupName) &&
					   Equals(Type, other.Type) &&
					   Preset == other.Preset &&
					   string.Equals(ServiceKey, other.ServiceKey);
			}
			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (ReferenceEquals(this, obj)) return true;
				if (obj.GetType() != GetType()) return false;
				return Equals((WCFHosterDataKey) obj);
			}
			/// <summary>
			/// Combines the fields with the multiply-by-397-and-xor pattern. unchecked lets the
			/// multiplications wrap on overflow instead of throwing.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked
				{
					int hashCode = (PublishedObject != null ? PublishedObject.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (PublishGroupName != null ? PublishGroupName.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (Type != null ? Type.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (int) Preset;
					hashCode = (hashCode*397) ^ (ServiceKey != null ? ServiceKey.GetHashCode() : 0);
					return hashCode;
				}
			}
			public static bool operator ==(WCFHosterDataKey left, WCFHosterDataKey right)
			{
				return Equals(left, right);
			}
			public static bool operator !=(WCFHosterDataKey left, WCFHosterDataKey right)
			{
			    return !Equals(left, right);
			}
		}

		#endregion

		#region Lifetime

		/// <summary>
		/// A positive port first needs the port sharing service. If enabling it throws, the
		/// instance falls back to port 0 with firewall management off, instead of failing to
		/// construct.
		/// </summary>
		public WCFMultiHoster (int sharedPort, bool autoManageFirewall)
		{
			if (sharedPort > 0)
			{
				try
				{
					WCFUtils.EnsurePortSharingServiceEnabled();
				}
				catch (Exception)
				{
					// Firewall handling is switched off along with sharing, because
					// shouldManageFirewall needs both a positive port and the flag.
					autoManageFirewall = false;
					sharedPort = 0; // Failed to create port sharing, renounce port sharing.
					Devel.DebugWriteLine("Communications multi-hoster could not enable port sharing. Using port 0");
				}
			}
			this.sharedPort = sharedPort;
			this.autoManageFirewall = autoManageFirewall;

			if (shouldManageFirewall)
			{
				// The firewall rule is opened on the thread pool, so the constructor does not wait
				// for it. The lambda captures the constructor parameter, which by this point holds
				// the same value as the field.
				ThreadPoolInvoker.Queue(() => {
					WCFHoster.OpenFirewallForPort(sharedPort, SSLUtils.BuiltInCertificate);
				});
			}
		}
	    public int SharedPort
	    {
	        get
	        {
	            return sharedPort;
	        }
	    }

		#endregion

		#region Publishing
        public WCFServiceReference PublishService<T>(object publishedObject, WCFHosterPreset preset)
			where T : class
		{
			return PublishService<T>(publishedObject, preset, null);
		}

        public WCFServiceReference PublishService<T>(object publishedObject, WCFHosterPreset preset, string serviceName)
			where T : class
		{
			// Publishes under NO_GROUP_NAME, so UnpublishServicesForGroupName can only remove it
			// when given that group name.
			return getPublishData<T>(NO_GROUP_NAME, publishedObject, preset, serviceName, true).GetReference<T>();
		}

        public WCFServiceReference PublishService<T>(string publishGroupName, object publishedObject, WCFHosterPreset preset)
			where T : class
		{
			return getPublishData<T>(publishGroupName, publishedObject, preset, null, true).GetReference<T>();
		}

        public WCFServiceReference PublishService<T, TCallback>(object publishedObject, WCFHosterPreset preset)
			where T : class
			where TCallback : class
		{
			return PublishService<T, TCallback>(publishedObject, preset, null);
		}

        public WCFServiceReference PublishService<T, TCallback>(string publishGroupName, object publishedObject, WCFHosterPreset preset)
			where T : class
			where TCallback : class
		{
			return PublishService<T, TCallback>(publishGroupName, publishedObject, preset, null);
		}
        public WCFServiceReference PublishService<T, TCallback>(object publishedObject, WCFHosterPreset preset, string serviceName)
			where T : class
			where TCallback : class
		{
			return getPublishData<T>(NO_GROUP_NAME, publishedObject, preset, serviceName, true).GetReference<T, TCallback>();
		}

        public WCFServiceReference PublishService<T, TCallback>(string publishGroupName, object publishedObject, WCFHosterPreset preset, string serviceName)
			where T : class
			where TCallback : class
		{
			return getPublishData<T>(publishGroupName, publishedObject, preset, serviceName, true).GetReference<T, TCallback>();
		}

        public WCFServiceReference PublishService<T>(string publishGroupName, object publishedObject, WCFHosterPreset preset, string serviceName)
			where T : class
		{
			return getPublishData<T>(publishGroupName, publishedObject, preset, serviceName, true).GetReference<T>();
		}

		/// <summary>
		/// Building the key and looking up the entry happen under the lock. Starting the host
		/// happens outside it, under the entry's own lock, so hosts for different publications do
		/// not block each other while they start.
		/// </summary>
		private WCFHosterData getPublishData<T>(string publishGroupName, object publishedObject, WCFHosterPreset preset, string serviceName, bool ensurePortInitialised)
			where T : class
		{
			var publishKey = new WCFHosterDataKey(publishGroupName, publishedObject, typeof(T), preset, serviceName);

			var data = getPublishDataHelper<T>(publishKey);
			if (ensurePortInitialised)
				data.EnsureInitialized(sharedPort);
		    return data;
		}

		private WCFHosterData getPublishDataHelper<T>(WCFHosterDataKey publish_key)
			where T : class
		{
			lock (sync)
			{
				// Only the first request for a key creates an entry. Later equal requests get back
				// the same WCFHosterData.
				if (!publishingData.ContainsKey(publish_key))
				{
					publishingData[publish_key] = new WCFHosterData(publish_key);
				}

				// Guarding the add keeps the same key from being listed twice in a group. Without
				// it, Unpublish would hit publishingData.Remove a second time on a key that is
				// already gone.
				if (!publishedDataPerGroupName.ContainsValueForKey(publish_key.PublishGroupName, publish_key))
				{
					publishedDataPerGroupName.Add(publish_key.PublishGroupName, publish_key);
				}

				return publishingData[publish_key];
			}
		}

		/// <summary>
		/// Returns without doing anything for an unknown group. The entries are taken out under the
		/// lock, so new publishes in the same group create fresh hosts instead of reusing the ones
		/// being shut down.
		/// </summary>
		public void UnpublishServicesForGroupName(string publishGroupName)
		{
			List<WCFHosterData> liveObjectPublishDatas;
			lock (sync)
			{
				if (publishedDataPerGroupName.ContainsKey(publishGroupName) == false)
					return;

				liveObjectPublishDatas = new List<WCFHosterData>();
				foreach (var publishKey in publishedDataPerGroupName[publishGroupName])
				{
					liveObjectPublishDatas.Add(publishingData[publishKey]);
					publishingData.Remove(publishKey);
				}
				publishedDataPerGroupName.Remove(publishGroupName);
			}
		    // Shutdown runs in a background task with blocking on. The caller returns before the
		    // ports are released.
		    Task.Run(() => Parallel.ForEach(liveObjectPublishDatas, data =>{ data.Shutdown(true); }));
		}

		/* Get the actually allocated port for the specified published service info */
		public int GetPortForPublishedService<T>(object publishedObject, WCFHosterPreset preset, string serviceName)
			where T : class
		{
			return GetPortForPublishedService<T>(NO_GROUP_NAME, publishedObject, preset, serviceName);
		}

		/* Get the actually allocated port for the specified published service info */
		public int GetPortForPublishedService<T>(string publishGroupName, object publishedObject, WCFHosterPreset preset, string serviceName)
			where T : class
		{
			// Passing false skips starting the host, but the lookup still creates and registers an
			// entry when none exists. For a publication that was never made, AllocatedPort then
			// returns -1.
			var data = getPublishData<T>(publishGroupName, publishedObject, preset, serviceName, false);
		    if (data == null)
		        return -1;
			return data.AllocatedPort;
		}

		#endregion

		#region Disposal

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Copies and clears both tracking maps under the lock, then runs the possibly blocking
		/// shutdowns outside it. Calls made on other threads during this are therefore not held up
		/// by the slow shutdowns.
		/// </summary>
		public void Dispose(bool blockUntilPortsAreFree)
		{
			List<WCFHosterData> publishDatas;
			lock (sync)
			{
				publishDatas = new List<WCFHosterData>(publishingData.Values);
				publishingData.Clear();
				publishedDataPerGroupName.Clear();
			}
			Parallel.ForEach(publishDatas, data =>
			{
				data.Shutdown(blockUntilPortsAreFree);
			});

			if (shouldManageFirewall)
			{
				WCFHoster.RemoveFirewallForPort(sharedPort);
			}
		}

	    /// <summary>
	    /// True only when automatic firewall management was requested and a positive shared port
	    /// was kept after the constructor's fallback.
	    /// </summary>
	    private bool shouldManageFirewall
	    {
	        get
	        {
	            if (autoManageFirewall == false)
	                return false;
	            if (sharedPort <= 0)
	                return false;
	            return true;
	        }
	    }

	    #endregion

		#region Internal Classes
		/// <summary>
		/// Lazily created host for one publication. EnsureInitialized must run before GetReference,
		/// because GetReference reads wcfHoster.Port.
		/// </summary>
		private class WCFHosterData
		{
			private WCFHosterDataKey PublishKey;
			private string serviceKey;
			private bool isInit;
			private WCFHoster wcfHoster;
			private object initLock = new object();
			public WCFHosterData(WCFHosterDataKey publishKey)
			{
				isInit = false;
				serviceKey = publishKey.ServiceKey;
				if (string.IsNullOrEmpty(serviceKey))
				{
					// With no service name given, a key is generated from the contract type name
					// plus a short GUID. A publication of a contract named IFoo, for example, gets
					// a key of the form "IFoo-" followed by that GUID.
					serviceKey = string.Format("{0}-{1}", publishKey.Type.Name, GuidUtils.NewShortGuidString());
				}
				PublishKey = publishKey;
			}

			/// <summary>
			/// The isInit check inside initLock makes sure that concurrent publishers of the same
			/// key create only one WCFHoster.
			/// </summary>
			public void EnsureInitialized(int sharedPort)
			{
				lock (initLock)
				{
					if (isInit == false)
					{
						var serviceNamesToTypes = new Dictionary<string, Type> { { serviceKey, PublishKey.Type } };
						var multiplePresetsOnOnePort = sharedPort > 0;
						wcfHoster = new WCFHoster(sharedPort, PublishKey.PublishedObject,serviceNamesToTypes, PublishKey.Preset, (X509Certificate2)null, true, multiplePresetsOnOnePort);
						isInit = true;
					}
				}
			}

            public int AllocatedPort {
				get
				{
					if (wcfHoster == null)
					    return -1;
				    return wcfHoster.Port;
				}
			}

            /// <summary>
            /// The type parameters do not change the result. Both overloads build the same
            /// reference from the preset, the local IP address, the host's port and the service
            /// key.
            /// </summary>
            public WCFServiceReference GetReference<T>() where T : class
			{
				return new WCFServiceReference(PublishKey.Preset, NetworkUtils.GetMyIPAddress(null), wcfHoster.Port, serviceKey);
			}
            public WCFServiceReference GetReference<T, TCallback>() where T : class
											  where TCallback : class
			{
				return new WCFServiceReference(PublishKey.Preset, NetworkUtils.GetMyIPAddress(null), wcfHoster.Port, serviceKey);
			}

			/// <summary>
			/// Sets wcfHoster to null after disposing it, so a second call does nothing. When
			/// blocking is on, the call waits for the hoster's dispose to finish before returning.
			/// </summary>
			public void Shutdown(bool blockUntilPortsAreFree)
			{
				if(wcfHoster != null)
				{
					wcfHoster.Dispose();
					if(blockUntilPortsAreFree)
					{
						wcfHoster.WaitForDisposeComplete();
					}
					wcfHoster = null;
				}
			}
		}
		#endregion

		#region Tracking Structures
		private readonly Dictionary<WCFHosterDataKey, WCFHosterData> publishingData = new Dictionary<WCFHosterDataKey, WCFHosterData>();
		/// <summary>
		/// One group name can map to several keys. UnpublishServicesForGroupName uses this to find
		/// every entry to remove from publishingData.
		/// </summary>
		private readonly MultiValueDictionary<string, WCFHosterDataKey> publishedDataPerGroupName = new MultiValueDictionary<string, WCFHosterDataKey>();

		#endregion
	}
}

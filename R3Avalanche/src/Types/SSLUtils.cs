#region Using

using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using R3.Avalanche.Utils;

#endregion

namespace R3.Avalanche.Types {
	/// <summary>
	/// 
	/// </summary>
	public static class SSLUtils {
		#region Private Variables

		/// <summary>
		/// Serializes store updates and temp-file PFX loads across threads.
		/// </summary>
		private static readonly object sync = new object();

		#endregion

		#region SSL Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="certificate"></param>
		/// <param name="port"></param>
		public static void BindCertificateToPort(X509Certificate2 certificate, int port) {
			addToCertificateStoreIfNeeded(certificate);

			//netsh http add sslcert ipport=0.0.0.0:443 certhash=<thumbprint> appid="{<app-guid>}"
			string arguments = string.Format("http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={{{2}}}", port, certificate.Thumbprint, Guid.NewGuid());
			// Each call passes a newly generated GUID as the appid.
			Utilities.ExecuteShellCommand("netsh", arguments);
		}

		private static void addToCertificateStoreIfNeeded(X509Certificate2 certificate) {
			lock (sync) {
				X509Store store;
				SpeedProfiler profile = new SpeedProfiler("Opening certificate store");
				try {
					store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
					store.Open(OpenFlags.ReadWrite);
					// If a certificate with the same thumbprint is already in the machine store,
					// the method returns before anything is installed.
					if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0) {
						// Certificate already exists
						return;
					}
				}
				catch (Exception) // Local computer failed, falling back to current user
				{
					// If the machine store cannot be opened or searched, the current user's store
					// is used and installation goes ahead without a thumbprint check.
					store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
					store.Open(OpenFlags.ReadWrite);
				}
				finally {
					if (profile != null)
						profile.Dispose();
					profile = null;
				}
				// - Install the certificate -
				try {
					profile = new SpeedProfiler("Storing new certificate");
					try {
						string filepath = Path.GetTempFileName();
						try {
							// The certificate added is the one loaded from the embedded PFX
							// resource. It goes through a temporary file that is deleted whether
							// or not loading succeeds.
							File.WriteAllBytes(filepath, TypesResources.AvalancheWCF_PFX);
							X509Certificate2 sslcert = new X509Certificate2(filepath, "CERTIFICATE_PASSWORD_PLACEHOLDER", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
							store.Add(sslcert);
						}
						finally {
							filepath.FileDelete();
						}
					}
					finally {
						if (profile != null)
							profile.Dispose();
						profile = null;
					}
				}
				finally {
					store.Close();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="port"></param>
		public static void DeleteCertificateBind(int port) {
			try {
				//netsh http delete sslcert ipport=0.0.0.0:443
				string arguments = string.Format("http delete sslcert ipport=0.0.0.0:{0}", port);
				Utilities.ExecuteShellCommand("netsh", arguments);
			}
			catch (Exception e) {
				// A missing binding shows up as an error containing "cannot find the file" and is
				// logged only as info. Other failures are logged as errors, and neither case is
				// rethrown.
				if (e.Message.Contains("cannot find the file")) {
					// No worries
					Devel.LogInfo("The SSL certificate does not require deletion");
				}
				else {
					// Just a warning
					Devel.LogError(e, "There was an expected error deleting the SSL certificate");
				}
			}
		}

		#endregion

		#region Built-In Certificate

		/// <summary>
		/// 
		/// </summary>
		public static readonly X509Certificate2 BuiltInCertificate = getBuiltInCertificate();

		private static X509Certificate2 getBuiltInCertificate() {
			Devel.LogInfo("Getting certificate...");
			lock (sync) {
				string filepath = Path.GetTempFileName();
				try {
					File.WriteAllBytes(filepath, TypesResources.AvalancheWCF_PFX);
					// MachineKeySet with PersistKeySet keeps the private key in the machine key
					// store after the temporary file is removed.
					return new X509Certificate2(filepath, "CERTIFICATE_PASSWORD_PLACEHOLDER", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
				}
				catch (Exception e) {
					// Because this runs from a static field initializer, a rethrown error surfaces
					// as a TypeInitializationException on first use of SSLUtils.
					Devel.LogError(e, "An error was encountered getting the certificate.");
					throw;
				}
				finally {
					filepath.FileDelete();
				}
			}
		}

		#endregion
	}
}

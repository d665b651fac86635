/*
 * Supplies AppDomainHost instances, each living in its own newly created application domain,
 * either from a pool or, while no pool exists, by building one directly. Initialise starts pool
 * setup on a background task. Under the sync lock, that task finds the web bin directory and
 * proves domain creation works by building and disposing one host. Only then does it create a pool
 * whose factory is the same creation routine. Setup errors are logged and leave the pool null, so
 * GetNewAppDomain keeps creating domains on demand. Shutdown disposes the pool under the same
 * lock, after which requests fall back to direct creation again.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using R3.Avalanche.Utils;
using System.Web;

namespace R3.Avalanche.Types
{
    public static class AppDomainPools
    {   
        public static AppDomainHost GetNewAppDomain()
        {
            // The field is read without the lock, so until background setup finishes each call
            // builds a fresh domain.
            if (poolsManager != null)
            {
                return poolsManager.GetFreeObject();
            }
            else
            {
                return createNewAppDomainObject();
            }
        }

        public static void Initialise()
        {
            Task.Factory.StartNew(attemptToInitialise);
        }

        private static void attemptToInitialise()
        {
            lock (sync)
            {
                if (poolsManager == null)
                {
                    try
                    {
                        webRootPathDirectory = getWebRootPathDirectory();

                        // check this first in case of error, because 
                        // otherwise caller will make request again.
                        assertAppPoolIsEnabled();

                        // The pool is assigned before its Initialise runs; if that call throws,
                        // the field stays set and later Initialise calls skip setup.
                        poolsManager = new ObjectPools<AppDomainHost>(createNewAppDomainObject, 1);
                        poolsManager.Initialise();
                    }
                    catch (Exception e)
                    {
                        Devel.CriticalWriteException(e);
                    }
                }
            }
        }

        public static void Shutdown()
        {
            lock (sync)
            {
                if (poolsManager != null)
                {
                    poolsManager.Dispose();
                    poolsManager = null;
                }
            }
        }

        private static void assertAppPoolIsEnabled()
        {
            AppDomainHost host = createNewAppDomainObject();
            host.Dispose();
        }

        private static AppDomainHost createNewAppDomainObject()
        {
            AppDomain domain = null;
            string currentExecDirectory = null;
            try
            {
                currentExecDirectory = getCurrentExecutingDirectory();
                Devel.LogInfo("Preparing application domain for directory {0}", currentExecDirectory);
                // The new domain reuses this domain's setup information, such as its application
                // base, so the assembly holding AppDomainHost can be loaded there too.
                AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
                
                Devel.LogInfo("Created domain...");
                // A fresh Guid gives each domain a distinct friendly name.
                domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), new System.Security.Policy.Evidence(), setup);

                Devel.LogInfo("Creating domain components...");
                AppDomainHost host = createObjectInAppDomain<AppDomainHost>(domain);

                Devel.LogInfo("Starting domain components...");
                host.Initialise(currentExecDirectory);

                Devel.LogInfo("Domain components ready for {0}", currentExecDirectory);
                return host;
            }
            catch (Exception e)
            {
                Devel.LogError(e, "There was an unexpected error creating the app domain for {0}", currentExecDirectory ?? "unknown folder");
                // domain is still null if the failure came before CreateDomain succeeded, for
                // example while resolving the directory, so there is nothing to unload.
                if (domain != null)
                {
                    Devel.LogInfo("Unloading faulty domain...");
                    AppDomain.Unload(domain);
                }

                throw e;
            }
        }

        /// <summary>
        /// Prefers the web bin directory found during setup, then the folder of the entry assembly
        /// file. It returns null if neither exists, for example outside a web request with no entry
        /// assembly file.
        /// </summary>
        private static string getCurrentExecutingDirectory()
        {
            if (FileUtils.DirectoryExists(webRootPathDirectory))
            {
                return webRootPathDirectory;
            }

            string executingFile = AssemblyUtils.EntryAssemblyFile;
            if (FileUtils.FileExists(executingFile))
            {
                return new FileInfo(executingFile).DirectoryName;
            }

            return null;
        }

        private static string getWebRootPathDirectory()
        {
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                // MapPath("~") gives the site's physical root, so a root of R becomes R\bin; that
                // directory is used only if it exists.
                string webDirectory = System.IO.Path.Combine(context.Request.MapPath("~") ?? "", "bin");
                if (FileUtils.DirectoryExists(webDirectory))
                {
                    return webDirectory;
                }
            }

            return null;
        }

        private static T createObjectInAppDomain<T>(AppDomain domain)
        {
            // Creates T inside the target domain from its assembly and type names and unwraps the
            // handle; for a MarshalByRefObject such as AppDomainHost the caller receives a proxy
            // into that domain.
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        static object sync = new object();
        private static ObjectPools<AppDomainHost> poolsManager = null;
        private static string webRootPathDirectory = null;
    }
}

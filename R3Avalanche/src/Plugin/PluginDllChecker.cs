using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;

using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// Checks a collection of dll files to see if they are valid plugins.
    /// This is used for AppDomain filtering and should not be used directly 
    /// </summary>
    public class PluginDllChecker : MarshalByRefObjectPersistent, IAppDomainObjectHosted
    {
        /// <summary>
        /// The allDlls
        /// </summary>
        private List<string> allDlls;

        /// <summary>
        /// The active DLL path.
        /// </summary>
        private string activeDllPath;


        /// <summary>
        /// The known assemblies
        /// </summary>
        private Dictionary<string, Assembly> knownAssemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Filters the plugin DLLs.
        /// </summary>
        /// <param name="dll_files">The DLL files.</param>
        /// <param name="warningMessages">The warning messages.</param>
        /// <returns></returns>
        public List<string> FilterPluginDlls(List<string> dll_files, out List<string> warningMessages)
        {
            // allDlls is the list the resolver searches when a reference is not found next to the
            // dll being checked.
            allDlls = dll_files ?? new List<string>();

            // The snapshot is taken before any candidate loads, so references to assemblies
            // already in this domain resolve to those exact instances by full name.
            registerKnowAssemblies();

            var temp_warning = new List<string>();

            var result = dll_files.Filter(dll_file =>
            {
                List<string> local_warning;
                var valid = isValidPluginDll(dll_file, out local_warning);
                temp_warning.AddRange(local_warning);
                return valid;
            });

            warningMessages = temp_warning;
            return result;
        }

        /// <summary>
        /// Defines the type of the CUSTOMISATION interface
        /// </summary>
        private static readonly Type CUSTOMISATION_TYPE = typeof(IAvalanchePlugin);

        /// <summary>
        /// Determines whether is a valid plugin dll.
        /// Don't initialise any variables outside of this function as this method should only be used for filtering
        /// </summary>
        /// <param name="dllFile">The dll file.</param>
        /// <param name="warningMessages">The warning messages.</param>
        /// <returns></returns>
        private bool isValidPluginDll(string dllFile, out List<string> warningMessages)
        {
            // Set before loading, so resolve events raised by this load or by GetTypes probe this
            // dll's folder first.
            activeDllPath = dllFile;
            warningMessages = new List<string>();

            try
            {
                var assembly = Assembly.LoadFile(dllFile);

                foreach (var type in assembly.GetTypes())
                {
                    // The first concrete type implementing IAvalanchePlugin makes the file valid;
                    // interfaces and abstract types alone do not.
                    if (type.IsAbstract == false && type.IsInterface == false && CUSTOMISATION_TYPE.IsAssignableFrom(type))
                    {
                        return true;
                    }
                }
            }
            catch (ReflectionTypeLoadException rtle)
            {
                //safe guard
                var loaderExceptions = rtle.LoaderExceptions ?? new Exception[0];

                if (loaderExceptions.Length > 0)
                {
                    //log a warning message 
                    var exWarnings = loaderExceptions.ConvertAll(lex => lex.ToString());
                    // Many types can fail on the same missing reference, so identical messages are
                    // kept only once; HashSet enumeration order is not guaranteed.
                    warningMessages.AddRange(new HashSet<string>(exWarnings));
                }
                else
                {
                    warningMessages.Add(rtle.ToString());
                }
            }
            catch (Exception e)
            {
                //log a warning message
                warningMessages.Add(e.ToString());
            }

            // Reached when no type matched or loading failed; either way the file is excluded.
            return false;
        }

        /// <summary>
        /// Initialise current domain for use.
        /// </summary>
        /// <param name="appDomainHost">The application domain host.</param>
        public void AppDomainInitialise(AppDomainHost appDomainHost)
        {
            // Registers in the domain hosting this object, which the hub creates as a fresh domain
            // for each filtering run.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Finds the assemblies in the app domain.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        public Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //check known dictionaries
            if (knownAssemblies.ContainsKey(args.Name))
            {
                // Exact full-name match only; a different version of a loaded assembly falls
                // through to the folder search.
                return knownAssemblies[args.Name];
            }

            //start by attempting to load the reference in the current running directory - use the active path as a hint - otherwise loop over all dlls
            string activeDllHint = activeDllPath;
            if (string.IsNullOrEmpty(activeDllHint) == false)
            {
                // The folder of the dll currently being checked is tried before any other folder.
                var hintAssembly = attemptToLoadFromPath(args, activeDllHint);
                if (hintAssembly != null)
                {
                    return hintAssembly;
                }
            }

            // This handler is called only when the common language runtime tries to bind to the assembly and fails.

            //search for this assembly inside all the known dll files
            foreach (var single_dll_path in allDlls)
            {
                // Each listed dll's folder is tried in list order, and the first file that loads
                // wins; null lets the bind fail.
                var singleAssembly = attemptToLoadFromPath(args, single_dll_path);
                if (singleAssembly != null)
                {
                    return singleAssembly;
                }
            }

            //terminal fall back - return null
            return null;
        }

        /// <summary>
        /// Attempts to load the requested assembly from the folder of the given dll.
        /// </summary>
        /// <param name="args">The <see cref="ResolveEventArgs"/> instance containing the event data.</param>
        /// <param name="dll_path">The dll_path.</param>
        /// <returns></returns>
        private Assembly attemptToLoadFromPath(ResolveEventArgs args, string dll_path)
        {
            // Any failure, such as a bad path or a file that cannot load, returns null so the
            // caller moves on to the next folder.
            try
            {
                var directory = new FileInfo(dll_path).DirectoryName;
                var assemblyName = args.Name.Split(new[] { "," }, StringSplitOptions.None)[0];
                return loadAssemblyFromPluginDllFolder(directory, assemblyName);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Loads an assembly from a folder. This will only load the assembly if it exists 
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <returns></returns>
        private Assembly loadAssemblyFromPluginDllFolder(string folderPath, string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName) == false)
            {
                var directDLLFile = Path.Combine(folderPath, string.Format("{0}.dll", assemblyName));
                var directEXEFile = Path.Combine(folderPath, string.Format("{0}.exe", assemblyName));

                // A .dll is preferred over an .exe with the same name.
                if (File.Exists(directDLLFile))
                {
                    return Assembly.LoadFile(directDLLFile);
                }
                else if (File.Exists(directEXEFile))
                {
                    return Assembly.LoadFile(directEXEFile);
                }
                
                //we don't want to do a full assembly search as this could load unexisting dlls, which will cause a lock leak and we don't want that
            }

            return null;
        }

        /// <summary>
        /// Registers the know assemblies.
        /// </summary>
        private void registerKnowAssemblies()
        {
            var all_current_domain_assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in all_current_domain_assemblies)
            {
                // Keyed by full name; a name already present keeps its first assembly.
                if (knownAssemblies.ContainsKey(assembly.FullName) == false)
                { 
                    knownAssemblies.Add(assembly.FullName, assembly);
                }
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Squirrel;

namespace AerodromeXLauncher
{
    /// <summary>
    /// Used to re-map external assemblies which have been embedded in Squirrel
    /// This class *must* only have references to .NET types - no 3rd party assemblies
    /// are to be referenced.
    /// </summary>
    public class SquirrelAssemblyResolver
    {
        /// <summary>
        /// Returns the Squirrel assembly for any requested name that contains a listed entry,
        /// compared case-insensitively, and null for every other name.
        /// </summary>
        public static Assembly MapAssembly(string assemblyName)
        {
            if (_squirrelMergedAssemblies
                .Any(name => assemblyName.ToLower().Contains(name.ToLower())))
            {
                return Assembly.GetAssembly(typeof(SquirrelAwareApp));
            }
            
            return null;
        }
        
        /// <summary>
        /// Entries are matched as substrings of the requested name, so a short entry also claims
        /// any longer name that contains it.
        /// </summary>
        private static readonly List<string> _squirrelMergedAssemblies = new List<string>
        {
            // Dependencies of squirrel, need to belazy loaded
            // Only add dependencies here straight from Squirrel, don't add
            // anything else (e.g. my.dll) as this will cause problems.
            // The dependency becomes the entry assembly rather than SquirrelAwareApp
            "WpfAnimatedGif.dll",
            "Microsoft.Web.XmlTransform.dll",
            "NuGet.Squirrel.dll",
            "Mono.Cecil.dll",
        };
    }
}

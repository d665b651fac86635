using System;
using System.Reflection;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Upgraders
{
    /// <summary>
    /// Since 4.0 the Avalanche assemblies are built as the one assembly AvalancheSTApp. Names of the
    /// R3.Avalanche.* assemblies that data or references still carry are mapped onto it.
    /// </summary>
    public static class UpgradeTypeResolver
    {
        static readonly Assembly avalancheAssembly = typeof(AvalancheStartupOptions).Assembly;

        public static readonly ITypeResolver DefaultTypeResolver_Avalanche_4_0 = new Avalanche_4_0_TypeResolver();

        static bool isAvalancheAssemblyName(string assemblyName)
        {
            var simpleName = new AssemblyName(assemblyName).Name;
            return simpleName == "AvalancheSTApp" || simpleName.StartsWith("R3.Avalanche", StringComparison.Ordinal);
        }

        /// <summary>
        /// The AvalancheSTApp assembly for any Avalanche assembly name, null for any other.
        /// </summary>
        public static Assembly MapAssembly(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName) || !isAvalancheAssemblyName(assemblyName))
                return null;
            return avalancheAssembly;
        }

        class Avalanche_4_0_TypeResolver : ITypeResolver
        {
            /// <summary>
            /// "Type, Assembly" with an Avalanche assembly, or a bare type name, is looked up in
            /// AvalancheSTApp.
            /// </summary>
            public Type ResolveType(string typeName)
            {
                if (string.IsNullOrEmpty(typeName))
                    return null;
                var comma = assemblySeparator(typeName);
                if (comma < 0)
                    return avalancheAssembly.GetType(typeName, false);
                if (!isAvalancheAssemblyName(typeName.Substring(comma + 1).Trim()))
                    return null;
                return avalancheAssembly.GetType(typeName.Substring(0, comma).Trim(), false);
            }

            /// <summary>
            /// The first comma outside the brackets of generic arguments, or -1.
            /// </summary>
            static int assemblySeparator(string typeName)
            {
                int depth = 0;
                for (int i = 0; i < typeName.Length; i++)
                {
                    if (typeName[i] == '[')
                        depth++;
                    else if (typeName[i] == ']')
                        depth--;
                    else if (typeName[i] == ',' && depth == 0)
                        return i;
                }
                return -1;
            }
        }
    }
}

/*
 * Maps type names to Type objects through a cache shared by all callers. GetType tries the cache,
 * then Type.GetType, then the registered resolvers through ResolveType, and stores only non-null
 * results, so a name that fails to resolve is looked up again on every call. ResolveType builds
 * one lookup name from an assembly and a type name, checks the same cache, then asks each resolver
 * in registration order and keeps the first non-null answer. ChangedValues is the old/new pair
 * that StructureUtils.CalculateDiff puts in its changed dictionaries.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Plugin.Utils;

namespace R3.Avalanche.Utils
{
    public class TypeResolutionCache
    {
        /// <summary>
        /// Guards typeResolutionCache; every read and write of that dictionary takes this lock.
        /// </summary>
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Type> typeResolutionCache = new Dictionary<string, Type>();
        private static List<ITypeResolver> resolvers = new List<ITypeResolver>();

        public static ITypeResolver TypeResolver;

        public static void RegisterResolver(ITypeResolver typeResolverMethod)
        {
            resolvers.Add(typeResolverMethod);
        }

        public static Type GetType(string typeName)
        {
            Type t = getTypeFromCache(typeName);
            if (t != null)
            {
                return t;
            }

            t = Type.GetType(typeName);
            if (t == null)
            {
                // Passing a null assembly name makes ResolveType use typeName unchanged as its
                // lookup name.
                ResolveType(null, typeName, out t);
            }

            cacheType(typeName, t);

            return t;
        }

        private static void cacheType(string typeName, Type result)
        {
            if (result != null)
            {
                lock (sync)
                {
                    typeResolutionCache[typeName] = result;
                }
            }
        }

        private static Type getTypeFromCache(string typeName)
        {
            lock (sync)
            {
                if (typeResolutionCache.ContainsKey(typeName))
                {
                    return typeResolutionCache[typeName];
                }
            }

            return null;
        }

        public static bool ResolveType(string assemblyName, string typeName, out Type result)
        {
            string fullName = null;

            if (string.IsNullOrEmpty(assemblyName))
            {
                fullName = typeName;
            }

            if (string.IsNullOrEmpty(typeName))
            {
                fullName = assemblyName;
            }

            // Only when both parts are given is the assembly-qualified form built, e.g. assembly
            // "Lib" and type "N.Widget" give "N.Widget, Lib"; if one part is empty the other is
            // used alone.
            if (string.IsNullOrEmpty(fullName) && !string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
            {
                fullName = string.Format("{0}, {1}", typeName, assemblyName);
            }

            Type cacheType = getTypeFromCache(fullName);
            if (cacheType != null)
            {
                result = cacheType;
                return true;
            }

            foreach (ITypeResolver typeResolver in resolvers)
            {
                result = typeResolver.ResolveType(fullName);
                if (result != null)
                {
                    TypeResolutionCache.cacheType(fullName, result);
                    return true;
                }
            }

            result = null;
            return false;
        }

        public static Type GetType(string assemblyName, string typeName)
        {
            return GetType(string.Format("{0}, {1}", typeName, assemblyName));
        }
    }

    public struct ChangedValues<T>
    {
        public readonly T OldValue;
        public readonly T NewValue;

        public ChangedValues(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}

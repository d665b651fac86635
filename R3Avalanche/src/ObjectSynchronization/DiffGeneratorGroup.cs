/*
 * Keeps an ordered chain of diff plugins and asks each in turn to build or apply a binary diff,
 * stopping at the first one that accepts the objects. The constructor registers the value-type
 * generator first, so it is consulted before any plugin added later. Each plugin gets this group
 * as a back-reference so it can call the chain again for nested values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ObjectSynchronization
{
    public class DiffGeneratorGroup : IDiffGeneratorGroup
    {
        private CustomSerializerGroup customSerializerGroup;
        private List<IDiffGeneratorPlugin> diffGenerators = new List<IDiffGeneratorPlugin>();
        public DiffGeneratorGroup(CustomSerializerGroup customSerializerGroup)
        {
            this.customSerializerGroup = customSerializerGroup;
            RegisterDiffGenerator(new DiffValueTypeDiffGenerator(this.customSerializerGroup));
        }
        /// <summary>
        /// Null plugins are ignored, and the back-reference is set before the plugin joins the
        /// chain.
        /// </summary>
        public void RegisterDiffGenerator(IDiffGeneratorPlugin diffGenerator)
        {
            if (diffGenerator != null)
            {
                diffGenerator.DiffGeneratorGroup = this;
                diffGenerators.Add(diffGenerator);
            }
        }
        public bool GenerateDiff(object from, object to, out byte[] diffResult)
        {
            if (from == null || to == null)
            {
                diffResult = null;
                return false;
            }
            for (int i = 0; i < diffGenerators.Count; i++)
            {
                if (diffGenerators[i].GenerateDiff(from, to, out diffResult))
                {
                    return true;
                }
            }
            diffResult = null;
            return false;
        }
        public object ApplyDiff(object obj, byte[] diff)
        {
            for (int i = 0; i < diffGenerators.Count; i++)
            {
                object result;
                if (diffGenerators[i].ApplyDiff(obj, diff, out result))
                {
                    return result;
                }
            }
            // Reached when no plugin accepts obj, so only a diff for a type some plugin handles
            // can be applied.
            throw new ArgumentException("Fatal Error: Can't apply the diff generated for object type " + obj.GetType());
        }
    }
}

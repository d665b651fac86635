/*
 * Connects objects implementing IDiffValueType to the plugin chain by accepting them and handing
 * the work to the object's own GenerateDiff and ApplyDiff. It passes along the owning group for
 * nested values and the serializer group for encoding.
 */
using System.Linq;

namespace ObjectSynchronization
{
    public class DiffValueTypeDiffGenerator : IDiffGeneratorPlugin
    {
        protected CustomSerializerGroup customSerializerGroup;
        public DiffValueTypeDiffGenerator(CustomSerializerGroup customSerializerGroup)
        {
            this.customSerializerGroup = customSerializerGroup;
        }
        /// <summary>
        /// Set by DiffGeneratorGroup.RegisterDiffGenerator and handed to the value type, so its
        /// nested elements can be diffed through the whole chain.
        /// </summary>
        public IDiffGeneratorGroup DiffGeneratorGroup
        {
            get;
            set;
        }
        public bool GenerateDiff(object from, object to, out byte[] diffResult)
        {
            if (from == null || to == null)
            {
                diffResult = null;
                return false;
            }
            if (from is IDiffValueType)
            {
                IDiffValueType syncFrom = (IDiffValueType)from;
                IDiffValueType syncTo = (IDiffValueType)to;
                if (syncFrom.GenerateDiff(this.DiffGeneratorGroup, customSerializerGroup, syncTo, out diffResult))
                {
                    return true;
                }
            }
            diffResult = null;
            return false;
        }
        /// <summary>
        /// Any IDiffValueType is accepted here, so plugins registered later never see one.
        /// </summary>
        public bool ApplyDiff(object obj, byte[] diff, out object result)
        {
            if (obj is IDiffValueType)
            {
                IDiffValueType syncValueType = (IDiffValueType)obj;
                result = syncValueType.ApplyDiff(this.DiffGeneratorGroup, customSerializerGroup, diff);
                return true;
            }
            result = null;
            return false;
        }
    }
}

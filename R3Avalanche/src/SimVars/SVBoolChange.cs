/*
 * Describes a boolean sim-variable change as an operation and a value, aimed at the variable named
 * in VarName inherited from SVChangeBase. It has no Execute of its own: SVChangeBase.Execute
 * passes it to the arena's SimArena.ApplyChange, where a boolean variable validates and applies
 * it. Serialization writes the base fields first, then the operation and the value under this
 * type's versioned serializer.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimVars
{
    [Serializable]
    public class SVBoolChange : SVChangeBase, ISimVarChange
    {
        public SVBoolOperation Operation;
        public Boolean Value;

        public SVBoolChange() { }

        public override object GetKeyForDisplay()
        {
            return typeof(SVBoolChange);
        }

        protected SVBoolChange(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            var info = Versioning.GetDeserializer(original_info, context, typeof(SVBoolChange));

            // These keys use the SVNumChange_ prefix, the same strings SVNumChange uses, and they
            // must stay identical to the ones in GetObjectData.
            Operation = (SVBoolOperation)info.GetValue("SVNumChange_Operation", typeof(SVBoolOperation));
            Value = info.GetBoolean("SVNumChange_Value");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            var info = Versioning.GetSerializer(original_info, context, typeof(SVBoolChange));

            info.AddValue("SVNumChange_Operation", Operation);
            info.AddValue("SVNumChange_Value", Value);
        }

        public override string ToString()
        {
            // Only Set changes a boolean variable, so the text reads as a set whatever Operation
            // holds.
            return String.Format("Set value of variable '{0}' to {1}", VarName, Value);
        }

        public override bool Equals(object obj)
        {
            // base.Equals runs first, which covers the variable name and the base effect state.
            if (!base.Equals(obj))
                return false;

            var c = obj as SVBoolChange;

            if (c == null)
                return false;

            if (!Operation.Equals(c.Operation))
                return false;
            if (Value != c.Value)
                return false;

            return true;
        }
    }
}

/*
 * Describes a numeric sim-variable change as an Add, Subtract or Set operation plus a double
 * operand, aimed at the variable named in VarName. SimVarNum applies it and rejects results
 * outside its minimum and maximum. This class only carries, serializes and describes the data,
 * with the base fields serialized before its own.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimVars
{
    [Serializable]
    public class SVNumChange : SVChangeBase, ISimVarChange
    {
        public SVNumOperation Operation;
        public Double Value;

        public SVNumChange() { }

        public override object GetKeyForDisplay()
        {
            return typeof(SVNumChange);
        }

        protected SVNumChange(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            var info = Versioning.GetDeserializer(original_info, context, typeof(SVNumChange));

            // These keys must match those in GetObjectData; SVBoolChange writes the same key
            // strings for its own fields.
            Operation = (SVNumOperation)info.GetValue("SVNumChange_Operation", typeof(SVNumOperation));
            Value = info.GetDouble("SVNumChange_Value");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            var info = Versioning.GetSerializer(original_info, context, typeof(SVNumChange));

            info.AddValue("SVNumChange_Operation", Operation);
            info.AddValue("SVNumChange_Value", Value);
        }

        public override string ToString()
        {
            // The value is formatted to two decimals, so Add with 3.456 on 'speed' reads "Add 3.46
            // to variable 'speed'". An operation outside the three handled cases gets a fixed
            // message.
            switch (Operation)
            {
                case SVNumOperation.Add:
                    return String.Format("Add {0:0.00} to variable '{1}'", Value, VarName);
                case SVNumOperation.Subtract:
                    return String.Format("Subtract {0:0.00} from variable '{1}'", Value, VarName);
                case SVNumOperation.Set:
                    return String.Format("Set value of variable '{0}' to {1:0.00}", VarName, Value);
                default:
                    return "Unknown number change operation";
            }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var c = obj as SVNumChange;

            if (c == null)
                return false;

            if (!Operation.Equals(c.Operation))
                return false;
            // Exact double comparison, so 0.1 + 0.2 and 0.3 count as different values.
            if (Value != c.Value)
                return false;

            return true;
        }
    }
}

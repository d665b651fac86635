/*
 * Describes a string sim-variable change as an operation and a string value for the variable named
 * in VarName, serialized after the base fields under its own versioned keys. Unlike the boolean
 * and numeric changes, its deserialization constructor is public, and it gets ISimVarChange only
 * through SVChangeBase.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;


namespace R3.Avalanche.SimVars
{
    [Serializable]
    public class SVStringChange : SVChangeBase
    {
        public SVStringOperation Operation;
        public String Value;

        public SVStringChange() { }

        public SVStringChange(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            var info = Versioning.GetDeserializer(original_info, context, typeof(SVStringChange));

            Operation = (SVStringOperation)info.GetValue("SVStringChange_Operation", typeof(SVStringOperation));
            Value = info.GetString("SVStringChange_Value");
        }

        public override object GetKeyForDisplay()
        {
            return typeof(SVStringChange);
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            var info = Versioning.GetSerializer(original_info, context, typeof(SVStringChange));

            info.AddValue("SVStringChange_Operation", Operation);
            info.AddValue("SVStringChange_Value", Value);
        }

        public override string ToString()
        {
            // Every operation is described as a set, and a null Value prints as nothing between
            // the quotes.
            return String.Format("Set value of variable '{0}' to '{1}'", VarName, Value);
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var c = obj as SVStringChange;

            if (c == null)
                return false;

            if (!Operation.Equals(c.Operation))
                return false;
            // The comparison is by content, and a null Value equals only another null.
            if (Value != c.Value)
                return false;

            return true;
        }
    }
}

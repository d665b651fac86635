/*
 * A serializable exception for timeline errors. Both serialization paths first run the base
 * Exception handling and then get a Versioning deserializer or serializer for this type; no fields
 * of its own are written.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class TimelineException : Exception
    {
        public TimelineException(string message)
            : base(message)
        {
        }

        protected TimelineException(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            var info = Versioning.GetDeserializer(original_info, context, typeof (TimelineException));
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            var info = Versioning.GetSerializer(original_info, context, typeof (TimelineException));
        }   
    }
}

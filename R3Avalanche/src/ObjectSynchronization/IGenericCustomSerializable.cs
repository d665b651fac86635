/*
 * Contract for objects that append their own serialized bytes to a shared list through a
 * serializer delegate.
 */
using R3.Avalanche.Utils;
using System.Collections.Generic;

namespace ObjectSynchronization
{
    public interface IGenericCustomSerializable
    {
        void CustomSerialize(ref List<byte> resultList, SerializerDelegate serializer);
    }
}

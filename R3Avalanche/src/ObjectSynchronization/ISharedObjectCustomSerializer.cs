/*
 * Contract for a serializer plugin with a byte header marker, initialisation with an engine and
 * group, and type aliasing.
 */
using System;

namespace ObjectSynchronization
{
    public interface ISharedObjectCustomSerializer
    {
        byte[] HeaderMarker { get; }
        void Initialise(CustomSerializerEngine customSerializerEngine, CustomSerializerGroup customSerializerGroup);
        Type GetAliasType(Type type);
    }
}

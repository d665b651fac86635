/*
 * Turns an object of the given type into a byte array.
 */
using System;

namespace R3.Avalanche.Utils
{
    public delegate Byte[] SerializerDelegate(Type type, Object objValue);
}

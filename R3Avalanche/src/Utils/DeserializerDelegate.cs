/*
 * Reads an object of the given type from bytes, with a ref offset passed in and out.
 */
using System;

namespace R3.Avalanche.Utils
{
    public delegate Object DeserializerDelegate(Type type, Byte[] binValue, ref int offset);
}

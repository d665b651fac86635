/*
 * Copies a value into newly allocated unmanaged memory and returns the pointer and byte size;
 * callers free it with Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;

namespace R3.Avalanche.Utils
{

    public static class MarshalUtils
    {
        public static IntPtr GetMarshalledValues<T>(T val, out int size)
        {
            size = Marshal.SizeOf(val);
            IntPtr p = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(val, p, false);
            return p;
        }
    }
}

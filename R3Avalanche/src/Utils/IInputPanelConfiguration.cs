/*
 * COM interface derived from IUnknown and bound by its fixed Guid, exposing one method that
 * returns an Int32.
 */
using System;
using System.Runtime.InteropServices;

namespace R3.Avalanche.Utils
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("41C81592-514C-48BD-A22E-E6AF638521A6")]
    public interface IInputPanelConfiguration
    {
        Int32 EnableFocusTracking();
    }
}
